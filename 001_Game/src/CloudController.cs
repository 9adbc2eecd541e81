using UnityEngine;
using System.Collections.Generic;

using UIImage = UnityEngine.UI.Image;

/// <summary>
/// Cloud controller．
/// </summary>
public class CloudController : MonoBehaviour {

	[SerializeField]
	private float speed;

	[SerializeField]
	private List<UIImage> cloudImages = new List<UIImage>() ;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
	
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
		UpdateCloudPosition();
	}

	/// <summary>
	/// Updates the cloud position.
	/// </summary>
	private void UpdateCloudPosition () {
		foreach (UIImage image in cloudImages)
		{
			Vector3 pos = image.transform.localPosition;
			// Speed is in local units per frame, so the drift follows the frame rate.
			pos.x -= speed;

			// A cloud wholly past the left edge jumps right by the width of all clouds, which
			// assumes equal widths set side by side; for example three 500-wide clouds wrap by
			// 1500.
			if (pos.x < -image.rectTransform.sizeDelta.x)
			{
				pos.x += image.rectTransform.sizeDelta.x * cloudImages.Count;
			}

			image.transform.localPosition = pos;
		}
	}
}
