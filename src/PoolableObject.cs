/*
 * Base for pooled objects. The pool calls Init once with its name, then Activate when handing the
 * object out and Desactivate when taking it back. An object with no pool ID set up itself in Start
 * instead.
 */
using UnityEngine;

public class PoolableObject : MonoBehaviour_CustomBase
{
	#region Variables
	GameObject __gameObject;
	#endregion
	#region Properties

	/// <summary>
	/// Cached on first read and refreshed by Init, so later reads skip the gameObject lookup.
	/// </summary>
	public GameObject _gameObject {
		get {
			if (__gameObject == null) {
				__gameObject = this.gameObject;
			}
			return __gameObject;
		}
	}

	string _gameObjectReferencedName;
	public string gameObjectReferencedName { get { return _gameObjectReferencedName; } }
	#endregion

	#region Serialized
	[Tooltip("If left empty, the PoolableObject will init and activate automaticaly at Start.")]
	public string gameObjectIDForPool;
	#endregion

	protected void Start()
	{
		// With no pool ID the object acts on its own: it gets an empty name and is activated at
		// once.
		if (string.IsNullOrEmpty(gameObjectIDForPool))
		{
			Init("");
			Activate();
		}
	}

	#region Class functions
	public virtual void Init(string __gameObjectReferencedName)
	{
		this.__gameObject = this.gameObject;
		this._gameObjectReferencedName = __gameObjectReferencedName;
		
		// Pools pass their configuration name, so a mismatch with the inspector ID only warns.
		if (_gameObjectReferencedName != gameObjectIDForPool) {
			Debug.LogWarning("PoolableObject has not used with the same name (from inspector : " + gameObjectIDForPool + " ; from pool : " + _gameObjectReferencedName +" )");
		}
	}

	public virtual void Activate()
	{
		_gameObject.SetActive(true);
	}

	/// <summary>
	/// Leaves the object inactive and unparented at the origin with unit scale, ready for reuse.
	/// </summary>
	public virtual void Desactivate()
	{
		_gameObject.SetActive(false);
		_transform.SetParent(null);
        _transform.localPosition = Vector3.zero;
        _transform.localEulerAngles = Vector3.zero;
        _transform.localScale = Vector3.one;
	}
	#endregion

	#region Static functions
	public static PoolableObject GetComponentIn(GameObject go)
	{
		return go.GetComponent<PoolableObject>();
	}
	#endregion
}
