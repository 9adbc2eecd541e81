/*
 * Turns the first touch, or the left mouse button when there is no touch, into screen-space
 * pointer events: down, up, click, begin drag, drag and end drag. Each frame, Update reads the
 * press state and the position, compares the position with the previous frame's and fires the
 * public CustomEvent fields. A press becomes a drag only once the pointer is farther from the
 * press point than the threshold taken from SingleEventSystem. A release then ends the drag, or
 * fires a click if no drag began. All gesture state resets whenever the component is enabled or
 * disabled.
 */
namespace Base.Ui {
	using UnityEngine;

	/// <summary>
	/// Order 1 runs this after default-order scripts such as SingleEventSystem, whose instance
	/// InitTouchEvent reads in OnEnable.
	/// </summary>
	[DefaultExecutionOrder(1)]
	public class ScreenEventSystem : MonoBehaviour {
		private	static ScreenEventSystem instance = null;
		private bool isDragging = false;
		private bool isMoving = false;

		public class PointerEventData {
			public Vector2 position;
			public Vector2 delta;
			public Vector2 pressPosition;
			public PointerEventData(Vector2 position, Vector2 delta, Vector2 pressPosition) {
				this.position = position;
				this.delta = delta;
				this.pressPosition = pressPosition;
			}
		}

		public CustomEvent<PointerEventData> onBeginDrag = new CustomEvent<PointerEventData>();
		public CustomEvent<PointerEventData> onDrag = new CustomEvent<PointerEventData>();
		public CustomEvent<PointerEventData> onEndDrag = new CustomEvent<PointerEventData>();
		public CustomEvent<PointerEventData> onPointerDown = new CustomEvent<PointerEventData>();
		public CustomEvent<PointerEventData> onPointerUp = new CustomEvent<PointerEventData>();
		public CustomEvent<PointerEventData> onClick = new CustomEvent<PointerEventData>();

		private Vector2 lastPosition = Vector2.zero;
		private Vector2 pressPosition = Vector2.zero;
		private float dragThreshold = 100;


		void Awake() {
			// The first instance to wake keeps the static slot; later ones still run, but
			// GetInstance never returns them.
			if (instance != null) {
				return;
			}
			instance = this;
		}


		public static ScreenEventSystem GetInstance() {
			return instance;
		}

		// Use this for initialization
		void Start () {

		}

		// Update is called once per frame
		void Update () {
			ProcessTouchEvent();
		}



		void OnEnable() {
			InitTouchEvent();
		}

		void OnDisable() {
			InitTouchEvent();
		}

		void InitTouchEvent() {
			lastPosition = Vector2.zero;
			pressPosition = Vector2.zero;
			isDragging = false;
			isMoving = false;
			// The threshold is already scaled for DPI in SingleEventSystem, for example 24 pixels
			// on a 300-dpi screen with its default values.
			dragThreshold = SingleEventSystem.GetInstance().pixelDragThreshold;
		}

		void ProcessTouchEvent() {
			var state = GetTouchState();
			var position = GetTouchPosition();
			var delta = position - lastPosition;


			if (state == TouchState.Pressed) {
				if (onPointerDown != null) {
					onPointerDown.Invoke(new PointerEventData(position,delta,pressPosition));
				}
				pressPosition = position;
				isMoving = true;
			}

			// A press and release in the same frame runs both branches: pressPosition is set above
			// and isDragging is still false, so a click fires.
			if (state == TouchState.Released || state == TouchState.PressedAndReleased) {
				if (onPointerUp != null) {
					onPointerUp.Invoke(new PointerEventData(position,delta,pressPosition));
				}
				if (isDragging) {
					if (onEndDrag != null) {
						onEndDrag.Invoke(new PointerEventData(position,delta,pressPosition));
					}
				} else {
					if (onClick != null) {
						onClick.Invoke(new PointerEventData(position,delta,pressPosition));
					}
				}
				isMoving = false;
				isDragging = false;
			}

			if (isMoving && delta != Vector2.zero) {
				if (!isDragging) {
					// Distance is measured from the press point; with a threshold of 24, a pointer
					// 30 pixels from where it went down starts the drag, and onDrag below fires in
					// the same frame.
					isDragging = (pressPosition-position).magnitude > dragThreshold;
					if (isDragging) {
						if (onBeginDrag != null) {
							onBeginDrag.Invoke(new PointerEventData(position,delta,pressPosition));
						}

					}
				}
			} 

			// Fires only on frames where the pointer moved, so holding still during a drag sends
			// nothing.
			if (isDragging && delta != Vector2.zero) {
				if (onDrag != null) {
					onDrag.Invoke(new PointerEventData(position,delta,pressPosition));
				}

			}

			lastPosition = position;
		}

		Vector2 GetTouchPosition() {
			if (Input.touchCount > 0) {
				return Input.GetTouch(0).position;
			}
			return Input.mousePosition;
		}

		enum TouchState {
			Pressed = 0,
			Released = 1,
			PressedAndReleased = 2,
			NotChanged = 3
		}

		TouchState GetTouchState() {
			bool isTouchBegan = false;
			bool isTouchEnded = false;
			if (Input.touchCount > 0) {
				var touch  = Input.GetTouch(0);
				isTouchBegan = (touch.phase == TouchPhase.Began);
				isTouchEnded = (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
			} else {
				isTouchBegan = Input.GetMouseButtonDown(0);
				isTouchEnded = Input.GetMouseButtonUp(0);
			}
			if (isTouchBegan && isTouchEnded) {
				return TouchState.PressedAndReleased;
			}
			if (isTouchBegan) {
				return TouchState.Pressed;
			}
			if (isTouchEnded) {
				return TouchState.Released;
			}
			return TouchState.NotChanged;
		}
	}
}
