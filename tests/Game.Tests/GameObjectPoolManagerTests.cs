/*
 * Checks the pool manager in a scene built by a registered loader. A pool configured for two
 * bullets stores them at start, hands one out active at a given position, and takes it back
 * inactive under its own transform. When its store is empty it clones the prefab. Tests in the
 * assembly run one at a time because the engine loop and its scenes are static state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameObjectPoolManagerTests
{
	/// <summary>
	/// Each test starts from a reset engine in a new temporary folder.
	/// </summary>
	public GameObjectPoolManagerTests()
	{
		GameHarness.ResetEngine();
	}

	[Fact]
	public void PoolHandsOutStoredInstancesAndTakesThemBack()
	{
		GameObject bullet = EngineLoop.Prefab("Bullet");
		bullet.AddComponent<PoolableObject>().gameObjectIDForPool = "bullet";
		EngineLoop.RegisterScene("Pool", () =>
		{
			var manager = new GameObject("Pool").AddComponent<GameObjectPoolManager>();
			manager.gameObjectPoolConfigurations = new List<GameObjectPoolManager.GameObjectPoolConfiguration>
			{
				new GameObjectPoolManager.GameObjectPoolConfiguration { name = "bullet", prefabOriginal = bullet, initialNumberOfInstances = 2 }
			};
		});
		Application.LoadLevel("Pool");
		// The test expects the two configured instances to be stored after this one frame.
		EngineLoop.Frame();
		GameObjectPoolManager pool = GameObjectPoolManager.manager;
		Assert.Equal(2, pool.GetNumberOfInstancesStoredOf("bullet"));

		GameObject first = pool.CreateNewInstanceOf("bullet", new Vector3(1f, 2f, 3f));
		Assert.True(first.activeInHierarchy);
		Assert.Equal(new Vector3(1f, 2f, 3f), first.transform.position);
		Assert.Equal(1, pool.GetNumberOfInstancesInSceneOf("bullet"));

		pool.DestroyGameObject(first);
		Assert.False(first.activeSelf);
		Assert.Same(pool.transform, first.transform.parent);
		Assert.Equal(2, pool.GetNumberOfInstancesStoredOf("bullet"));

		// Three at once: the two stored ones, then a new clone of the prefab.
		var handedOut = new HashSet<GameObject> { pool.CreateNewInstanceOf("bullet"), pool.CreateNewInstanceOf("bullet"), pool.CreateNewInstanceOf("bullet") };
		Assert.Contains(first, handedOut);
		Assert.Equal(3, handedOut.Count);
		Assert.Equal(0, pool.GetNumberOfInstancesStoredOf("bullet"));
		// Two more frames are run before checking that the three handed-out instances led to no
		// logged error.
		EngineLoop.RunFrames(2);
		Assert.Equal(0, EngineLoop.LoggedErrors);
	}
}
