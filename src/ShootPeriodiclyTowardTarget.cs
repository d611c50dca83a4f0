using UnityEngine;

public class ShootPeriodiclyTowardTarget : MonoBehaviour_CustomBase 
{
	public Transform target;
	public string poolableBulletID;
	public float shootPeriod = 1f;
	/// <summary>
	/// Starts in the past so the first shot fires on the first Update.
	/// </summary>
	protected float nextShootTime = -100f;

	void Start () 
	{
		if (target == null)
		{
			Debug.LogError("No Target");
			Destroy(this);
			return;
		}
	}

	void Update () 
	{
		if (nextShootTime < Time.time)
		{
			// Bullets spawn at this object's position, rotated to face from this object toward the
			// target.
			GameObjectPoolManager.manager.CreateNewInstanceOf (poolableBulletID, _transform.position, Quaternion.LookRotation(target.position - _transform.position).eulerAngles);
			nextShootTime = Time.time + shootPeriod;
		}
	}
}
