// Stand-in for Unity's UI LayoutGroup and GridLayoutGroup, with RectOffset: hold the padding,
// cell size, spacing and constraint count that the code reads to size its scroll views (all but
// the cell size keep Unity's defaults: nothing sets them). No layout is computed: children keep
// the positions the code gives them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; } = new RectOffset();
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

		public Vector2 spacing { get; }

		public int constraintCount { get; } = 2;
	}
}

namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; }

		public int right { get; }

		public int top { get; }

		public int bottom { get; }
	}
}
