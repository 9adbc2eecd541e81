/*
 * A Graphic that clears its mesh, so nothing is drawn while its rect still takes UI raycasts.
 */
namespace Base.Ui {
	using UnityEngine;
	using UnityEngine.UI;

	public class TouchArea : Graphic {

		//描画
		protected override void OnPopulateMesh (VertexHelper vh)
		{
			base.OnPopulateMesh(vh);
			vh.Clear ();

		}
	}
}
