/*
 * An EventSystem kept as a single instance across scene loads, with the drag threshold scaled to
 * screen density, and a check of whether a button is the topmost UI element at its own center.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SingleEventSystem : EventSystem {
	private	static SingleEventSystem instance = null;

	[SerializeField]
	int referenceDPI = 100;

	[SerializeField]
	float referencePixelDrag = 8f;



	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (this.gameObject);
		
			pixelDragThreshold = GetPixel(referencePixelDrag);
		
		} else {
			GameObject.Destroy (this.gameObject);
		}
	}
		

	public static SingleEventSystem GetInstance() {
		return instance;
	}

	public int GetPixel(float referencePixel) {
		// With referenceDPI 100 and 8 reference pixels, a 300-dpi screen gives 24; when Screen.dpi
		// reports 0, the result is 0.
		return Mathf.RoundToInt(Screen.dpi/referenceDPI * referencePixel);
	}

	public static bool IsTappable(Button button) {
		if (button == null) {
			return false;
		}
		PointerEventData pointer = new PointerEventData(instance);
		var canvas = button.GetComponentInParent<Canvas>();
		if (canvas == null) {
			return false;
		}

		var center = Utility.GetLocalCenter(button.transform as RectTransform);
		center = button.transform.parent.TransformPoint(center);

		Camera cameraComponent = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;
		pointer.position = RectTransformUtility.WorldToScreenPoint( cameraComponent, center);
		var results = new List<UnityEngine.EventSystems.RaycastResult>();
		instance.RaycastAll(pointer, results);
		if (results.Count > 0) {
			var graphics = new List<Graphic>();
			button.GetComponentsInChildren<Graphic>(graphics);
			// RaycastAll sorts the hits so the first is topmost, and the button counts as tappable
			// only if that hit is one of its own graphics or its children's.
			return graphics.Contains(results[0].gameObject.GetComponent<Graphic>());
		}
		return false;
	}


}
