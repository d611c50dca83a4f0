/*
 * Builds one pool per configured name when Init runs, then serves instances by that name: creation
 * reuses an idle instance or instantiates the prefab, and destruction returns it to its pool.
 * Pools whose prefab carries a PoolableObject move instances between an in-scene list and a stored
 * list and reset them through Activate and Desactivate. Other pools keep every instance in the
 * in-scene list and treat inactive ones as stored. The first manager to Awake becomes the static
 * instance that pools and pooled objects call back into, and Init must run before any create,
 * destroy or count call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameObjectPoolManager : MonoBehaviour_CustomBase
{
	#region Test
	/// <summary>
	/// When set, each fresh instantiation caused by an empty pool is logged with the pool name and
	/// its current total.
	/// </summary>
	public bool logUnityInstantiate = false;
	#endregion
	#region  Serializable class
	[System.Serializable]
	public class GameObjectPoolConfiguration {
		public string name;
		public string prefabCode;
		public GameObject prefabOriginal;
		public int initialNumberOfInstances;
		/// <summary>
		/// When set, returned instances are destroyed rather than kept, so each request
		/// instantiates the prefab again.
		/// </summary>
		public bool destroyGameObjectInsteadOfStoring;

	}
	#endregion

	#region Variables
	#region Static variables
	private static GameObjectPoolManager _manager;
	#endregion
	#region Serialized variables
	public List<GameObjectPoolConfiguration> gameObjectPoolConfigurations;
	#endregion
	#region Public variables
	#endregion
	#region Private variables
	Dictionary<string, GameObjectPool> dictionnaryOfGameObjectsReferenced;
	#endregion
	#region Debug variables
	private Vector2 guiScrollPosition = new Vector2 ();
	#endregion
	#endregion

	#region Properties
	#region Static properties
	public static GameObjectPoolManager manager {
		get {return _manager;	}
	}
	#endregion
	#endregion
	
	#region Monobehaviour
	public bool initOnAwake = true;
	/// <summary>
	/// A second manager removes only this component, not its GameObject, and the existing instance
	/// stays. With initOnAwake off, Init must be called by hand before use.
	/// </summary>
	void Awake()
	{
		if (manager != null) 
		{
			Destroy(this);
			return;
		}
		_manager = this;
		
		if(initOnAwake)
		{
			Init();
		}
	}
	#endregion
	#region Class functions
	public void Init()
	{
		// Each call starts from an empty dictionary. Dictionary.Add throws if two configurations
		// share a name, and each pool pre-creates its instances in its constructor.
		dictionnaryOfGameObjectsReferenced = new Dictionary<string, GameObjectPool>();
		foreach(GameObjectPoolConfiguration gopc in gameObjectPoolConfigurations){
			dictionnaryOfGameObjectsReferenced.Add(gopc.name,new GameObjectPool(gopc));
		}
	}

	#region Instanciate method interface
	public GameObject CreateNewInstanceOf(string poolableObjectID){
		// Every overload fills missing arguments with zero position, zero rotation, unit scale and
		// no parent, and ends in the five-argument version.
		return CreateNewInstanceOf(poolableObjectID, Vector3.zero, null);
	}
	public GameObject CreateNewInstanceOf(string poolableObjectID, Transform parentForSpawn){
		return CreateNewInstanceOf(poolableObjectID, Vector3.zero, parentForSpawn);
	}
	public GameObject CreateNewInstanceOf(string poolableObjectID, Vector3 positionForSpawn){
		return CreateNewInstanceOf(poolableObjectID, positionForSpawn, Vector3.zero,null);
	}
	public GameObject CreateNewInstanceOf(string poolableObjectID, Vector3 positionForSpawn, Transform parentForSpawn){
		return CreateNewInstanceOf(poolableObjectID, positionForSpawn, Vector3.zero,parentForSpawn);
	}
	public GameObject CreateNewInstanceOf(string poolableObjectID, Vector3 positionForSpawn, Vector3 eulerAnglesForSpawn){
		return CreateNewInstanceOf(poolableObjectID, positionForSpawn, eulerAnglesForSpawn, Vector3.one);
	}
	public GameObject CreateNewInstanceOf(string poolableObjectID, Vector3 positionForSpawn, Vector3 eulerAnglesForSpawn, Transform parentForSpawn){
		return CreateNewInstanceOf(poolableObjectID, positionForSpawn, eulerAnglesForSpawn, Vector3.one, parentForSpawn);
	}
	public GameObject CreateNewInstanceOf(string poolableObjectID, Vector3 positionForSpawn, Vector3 eulerAnglesForSpawn, Vector3 localScaleForSpawn){
		return CreateNewInstanceOf(poolableObjectID, positionForSpawn, eulerAnglesForSpawn, localScaleForSpawn, null);
	}
	/// <summary>
	/// An unknown ID logs an error and returns null, so callers must check the result.
	/// </summary>
	public GameObject CreateNewInstanceOf(string poolableObjectID, Vector3 positionForSpawn, Vector3 eulerAnglesForSpawn, Vector3 localScaleForSpawn, Transform parentForSpawn)
	{
		if (dictionnaryOfGameObjectsReferenced.ContainsKey(poolableObjectID)){
			return dictionnaryOfGameObjectsReferenced[poolableObjectID].Instantiate(positionForSpawn, eulerAnglesForSpawn, localScaleForSpawn, parentForSpawn);
		}
		else
			Debug.LogError("GameObjectsPool does not have an object called by ID : " + poolableObjectID);
		
		return null;
	}
	#endregion

	#region Destroy method interface
	public void DestroyGameObject(GameObject go)
	{
		if (go == null)
		{
			Debug.LogError("Tried to destroy null in DestroyGameObject");
			return;
		}

		PoolableObject poolableObject = PoolableObject.GetComponentIn(go);
		if (poolableObject == null)
		{
			// Without a PoolableObject no pool is looked up: the object is only deactivated and
			// parked under the manager. This is how instances of component-less pools become
			// stored.
			GameObjectPool.DeleteGameObject(go);
		}
		else if (dictionnaryOfGameObjectsReferenced.ContainsKey(poolableObject.gameObjectReferencedName))
		{
			// The name given to Init picks the pool. An object set up by its own Start carries an
			// empty name, which leads to the error below unless a pool is registered under that
			// name.
			dictionnaryOfGameObjectsReferenced[poolableObject.gameObjectReferencedName].Delete(poolableObject);
		}
		else
		{
			Debug.LogError("GameObjectsPool does not have an object called by ID : " + poolableObject.gameObjectReferencedName);
		}
	}
	#endregion

	/// <summary>
	/// Returns 0 and logs for an unknown ID, so 0 alone does not prove the pool exists;
	/// HasObjectForID tells the two apart.
	/// </summary>
	public int GetNumberOfInstancesInSceneOf(string gameObjectID)
	{
		if (dictionnaryOfGameObjectsReferenced.ContainsKey(gameObjectID)){
			return dictionnaryOfGameObjectsReferenced[gameObjectID].numberOfInstancesInScene;
		}
		else
			Debug.LogError("GameObjectsPool does not have an object called by ID : " + gameObjectID);
		return 0;
	}

	public int GetNumberOfInstancesStoredOf(string gameObjectID)
	{
		if (dictionnaryOfGameObjectsReferenced.ContainsKey(gameObjectID)){
			return dictionnaryOfGameObjectsReferenced[gameObjectID].numberOfInstancesStored;
		}
		else
			Debug.LogError("GameObjectsPool does not have an object called by ID : " + gameObjectID);
		return 0;
	}

	public bool HasObjectForID(string objectID)
	{
		return dictionnaryOfGameObjectsReferenced.ContainsKey(objectID) == true;
	}

	/// <summary>
	/// Produces tab-separated text with a header and one line per pool. For example, a pool with 2
	/// active and 5 stored instances gives its name, 2 and 5.
	/// </summary>
	public string GetPoolStateDescription()
	{
		string stateDescription = string.Empty;
		stateDescription += "\t\t\t InScene | Stored\n";
		foreach(GameObjectPool pool in dictionnaryOfGameObjectsReferenced.Values)
		{
			stateDescription += pool.name + "\t " + manager.GetNumberOfInstancesInSceneOf(pool.name) + " \t " + manager.GetNumberOfInstancesStoredOf(pool.name) + "\n";
		}
		return stateDescription;
	}

	/// <summary>
	/// Uses GUILayout, so it must be called from OnGUI. The scroll position is kept in a field so
	/// it survives between GUI passes.
	/// </summary>
	public void DisplayPoolStateDescriptionInGUILayout()
	{
		guiScrollPosition = GUILayout.BeginScrollView(guiScrollPosition);
		GUILayout.BeginVertical("box");
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(200));
		GUILayout.Label("InScene", GUILayout.Width(100));
		GUILayout.Label("Stored", GUILayout.Width(100));
		GUILayout.EndHorizontal();
		int inSceneTotal = 0;
		int storedTotal = 0;
		foreach(GameObjectPool pool in dictionnaryOfGameObjectsReferenced.Values)
		{
			int numberInScene = manager.GetNumberOfInstancesInSceneOf(pool.name);
			int numberStored = manager.GetNumberOfInstancesStoredOf(pool.name);
			
			inSceneTotal += numberInScene;
			storedTotal += numberStored;
			
			GUILayout.BeginHorizontal();
			GUILayout.Label(pool.name, GUILayout.Width(200));
			GUILayout.Label(numberInScene.ToString(), GUILayout.Width(100));
			GUILayout.Label(numberStored.ToString(), GUILayout.Width(100));
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal();
		// The first column shows the grand total: 3 in scene and 5 stored give TOTAL : 8.
		GUILayout.Label("TOTAL : " +(inSceneTotal+storedTotal), GUILayout.Width(200));
		GUILayout.Label(inSceneTotal.ToString(), GUILayout.Width(100));
		GUILayout.Label(storedTotal.ToString(), GUILayout.Width(100));
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
	}

	#region GO pool
	/// <summary>
	/// Holds the instances of one prefab. With a PoolableObject, handed-out instances sit in
	/// instancesInScene and returned ones in instancesStored. Otherwise instancesStored is null,
	/// and the active flag of each entry in instancesInScene tells the two states apart.
	/// </summary>
	public class GameObjectPool
	{
		#region Private variables
		string nameID;
		GameObject prefabOriginal;
		int initialNumberOfInstances;
		List<GameObject> instancesInScene;
		List<GameObject> instancesStored;
		bool usePoolableObjectComponent;
		bool destroyGameObjectInsteadOfStoring;
		#endregion

		#region Properties
		public string name {
			get {	return nameID;}
		}
		
		public int numberOfInstancesInScene {
			get {
				if (usePoolableObjectComponent)
				{
					return instancesInScene.Count;
				}
				else {
					
					// Component-less pools keep idle instances in this list too, so only active
					// ones count as in scene; the stored count below counts the inactive ones.
					return instancesInScene.Where(item =>{return item.activeInHierarchy==true;}).Count();
				}
			}
		}

		public int numberOfInstancesStored {
			get {
				if (usePoolableObjectComponent)
				{
					return instancesStored.Count;
				}
				else {
					return instancesInScene.Where(item =>{return item.activeInHierarchy==false;}).Count();
				}
			}
		}
		#endregion


		public GameObjectPool(GameObjectPoolConfiguration gopc)
		{
			nameID = gopc.name;
			destroyGameObjectInsteadOfStoring = gopc.destroyGameObjectInsteadOfStoring;
			if (gopc.prefabOriginal != null)
			{
				prefabOriginal = gopc.prefabOriginal;
			}
			else
			{
				Debug.LogError("GameObjectPoolManager does not have a prefabCode or a prefab for GameObjectPool named "+gopc.name);
				return;
			}
			initialNumberOfInstances = gopc.initialNumberOfInstances;
						
			usePoolableObjectComponent = PoolableObject.GetComponentIn(prefabOriginal) != null;
			
			if (usePoolableObjectComponent)
			{
				instancesInScene = new List<GameObject>();
				instancesStored = new List<GameObject>();
			}
			else
			{
				instancesInScene = new List<GameObject>();
				instancesStored = null;
			}
			
			// Each pre-created instance takes the same Activate-then-Delete path as an object
			// handed out and returned, so it starts inactive, under the manager and stored. With
			// destroyGameObjectInsteadOfStoring set, Delete destroys it instead.
			for (int i = 0; i < initialNumberOfInstances; i++)
			{
				GameObject instance = null;
				PoolableObject	poolableObject = null;
				
				if (usePoolableObjectComponent)
				{
					// Instantiate a new entity
					instance = GameObject.Instantiate(prefabOriginal) as GameObject;
					poolableObject = PoolableObject.GetComponentIn(instance);
					if (poolableObject != null)
					{
						poolableObject.Init(nameID);
					}
				
					instancesInScene.Add(instance);
				
					// Activate and desactivate it to put it in the pool
					poolableObject.Activate();
					Delete(poolableObject);
				}
				else
				{
					instance = GameObject.Instantiate(prefabOriginal) as GameObject;
					instancesInScene.Add(instance);
					instance.SetActive(true);
					// Activating and then parking it leaves the instance inactive in
					// instancesInScene, where it counts as stored.
					DeleteGameObject(instance);
				}
			}
		}

		#region Instanciate method interface
		public GameObject Instantiate()
		{
			return Instantiate(Vector3.zero, Vector3.zero, Vector3.one, null);
		}
		public GameObject Instantiate(Vector3 localPostionForInstance)
		{
			return Instantiate(localPostionForInstance, Vector3.zero, Vector3.one, null);
		}
		public GameObject Instantiate(Vector3 localPostionForInstance, Vector3 localEulerAnglesForInstance)
		{
			return Instantiate(localPostionForInstance, localEulerAnglesForInstance, Vector3.one, null);
		}
		public GameObject Instantiate(Vector3 localPostionForInstance, Vector3 localEulerAnglesForInstance, Vector3 localScaleForinstance)
		{
			return Instantiate(localPostionForInstance, localEulerAnglesForInstance, localScaleForinstance, null);
		}
		/// <summary>
		/// Position, rotation and scale are local, so they are relative to parentForInstance, or to
		/// the world when the parent is null. The transform is set before activation.
		/// </summary>
		public GameObject Instantiate(Vector3 localPostionForInstance, Vector3 localEulerAnglesForInstance, Vector3 localScaleForinstance, Transform parentForInstance)
		{
		#region Content
			GameObject instance = null;
			
			if (usePoolableObjectComponent)
			{
				PoolableObject poolableObjectInstance = null;
				// An empty store instantiates the prefab, and Init stamps it with this pool's
				// name, which DestroyGameObject later uses to find the pool again.
				if (instancesStored.Count <= 0)
				{
					#region Test
					if(GameObjectPoolManager.manager.logUnityInstantiate)
						Debug.Log("Instantiate new "+nameID+" (already "+(numberOfInstancesInScene+numberOfInstancesStored)+")");
					#endregion
					// Instantiate a new one
					instance = GameObject.Instantiate(prefabOriginal) as GameObject;
					poolableObjectInstance = PoolableObject.GetComponentIn(instance);
					if (poolableObjectInstance != null)
					{
						poolableObjectInstance.Init(nameID);
					}
					else
						Debug.LogWarning("Try to instantiate an object with a PoolableObject component but the object does not have one");
				}
				else
				{
					// Take the first
					instance = instancesStored[0];
					instancesStored.RemoveAt(0);
					poolableObjectInstance = PoolableObject.GetComponentIn(instance);
				}
				instancesInScene.Add(instance);
				
				poolableObjectInstance._transform.parent = parentForInstance;
				poolableObjectInstance._transform.localPosition = localPostionForInstance;
				poolableObjectInstance._transform.localEulerAngles = localEulerAnglesForInstance;
				poolableObjectInstance._transform.localScale = localScaleForinstance;
				poolableObjectInstance.Activate();
			}
			else 
			{
				// Destroying every inactive instance leaves instance null, so the code below
				// always instantiates a fresh one in this mode.
				if (destroyGameObjectInsteadOfStoring)
				{
					List<GameObject> inactiveInstances = instancesInScene.Where(item => { return item.activeInHierarchy == false; }).ToList();
					for (int i = inactiveInstances.Count - 1; i >= 0; i--)
					{
						GameObject inactiveInstance = inactiveInstances[i];
						instancesInScene.Remove(inactiveInstance);
						Destroy(inactiveInstance);
					}
				}
				else
				{
					// Reuses the first inactive entry in list order, or null when all are active.
					instance = instancesInScene.Where( item => { return item.activeInHierarchy==false;}).FirstOrDefault();
				}

				if (instance == null) {
					// Instantiate a new one
					#region Test
					if(GameObjectPoolManager.manager.logUnityInstantiate)
						Debug.Log("Instantiate new "+nameID+" (already "+(numberOfInstancesInScene+numberOfInstancesStored)+")");
#endregion
					// Instantiate a new one
					instance = GameObject.Instantiate(prefabOriginal) as GameObject;
					instancesInScene.Add(instance);
				}

				Transform instance_transform = instance.transform;
				instance_transform.parent = parentForInstance;
				instance_transform.localPosition = localPostionForInstance;
				instance_transform.localEulerAngles = localEulerAnglesForInstance;
				instance_transform.localScale = localScaleForinstance;
				instance.SetActive(true);
			}
			return instance;
		#endregion
		}
		#endregion

		#region Desrtoy method interface
		/// <summary>
		/// Only instances this pool lists as in scene are accepted. Anything else, including an
		/// object already returned, is logged and left untouched.
		/// </summary>
		public void Delete(PoolableObject poolableObject)
		{
			if (instancesInScene.Contains(poolableObject._gameObject))
			{
				// Destroy takes effect at the end of the frame, but the list entry is removed now,
				// so the counts drop at once.
				if (destroyGameObjectInsteadOfStoring)
				{
					GameObject instanceGameObject = poolableObject._gameObject;
					instancesInScene.Remove(instanceGameObject);
					Destroy(instanceGameObject);
				}
				else {
					// Remove instance from  the instancesInScene
					if (instancesInScene.Remove(poolableObject._gameObject) == false)
					{	
						Debug.LogError("Can not remove "+poolableObject._gameObject.name+" "+poolableObject._gameObject.GetInstanceID()+" of type "+poolableObject.gameObjectReferencedName+" from instancesInScene");
					}
					// Desactivate deactivates the object and resets its transform with no parent;
					// only then is it moved under the manager's transform.
					if (poolableObject != null)
					{
						// Unity prefers this way
						poolableObject.Desactivate();
						
						// Parent in the gameObject manager's gameObject
						poolableObject._transform.parent = GameObjectPoolManager.manager._transform;
					}
					else
					{
						Debug.LogError("Instantiated GameObject " + nameID + " has no component PoolableObject");
					}
					// Add instance to instancesStored
					instancesStored.Add(poolableObject._gameObject);
				}
			}
			else
			{
				Debug.LogError("Instantiated GameObject " + nameID + " is not in scene");
			}
		}

		/// <summary>
		/// Parks a component-less object: it is deactivated, moved under the manager and reset to
		/// zero position, zero rotation and unit scale relative to it. It stays in whatever list
		/// already holds it.
		/// </summary>
		public static void DeleteGameObject(GameObject go)
		{
			go.SetActive(false);
			Transform go_transform = go.transform;
			go_transform.parent = GameObjectPoolManager.manager._transform;
			go_transform.localPosition = Vector3.zero;
			go_transform.localEulerAngles = Vector3.zero;
			go_transform.localScale = Vector3.one;
		}
		#endregion
	}
	#endregion
	#endregion
}
