/*
 * Builds a triangle or a quad that fills the RectTransform, so the shape follows the rect's size
 * and pivot and is rotated and scaled by the UI transform like any other graphic. OnPopulateMesh
 * rebuilds the vertices on every redraw from the unit-square tables below and tints them with the
 * graphic's color.
 */
namespace Base.Ui {
	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	//メッシュを描画するグラフィック.ＵＩの回転やサイズ変更が正常であること.
	public class MeshGraphic : MaskableGraphic {
		private static readonly Vector3[] TRIANGLE = new Vector3[]{
			new Vector3(0.5f,1,0),
			new Vector3(1,0,0),
			new Vector3(0,0,0)
		};
		private static readonly Vector3[] QUAD = new Vector3[]{
			new Vector3(0,1,0),
			new Vector3(1,1,0),
			new Vector3(1,0,0),
			new Vector3(0,0,0)
		};
		[SerializeField, Range(3,4)]
		private int vertexNum = 4;

		//描画
		protected override void OnPopulateMesh (VertexHelper vh)
		{
			var recttransform = GetComponent<RectTransform>();
			var size = recttransform.sizeDelta;
			var pivot = recttransform.pivot;
			vh.Clear ();
			var vertices = new List<UIVertex> ();

			for (int i = 0; i < vertexNum; i++) {
				var vertex = UIVertex.simpleVert;
				vertex.color = color;
				var v = (vertexNum == 3)?(TRIANGLE[i]):(QUAD[i]);
				// Moves the unit corner so the pivot becomes the origin, then scales it by the
				// size; with pivot (0.5,0.5) and size (100,50), QUAD[0] at (0,1) lands at
				// (-50,25).
				vertex.position = new Vector3((v.x-pivot.x)*size.x,(v.y-pivot.y)*size.y);
				vertices.Add(vertex);
			}
			if (vertexNum == 3) {
				vh.AddUIVertexTriangleStream(vertices);
			} else if (vertexNum == 4) {
				vh.AddUIVertexQuad(vertices.ToArray());
			}
		}
	}
}
