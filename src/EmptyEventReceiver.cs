/*
 * Draws no mesh, yet as a Graphic still receives UI raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyEventReceiver : Graphic {
	protected override void OnPopulateMesh(VertexHelper vh) {
		vh.Clear();
	}
}
