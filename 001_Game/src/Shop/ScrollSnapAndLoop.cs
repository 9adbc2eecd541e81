/*
 * Turns a horizontal ScrollRect into a carousel that snaps to the item nearest the centre and can
 * loop endlessly. Refresh measures the active children of the content and sets padding or clones
 * items. Each frame, Update wraps off-screen children to the other end, recomputes the centred
 * child and raises onCenterChanged, and eases the content toward that child. The easing runs only
 * after a drag ends or Move is called; isDrag and isSnapping, set by the drag handlers and Move,
 * gate it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Shop
{
	public class ScrollSnapAndLoop : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IEventSystemHandler
	{
		/// <summary>
		/// Sign of the last movement, 1, -1 or 0; while it is non-zero, only children on one side
		/// of centre can become the new centre.
		/// </summary>
		private int direction = 1;

		[SerializeField]
		private float spacing;

		[SerializeField]
		private bool loop;

		[SerializeField]
		private bool snap = true;

		[SerializeField]
		private float snapSpeed = 7f;

		/// <summary>
		/// Snapping waits until the horizontal velocity has dropped to this value or below.
		/// </summary>
		[SerializeField]
		private float snapThreshold = 2000f;

		private ScrollRect scrollRect;

		private float viewWidth;

		private float contentWidth;

		private RectTransform content;

		private HorizontalLayoutGroup layoutGroup;

		private int itemCount;

		private bool isDrag;

		private bool isSnapping;

		private int centerIndex;

		private ScrollRect.MovementType movementType;

		private List<RectTransform> children = new List<RectTransform>();

		public ScrollSnapAndLoop.CenterChangedEvent onCenterChanged = new ScrollSnapAndLoop.CenterChangedEvent();

		private void Awake()
		{
			this.scrollRect = base.GetComponent<ScrollRect>();
			this.content = this.scrollRect.content;
			// The viewport width is read once here, so later changes to the viewport size are not
			// picked up.
			this.viewWidth = this.scrollRect.viewport.sizeDelta.x;
			this.movementType = this.scrollRect.movementType;
			this.layoutGroup = this.content.GetComponent<HorizontalLayoutGroup>();
		}

		private void Start()
		{
		}

		private void Update()
		{
			if (!this.scrollRect.horizontal)
			{
				return;
			}
			this.Reposition();
			this.CheckCenter();
			this.Snap();
			// Restores the movement type saved in Awake after SetCenter switched it to
			// Unrestricted for a jump.
			if (this.scrollRect.movementType != this.movementType)
			{
				this.scrollRect.movementType = this.movementType;
			}
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				return;
			}
			if (!this.isDrag)
			{
				return;
			}
			// Resuming while a drag was in progress ends the drag in code, so isDrag does not stay
			// set.
			this.OnEndDrag(new PointerEventData(EventSystem.current));
		}

		public void Init()
		{
			this.children.Clear();
			this.itemCount = 0;
			// With horizontal off, Update does nothing until Refresh finds content wider than the
			// view.
			this.scrollRect.horizontal = false;
			this.direction = 0;
		}

		public void Refresh(bool reposition = false)
		{
			this.itemCount = 0;
			this.contentWidth = 0f;
			this.layoutGroup.padding.left = 0;
			this.layoutGroup.padding.right = 0;
			this.children.Clear();
			for (int i = 0; i < this.content.childCount; i++)
			{
				RectTransform child = (RectTransform)this.content.GetChild(i);
				if (child.gameObject.activeSelf)
				{
					this.contentWidth += child.sizeDelta.x;
					this.itemCount++;
					this.children.Add(child);
				}
			}
			// Example: three items 200 wide with spacing 10 give 600 + 20 = 620. With no active
			// child the total is minus the spacing, which takes the early return below.
			this.contentWidth += this.layoutGroup.spacing * (this.itemCount - 1);
			this.scrollRect.horizontal = (this.contentWidth > this.viewWidth);
			if (this.contentWidth <= this.viewWidth)
			{
				Utility.SetAnchoredPosition(this.content, 0f, float.NaN);
				return;
			}
			if (!this.loop)
			{
				// Padding each side by half the spare view width lets the first and last items
				// reach the centre.
				this.layoutGroup.padding.left = this.GetPadding(this.children[0]);
				this.layoutGroup.padding.right = this.GetPadding(this.children[this.itemCount - 1]);
			}
			// A looped strip narrower than two views gets one clone of each item; with the example
			// above and a 500 view, 620 grows to 620 + 600 + 30 = 1250.
			if (this.loop && this.contentWidth < this.viewWidth * 2f)
			{
				for (int j = 0; j < this.itemCount; j++)
				{
					RectTransform clone = Utility.CreateGameObject<RectTransform>(this.children[j].gameObject, this.children[j].parent);
					this.contentWidth += clone.sizeDelta.x;
					this.children.Add(clone);
				}
				this.contentWidth += this.layoutGroup.spacing * this.itemCount;
			}
			if (reposition)
			{
				this.centerIndex = 0;
				// Centres the first child by moving the content opposite to that child's local x.
				Utility.SetLocalPosition(this.content, -this.children[this.centerIndex].localPosition.x, float.NaN, float.NaN);
			}
		}

		public void SetCenter(int index)
		{
			Utility.SetLocalPosition(this.content, -this.children[index].localPosition.x, float.NaN, float.NaN);
			this.scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
		}

		public void Move(int direction)
		{
			if (this.isDrag)
			{
				return;
			}
			this.direction = direction;
			this.isSnapping = true;
			// Only the sign of direction is used, so direction must not be zero and the content
			// shifts by one unit. That shift moves the centred child past x = 0, so
			// GetCenterIndex, filtering by direction, picks its neighbour and Snap slides there.
			float x = this.content.localPosition.x + direction / Mathf.Abs(direction);
			Utility.SetLocalPosition(this.content, x, float.NaN, float.NaN);
		}

		private int GetPadding(RectTransform child)
		{
			return Mathf.RoundToInt((this.viewWidth - child.sizeDelta.x) / 2f);
		}

		public bool IsDragOrIsSnapping()
		{
			return this.isDrag || this.isSnapping;
		}

		private void Reposition()
		{
			if (!this.loop)
			{
				return;
			}
			foreach (RectTransform child in this.children)
			{
				if (child.position.x + child.sizeDelta.x / 2f < -this.viewWidth / 2f)
				{
					// A child wholly past the left edge jumps right by the strip width plus
					// spacing, and one past the right edge jumps left; this uses the serialized
					// spacing field, not the layout group's.
					Utility.SetAnchoredPosition(child, child.anchoredPosition.x + this.contentWidth + this.spacing, float.NaN);
				}
				else if (child.position.x - child.sizeDelta.x / 2f > this.viewWidth / 2f)
				{
					Utility.SetAnchoredPosition(child, child.anchoredPosition.x - this.contentWidth - this.spacing, float.NaN);
				}
			}
		}

		private void Snap()
		{
			if (!this.snap || this.children.Count == 0 || this.isDrag || !this.isSnapping)
			{
				return;
			}
			// While the content still moves faster than snapThreshold, the ScrollRect's own
			// inertia keeps running.
			if (Mathf.Abs(this.scrollRect.velocity.x) > this.snapThreshold)
			{
				return;
			}
			this.scrollRect.velocity = Vector2.zero;
			float target = -this.children[this.centerIndex].localPosition.x;
			// Each frame closes deltaTime × snapSpeed of the gap, about 12 percent at 60 fps with
			// speed 7. Once within one unit, the content is set exactly on the target and the snap
			// ends.
			float next = Mathf.Lerp(this.content.localPosition.x, target, Time.deltaTime * this.snapSpeed);
			if (Mathf.Abs(next - target) < 1f)
			{
				Utility.SetLocalPosition(this.content, target, float.NaN, float.NaN);
				this.direction = 0;
				this.isSnapping = false;
				return;
			}
			Utility.SetLocalPosition(this.content, next, float.NaN, float.NaN);
		}

		private int GetCenterIndex()
		{
			float nearestDistance = float.MaxValue;
			int result = this.centerIndex;
			for (int i = 0; i < this.children.Count; i++)
			{
				float x = this.children[i].position.x;
				// With direction 1, only children at x of 0 or less qualify; with -1, only those
				// right of 0. Ties go to the later index.
				if (this.direction == 0 || -x >= 0f == this.direction > 0)
				{
					float distance = Mathf.Abs(x);
					if (distance <= nearestDistance)
					{
						nearestDistance = distance;
						result = i;
					}
				}
			}
			return result;
		}

		private void CheckCenter()
		{
			int centerIndex = this.GetCenterIndex();
			if (centerIndex != this.centerIndex)
			{
				if (this.onCenterChanged != null)
				{
					// The index is taken modulo itemCount, so a clone reports the same index as
					// the item it copies; with 3 items, child 4 reports 1.
					this.onCenterChanged.Invoke(centerIndex % this.itemCount);
				}
				this.centerIndex = centerIndex;
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			this.isDrag = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			this.isDrag = false;
			this.isSnapping = true;
			// CompareTo turns the release velocity into -1, 0 or 1, which steers the choice of the
			// next centre.
			this.direction = this.scrollRect.velocity.x.CompareTo(0f);
		}

		[System.Serializable]
		public class CenterChangedEvent : UnityEvent<int>
		{
		}
	}
}
