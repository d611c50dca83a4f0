// Stand-in for Unity's RectTransform: anchors, pivot, size and anchored position laid out against the
// parent RectTransform's rect, as Unity computes them. No layout groups, no drivers, no canvas scaling:
// a RectTransform without a RectTransform parent lays out against an empty rect at its parent's origin.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPositionValue;
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
		public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
		public Vector2 anchoredPosition { get { return anchoredPositionValue; } set { anchoredPositionValue = value; } }
		public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
		public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, localPositionValue.z); }
			set
			{
				anchoredPositionValue = new Vector2(value.x, value.y);
				localPositionValue.z = value.z;
			}
		}

		/// <summary>Lower-left corner relative to the lower-left anchor.</summary>
		public Vector2 offsetMin { get { return anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue); } }

		/// <summary>Upper-right corner relative to the upper-right anchor.</summary>
		public Vector2 offsetMax { get { return anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); } }

		Rect ParentRect()
		{
			RectTransform p = parentTransform as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		/// <summary>The rectangle in local space (origin at the pivot).</summary>
		public Rect rect
		{
			get
			{
				Vector2 parentSize = ParentRect().size;
				Vector2 size = Vector2.Scale(parentSize, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
				return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
			}
		}

		// Where anchoredPosition zero puts the pivot, in the parent's local space.
		Vector2 AnchorReference()
		{
			Rect p = ParentRect();
			Vector2 a = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
			return new Vector2(p.x + p.width * a.x, p.y + p.height * a.y);
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 p = AnchorReference() + anchoredPositionValue;
			return new Vector3(p.x, p.y, localPositionValue.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			anchoredPositionValue = new Vector2(value.x, value.y) - AnchorReference();
			localPositionValue.z = value.z;
		}

		// Takes the place of the GameObject's plain Transform (AddComponent<RectTransform>).
		internal void TakeOver(Transform old)
		{
			parentTransform = old.parentTransform;
			var siblings = Siblings();
			siblings[siblings.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (Transform child in children)
				child.parentTransform = this;
			localRotationValue = old.localRotationValue;
			localScaleValue = old.localScaleValue;
			localPosition = old.localPositionValue;
		}
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Stand-in for Unity's RectTransformUtility. No camera projection: the screen is taken to be the
	/// world plane of the rectangle (a screen-space overlay canvas), whatever camera is given.
	/// </summary>
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
