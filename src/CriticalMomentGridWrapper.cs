using UnityEngine;

/// <summary>
/// Builds a sizeX by 3 grid of invisible road entities that move at one shared speed; riders are
/// placed on its cells.
/// </summary>
public class CriticalMomentGridWrapper : UnityEngine.Object {
	public CriticalMomentGridElement[,] _grid;
	public CriticalMomentGridWrapper(int sizeX, float gridBaseX, float gridOffset, TrialBattleRoadController rc, GameObject gridElementPrefab, float baseSpeed) {
		_grid = new CriticalMomentGridElement[sizeX,3];

		float gridX = gridBaseX;
		baseOffset = gridBaseX;
		distanceBetweenLines = gridOffset;
		for (int x = 0; x < sizeX; ++x) {
			for (int y = 0; y < 3; ++y) {
				GameObject entityObject = Instantiate(gridElementPrefab);
				_grid[x, y] = entityObject.GetComponent<CriticalMomentGridElement>();
				// Lane y maps to a lateral position of roadHalfWidth times (1 - y), so y 0, 1 and
				// 2 give +half, 0 and -half of the road width.
				_grid[x, y].Init(rc, new Vector2(gridX, rc.roadHalfWidth * -1.0f * (y - 1)));
                _grid[x, y].Speed = baseSpeed;
				_grid[x, y].x = x;
				_grid[x, y].y = y;
			}
			// Columns are spaced gridOffset apart, e.g. base 1 and offset 1 puts columns at x 1,
			// 2, 3 and so on.
			gridX += gridOffset;
		}
	}
	/// <summary>
	/// Base (starting) position of the grid.
	/// </summary>
	/// <value>The base offset.</value>
	public float baseOffset { get; private set; }
	public float distanceBetweenLines { get; private set; }
	/// <summary>
	/// Returns the grid element at the given position.
	/// </summary>
	/// <returns>The get.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public CriticalMomentGridElement Get(int x, int y) {
		return _grid[x,y];
	}
	/// <summary>
	/// Sets the rider on the grid.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public void Set(int x, int y, CriticalMomentRider rider) {
		// An occupied cell rejects the rider, and the rider keeps its previous cell.
		if (_grid[x, y].Rider != null) {
            Debug.LogError (string.Format("There is already a rider on position {0} {1}", x, y));
			return;
		}
		// Clears the old cell first, so a rider never occupies two cells at once.
		if (rider.gridParent != null) {
			rider.gridParent.Rider = null;
		}
		_grid[x, y].Rider = rider;
		rider.gridParent = _grid [x, y];
	}
}
