/*
 * Runs a tutorial overlay that types out a conversation line in a speech window, highlights parts
 * of the screen and waits for the player to tap. Each public Open, SetFocus, SetTapGuidance,
 * SetDialog or SetTouchScreen call stores a close callback, may lift target objects above the
 * full-screen block button, sets up the focus frame, arrow and dimming panels, and picks a State.
 * Update reveals text over unscaled time, and OnClickFrame, OnClickButton, the skip dialog
 * handlers and OnEscape move the state on and fire the stored callback. SetStateEndNone is the
 * shared teardown that puts borrowed objects back under their old parents and hides every overlay
 * part.
 */
namespace Tutorial
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Base.Ui;
	using Game.Sound;
	using Game.Util;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	[RequireComponent(typeof(UnscaledTime))]
	public class MessageWindow : MonoBehaviour, IEscapeHandler
	{
		/// <summary>
		/// Arrow directions; the int value of each member indexes arrowInfo, so the order must
		/// match the serialized arrowInfo entries.
		/// </summary>
		public enum Direction
		{
			Upper,
			Bottom,
			BottomRight,
			UpperRight,
			BottomLeft,
			UpperLeft,
		}

		/// <summary>
		/// Per-direction arrow look: the sprite shown on the arrow image and the vector handed to
		/// Cursor.SetDirection.
		/// </summary>
		[Serializable]
		public class ArrowInfo
		{
			public Sprite sprite;
			public Vector2 direction;
		}

		/// <summary>
		/// Move while text is being typed, End once it is fully shown, Active while waiting for a
		/// tap on a focus or guided button, Wait while any screen tap goes to onTapScreen, and None
		/// when idle.
		/// </summary>
		public enum State
		{
			None,
			Active,
			Move,
			End,
			Wait,
		}

		[SerializeField]
		private Color blockBackgroundColor = new Color (0f, 0f, 0f, 0.5f);
		[SerializeField]
		private float messageSpeed = 20f;
		[SerializeField]
		private Text message;
		[SerializeField]
		private AudioClip clickSound;
		[SerializeField]
		private AudioClip popupSound;
		[SerializeField]
		private GameObject skip;
		[SerializeField]
		private GameObject skipDialog;
		[SerializeField]
		private GameObject window;
		[SerializeField]
		private Button block;
		[SerializeField]
		private Transform frame;
		[SerializeField]
		private Transform speech;
		[SerializeField]
		private Image arrow;
		[SerializeField]
		private Image focus;
		[SerializeField]
		private Image subFocus;
		[SerializeField]
		private Transform attention;
		[SerializeField]
		private FlickAnimation flickAnimation;
		[SerializeField]
		private ArrowInfo[] arrowInfo = new ArrowInfo[Enum.GetNames (typeof(Direction)).Length];
		[SerializeField]
		private ConversationMaster[] firstConversationMaster;
		[SerializeField]
		private MotionAnimation face;
		/// <summary>
		/// Dimming panels laid out around the focus holes; the one-hole layout uses the first four
		/// and the two-hole layout the first seven.
		/// </summary>
		[SerializeField]
		private Image[] backgrounds;
		/// <summary>
		/// Subtracted from each focus width and height before the holes are cut, so the panels
		/// overlap the focus frame edge by half this value on each side.
		/// </summary>
		[SerializeField]
		private float focusSizeOffset = 10f;
		[SerializeField]
		private UnscaledTime skipUnscaledTime;
		[SerializeField]
		private UnscaledTime focusWaitUnscaledTime;
		private CanvasScaler canvasScaler;
		private Action onClose;
		private Action onTapScreen;
		private Action < int > onSkip;
		/// <summary>
		/// Full text of the current line after optional string.Format, including rich-text tags.
		/// </summary>
		private string messageData;
		/// <summary>
		/// Number of visible characters to show, as a float derived from elapsed time in Update.
		/// </summary>
		private float wordCount;
		/// <summary>
		/// Seconds spent in the skip dialog, subtracted from the typing clock so text does not jump
		/// ahead after the dialog closes.
		/// </summary>
		private float waitTime;
		private UnscaledTime unscaledTime;
		private State state;
		private ConversationMaster conversationMaster;
		private Transform targetParent;
		private Transform target;
		private Vector3 initTargetPosition;
		private Transform optionTarget;
		private Transform optionTargetParent;
		private Transform optionTargetAdd;
		private Transform optionTargetParentAdd;
		private Button button;
		private Button[] buttons;
		private Cursor cursor;
		private bool isFocus;
		private bool isSubFocus;
		private bool isBackground;
		/// <summary>
		/// How many entries of backgrounds the last layout used, so SetActiveBackground touches
		/// just those.
		/// </summary>
		private int backgroundNumber;
		/// <summary>
		/// Block colour captured in Awake and used whenever the screen should not be dimmed.
		/// </summary>
		private Color initBlockColor;
		/// <summary>
		/// Length of messageData with all tags removed; typing ends when wordCount reaches it.
		/// </summary>
		private int realWordCount;
		/// <summary>
		/// Block colour saved when the skip dialog opens and restored if the player declines the
		/// skip.
		/// </summary>
		private Color messageBackgroundColor;

		/// <summary>
		/// Opens a plain conversation line; the dimming colour goes on the block only when the line
		/// was found, because a missing id has already closed through onClose.
		/// </summary>
		public bool Open(int id, Action<int> onSkip,Action onClose = null,string optionMessage = null)
		{
			bool isOpen = SetOpen(id,onSkip,onClose,optionMessage);
			if (isOpen) {
				block.image.color = blockBackgroundColor;
			}

			return isOpen;
		}

		/// <summary>
		/// Opens a line together with a single focus frame and cuts one hole in the dimming panels
		/// at the final focus position.
		/// </summary>
		public void Open(int id, Action<int> onSkip, Vector2 focusPosition, Vector2 focusSize, Action onClose = null, string optionMessage = null, Transform target = null)
		{
			SetOpen (id, onSkip, focusPosition, focusSize, onClose, optionMessage, target);
			SetBackgroundPosition (focus.transform.localPosition, focusSize);
		}

		/// <summary>
		/// Same as the focus overload, plus a sub-focus frame; the seven-panel layout leaves holes
		/// for both frames.
		/// </summary>
		public void Open(int id, Action<int> onSkip, Vector2 focusPosition, Vector2 focusSize, Vector2 subFocusPosition, Vector2 subFocusSize, Action onClose = null, string optionMessage = null, Transform target = null, Transform subTarget = null) {
			SetOpen (id, onSkip, focusPosition, focusSize, onClose, optionMessage, target);
			SetFocusInfo (subFocusPosition, subFocusSize, subTarget);
			SetBackgroundPosition (focus.transform.localPosition, focusSize, subFocus.transform.localPosition, subFocusSize);
		}

		/// <summary>
		/// Opens a line while guiding a tap on a button inside target. SetOpen runs after the
		/// guidance setup, so the state ends up Move and the block enabled again; once the text is
		/// shown, frame taps do not close because the arrow stays active, leaving the guided button
		/// to end it through OnClickButton.
		/// </summary>
		public void Open(int id, Action<int> onSkip, Transform target, Vector2 arrowPosition, Direction direction, Vector2 focusSize, Action onClose = null, string optionMessage = null, Transform optionTarget = null)
		{
			SetupTapGuidance (target, arrowPosition, direction, focusSize, onClose, optionTarget);
			SetOpen (id,onSkip,onClose,optionMessage);
			SetBackgroundPosition (target.localPosition, focusSize);
		}

		/// <summary>
		/// Lifts target above the block with no message, dimming or arrow; any button inside it
		/// ends the step through OnClickButton, which restores the parent and calls onClose.
		/// </summary>
		public void SetDialog(Transform target, Action onClose = null) {
			this.onClose = onClose;
			this.target = target;
			block.enabled = false;
			block.image.color = initBlockColor;
			// button keeps the first child button for OnEscape, while buttons holds all of them so
			// their listeners can be removed later.
			button = target.GetComponentInChildren<Button> ();
			buttons = target.GetComponentsInChildren<Button> ();
			for (int i = 0; i < buttons.Length; i++) {
				buttons [i].onClick.AddListener (this.OnClickButton);
			}
			targetParent = target.parent;
			target.SetParent (block.transform, true);
			state = State.Active;
		}

		/// <summary>
		/// Enables the block so any tap on the screen reaches OnClickFrame, which in Wait only
		/// forwards it to onTapScreen and never closes anything itself.
		/// </summary>
		public void SetTouchScreen(Action onTapScreen = null) {
			this.onTapScreen = onTapScreen;
			block.enabled = true;
			block.image.color = initBlockColor;
			state = State.Wait;
		}

		/// <summary>
		/// Same as SetDialog: the target's buttons close the step while the disabled block ignores
		/// taps elsewhere.
		/// </summary>
		public void SetTouchScreen(Transform target, Action onClose = null) {
			this.target = target;
			this.onClose = onClose;
			block.enabled = false;
			block.image.color = initBlockColor;
			button = target.GetComponentInChildren<Button> ();
			buttons = target.GetComponentsInChildren<Button> ();
			for (int i = 0; i < buttons.Length; i++) {
				buttons [i].onClick.AddListener (this.OnClickButton);
			}
			targetParent = target.parent;
			target.SetParent (block.transform, true);
			state = State.Active;
		}

		/// <summary>
		/// Leaves Wait; with onTapScreen cleared, OnEscape no longer treats the screen as tappable
		/// unless the window is showing.
		/// </summary>
		public void SetEndTouchScreen() {
			this.onTapScreen = null;
			state = State.None;
		}

		/// <summary>
		/// Tap guidance with the focus centred on the target's first button and a one-hole dimming
		/// layout around the target's local position.
		/// </summary>
		public void SetTapGuidance(Transform target, Vector2 arrowPosition, Direction direction, Vector2 focusSize, Action onClose = null, Transform optionTarget = null, bool isArrowOffset = false)
		{
			SetupTapGuidance (target, arrowPosition, direction, focusSize, onClose, optionTarget, isArrowOffset);
			SetBackgroundPosition(target.localPosition, focusSize);
			state = State.Active;
		}

		/// <summary>
		/// Tap guidance where the focus is placed on its own: relative to the button when
		/// isArrowOffset is set, otherwise at focusPosition in the focus's local space, keeping its
		/// z.
		/// </summary>
		public void SetTapGuidance(Transform target, Vector2 arrowPosition, Vector2 focusPosition, Direction direction, Vector2 focusSize, Action onClose = null, Transform optionTarget = null, bool isArrowOffset = false)
		{
			SetupTapGuidance (target, arrowPosition, direction, focusSize, onClose, optionTarget, isArrowOffset);
			if (isArrowOffset) {
				this.focus.transform.position = this.button.transform.position;
				Vector3 focusPositon = this.focus.transform.localPosition;
				focusPositon.x += focusPosition.x;
				focusPositon.y += focusPosition.y;
				this.focus.transform.localPosition = focusPositon;
			} else {
				Vector3 focusPositon = this.button.transform.localPosition;
				focusPositon.x = focusPosition.x;
				focusPositon.y = focusPosition.y;
				this.focus.transform.localPosition = focusPositon;
			}
			SetBackgroundPosition(this.focus.transform.localPosition, focusSize);
		}

		/// <summary>
		/// Shows a focus frame and one hole; SetupFocus starts the one-second timer, so Update
		/// closes it by itself after a second of unscaled time.
		/// </summary>
		public void SetFocus(Vector2 position, Vector2 size, Action onClose = null, Transform target = null)
		{
			SetupFocus (position, size, onClose, target);
			SetBackgroundPosition(focus.transform.localPosition, size);
		}

		/// <summary>
		/// Two-frame version of SetFocus; the same one-second auto close applies to both frames.
		/// </summary>
		public void SetFocus(Vector2 position, Vector2 size, Vector2 subPosition, Vector2 subSize, Action onClose = null, Transform target = null, Transform subTarget = null)
		{
			SetupFocus (position, size, onClose, target);
			SetFocusInfo (subPosition, subSize, subTarget);
			SetBackgroundPosition (focus.transform.localPosition, size, subFocus.transform.localPosition, subSize);
		}

		/// <summary>
		/// Focus plus flick animation; stopping the focus timer keeps Update from closing the step,
		/// so only SetEndFlickAnimation ends it. The focus is placed using offsetTarget while
		/// target is the object being flicked.
		/// </summary>
		public void SetFocus(Vector2 position, Vector2 size, bool isFlickOn, Transform target, Action onClose = null, Transform offsetTarget = null)
		{
			SetupFocus (position, size, onClose, offsetTarget);
			SetFlickAnimation (isFlickOn, target, onClose);
			focusWaitUnscaledTime.EndTime ();
		}

		public bool GetIsFlickAnimation()
		{
			return flickAnimation.gameObject.activeSelf;
		}

		public FlickAnimation GetFlickAnimation()
		{
			return flickAnimation;
		}

		/// <summary>
		/// Moves target under this window, keeping its world position and then zeroing its local z,
		/// and remembers its old parent and local position for SetEndFlickAnimation.
		/// </summary>
		public void SetFlickAnimation(bool isFlickOn, Transform target, Action onClose = null)
		{
			this.onClose = onClose;
			this.target = target;
			initTargetPosition = target.localPosition;
			targetParent = target.parent;
			target.SetParent(this.transform, true);
			Vector3 targetPosition = initTargetPosition;
			targetPosition.z = 0f;
			target.localPosition = targetPosition;

			// The added Image is fully transparent; Unity UI images are raycast targets by
			// default, so the target can take pointer input, and the Image is destroyed again when
			// the flick ends.
			Image image = target.gameObject.AddComponent<Image>();
			image.color = new Color(0f, 0f, 0f, 0f);
			block.enabled = false;
			block.image.color = initBlockColor;
			flickAnimation.SetDirection(isFlickOn);
			flickAnimation.gameObject.SetActive(true);
		}

		/// <summary>
		/// Returns true when no flick animation is showing, false without changing anything when
		/// the requested direction differs from the running animation's, and otherwise restores the
		/// target, hides the overlay, goes to None and calls onClose.
		/// </summary>
		public bool SetEndFlickAnimation(bool isFlickOn)
		{
			if (!flickAnimation.gameObject.activeSelf) {
				return true;
			}

			if (flickAnimation.IsFlickOn != isFlickOn) {
				return false;
			}

			target.SetParent(targetParent, true);
			target.localPosition = initTargetPosition;
			focus.gameObject.SetActive(false);
			Destroy(target.GetComponent<Image>());
			flickAnimation.gameObject.SetActive(false);
			SetActiveBackground(false);
			isBackground = false;
			state = State.None;
			if (onClose != null) {
				onClose ();
			}
			return true;
		}

		/// <summary>
		/// Lifts one more object above the block; a null target is ignored. SetStateEndNone puts it
		/// back, so a second call before that replaces the remembered object.
		/// </summary>
		public void SetOptionTargetAdd(Transform target)
		{
			if (target != null) {
				optionTargetAdd = target;
				optionTargetParentAdd = target.parent;
				optionTargetAdd.SetParent (block.transform, true);
			}
		}

		/// <summary>
		/// Shared focus setup: with no target, position is the focus's local x and y; with a
		/// target, the focus first moves onto the target's world position and position is added as
		/// a local offset. The focus timer starts here, and isSubFocus is reset so only callers
		/// that add a sub-focus show one.
		/// </summary>
		private void SetupFocus(Vector2 position, Vector2 size, Action onClose = null, Transform target = null)
		{
			this.onClose = onClose;
			block.enabled = false;
			block.image.color = initBlockColor;
			focusWaitUnscaledTime.StartTime ();
			if (target == null) {
				Vector3 savePosition = this.focus.transform.localPosition;
				savePosition.x = position.x;
				savePosition.y = position.y;
				this.focus.transform.localPosition = savePosition;
			} else {
				this.focus.transform.position = target.transform.position;
				Vector3 savePosition = this.focus.transform.localPosition;
				savePosition.x += position.x;
				savePosition.y += position.y;
				this.focus.transform.localPosition = savePosition;
			}
			this.focus.rectTransform.sizeDelta = size;
			this.focus.gameObject.SetActive(true);
			this.isSubFocus = false;
			state = State.Active;
		}

		/// <summary>
		/// Shared tap-guidance setup: lifts target and optionTarget above the disabled block, hooks
		/// OnClickButton to every child button, and places the arrow, cursor and focus on the first
		/// child button.
		/// </summary>
		private void SetupTapGuidance(Transform target, Vector2 arrowPosition, Direction direction, Vector2 focusSize, Action onClose = null, Transform optionTarget = null, bool isArrowOffset = false)
		{
			this.target = target;
			this.optionTarget = optionTarget;
			this.onClose = onClose;
			block.enabled = false;
			block.image.color = initBlockColor;
			focus.gameObject.SetActive(true);
			// GetComponentInChildren must find a button, since the arrow and focus are placed from
			// button.transform.
			button = target.GetComponentInChildren<Button> ();
			buttons = target.GetComponentsInChildren<Button> ();
			for (int i = 0; i < buttons.Length; i++) {
				buttons [i].onClick.AddListener (this.OnClickButton);
			}
			targetParent = target.parent;
			target.SetParent (block.transform, true);
			int directionIndex = (int)direction;
			arrow.sprite = arrowInfo [directionIndex].sprite;
			arrow.SetNativeSize ();
			// With isArrowOffset the arrow starts on the button's world position and arrowPosition
			// is added in local space; without it arrowPosition replaces the local x and y. In
			// both cases z is forced to 0.
			if (isArrowOffset) {
				arrow.transform.position = button.transform.position;
				Vector3 savePosition = arrow.transform.localPosition;
				savePosition.x += arrowPosition.x;
				savePosition.y += arrowPosition.y;
				savePosition.z = 0f;
				arrow.transform.localPosition = savePosition;
			} else {
				Vector3 savePosition = arrow.transform.localPosition;
				savePosition.x = arrowPosition.x;
				savePosition.y = arrowPosition.y;
				savePosition.z = 0f;
				arrow.transform.localPosition = savePosition;
			}
			cursor.SetDirection(arrowInfo [directionIndex].direction);
			cursor.gameObject.SetActive(true);
			focus.transform.position = button.transform.position;
			focus.rectTransform.sizeDelta = focusSize;
			if (optionTarget != null) {
				optionTargetParent = optionTarget.parent;
				optionTarget.SetParent (block.transform, true);
			}
			// Focus and cursor are reparented under this window here, and SetStateEndNone returns
			// them under attention.
			focus.transform.SetParent (this.transform, true);
			cursor.transform.SetParent (this.transform, true);
			state = State.Active;
		}

		/// <summary>
		/// Runs the plain SetOpen, then SetupFocus, which sets Active and disables the block; the
		/// lines after it put the block back, stop the one-second focus timer, return to Move so
		/// the text still types, and set isFocus after SetOpen has cleared it so the focus hides
		/// and shows with the window.
		/// </summary>
		public void SetOpen(int id, Action<int> onSkip, Vector2 focusPosition, Vector2 focusSize, Action onClose = null, string optionMessage = null, Transform target = null)
		{
			SetOpen (id, onSkip, onClose, optionMessage);
			SetupFocus (focusPosition, focusSize, onClose, target);
			block.enabled = true;
			focusWaitUnscaledTime.EndTime ();
			state = State.Move;
			isFocus = true;
		}

		/// <summary>
		/// Finds conversation id in MasterData, copying a matching firstConversationMaster entry
		/// into the dictionary on a miss; if neither has it, onClose runs right away and false is
		/// returned without touching the window.
		/// </summary>
		private bool SetOpen(int id,Action<int> onSkip,Action onClose = null,string optionMessage = null)
		{
			MasterData masterData = MasterData.GetInstance ();
			if (!masterData.conversationMaster.ContainsKey (id)) {
				bool isSet = false;
				for (int i = 0; i < firstConversationMaster.Length; i++) {
					if (firstConversationMaster [i].id == id) {
						masterData.conversationMaster [id] = firstConversationMaster [i];
						isSet = true;
						break;
					}
				}

				if (!isSet) {
					if (onClose != null) {
						onClose ();
					}
					return false;
				}
			}

			this.onClose = onClose;
			this.onSkip = onSkip;
			window.SetActive (true);
			conversationMaster = masterData.conversationMaster [id];
			Vector3 windowPosition = window.transform.localPosition;
			Vector3 framePosition = frame.localPosition;
			Vector3 facePosition = face.transform.localPosition;
			Vector3 speechPosition = speech.localPosition;
			Vector3 faceScale = face.transform.localScale;
			Vector3 speechScale = speech.localScale;
			Vector3 messageScale = message.transform.localScale;
			// Positions 1 to 6 each set the window height, frame offset, face side and face flip.
			// For example, position 3 puts the window 296 up, the frame 242 right and the face at
			// 611 with x scale 1, so speech and message get -1. Any other value keeps the current
			// positions and face scale.
			switch (conversationMaster.position) {
			case 1:
				windowPosition.y = 0f;
				framePosition.x = 0f;
				facePosition.x = -611;
				speechPosition.x = 123f;
				faceScale.x = -1;
				break;
			case 2:
				windowPosition.y = 296f;
				framePosition.x = -242f;
				facePosition.x = -611;
				speechPosition.x = 123f;
				faceScale.x = -1;
				break;
			case 3:
				windowPosition.y = 296f;
				framePosition.x = 242f;
				facePosition.x = 611;
				speechPosition.x = -123f;
				faceScale.x = 1;
				break;
			case 4:
				windowPosition.y = -296f;
				framePosition.x = -242f;
				facePosition.x = -611;
				speechPosition.x = 123f;
				faceScale.x = -1;
				break;
			case 5:
				windowPosition.y = -296f;
				framePosition.x = 242f;
				facePosition.x = 611;
				speechPosition.x = -123f;
				faceScale.x = 1;
				break;
			case 6:
				windowPosition.y = -192f;
				framePosition.x = 242f;
				facePosition.x = 611f;
				speechPosition.x = -123f;
				faceScale.x = 1;
				break;
			}
			// Speech and message always take the opposite x-scale sign of the face.
			speechScale.x = -faceScale.x;
			messageScale.x = -faceScale.x;
			window.transform.localPosition = windowPosition;
			frame.localPosition = framePosition;
			face.transform.localPosition = facePosition;
			speech.localPosition = speechPosition;
			face.transform.localScale = faceScale;
			speech.localScale = speechScale;
			message.transform.localScale = messageScale;
			message.text = string.Empty;
			// face is 1-based in the conversation data while motion indices start at 0.
			face.SetMotionIndex(conversationMaster.face - 1);
			if (optionMessage == null) {
				messageData = conversationMaster.text;
			} else {
				// optionMessage fills the {0} style placeholders in the conversation text.
				messageData = string.Format (conversationMaster.text,optionMessage);
			}
			skip.SetActive (GetIsSkip ());
			wordCount = 0f;
			// Tags are removed before counting, so "a<color=red>bc</color>" counts 3 characters
			// and, at messageSpeed 20, is fully typed after 0.15 seconds.
			realWordCount = Regex.Replace (messageData, "<.*?>", String.Empty, RegexOptions.Singleline).Length;
			waitTime = 0f;
			isFocus = false;
			block.enabled = true;
			unscaledTime.StartTime ();
			state = State.Move;
			return true;
		}

		/// <summary>
		/// Shared listener for guided buttons; teardown runs before onClose, so the callback sees
		/// the targets already back under their original parents.
		/// </summary>
		private void OnClickButton()
		{
			SetStateEndNone ();
			if (onClose != null) {
				onClose ();
			}
		}

		/// <summary>
		/// Hides the window, panels and focus while the skip dialog is up, remembering the block
		/// colour so a "No" can put the same dimming back.
		/// </summary>
		public void OnClickSkip()
		{
			SoundPlayer.PlaySe (SoundConstants.SE_POPUP01, false);
			messageBackgroundColor = block.image.color;
			SetActiveMessageWindow (false);
			skipDialog.SetActive (true);
			skipUnscaledTime.StartTime ();
			SetActiveBackground (false);
		}

		/// <summary>
		/// Clears onClose first, so confirming a skip calls onSkip with the conversation's skip
		/// value and never the normal close callback.
		/// </summary>
		public void OnClickSkipYes()
		{
			skipDialog.SetActive (false);
			SetStateEndNone ();
			SetActiveMessageWindow (false);
			state = State.None;
			onClose = null;
			if (onSkip != null) {
				onSkip (conversationMaster.skip);
			}
		}

		/// <summary>
		/// Adds the time spent in the dialog to waitTime; for example 0.5 seconds in the dialog at
		/// 2 seconds elapsed leaves typing at 1.5 seconds, or 30 characters at speed 20.
		/// </summary>
		public void OnClickSkipNo()
		{
			waitTime += skipUnscaledTime.GetElapsedTime ();
			skipUnscaledTime.EndTime();
			Time.timeScale = 0f;
			skipDialog.SetActive (false);
			SetActiveMessageWindow (true);
			if (isBackground) {
				SetActiveBackground (true);
			}
			block.image.color = messageBackgroundColor;
		}

		/// <summary>
		/// Escape handling order: close the skip dialog, else open it, else click the guided
		/// button, else act as a frame tap when the window or a screen-tap callback is present;
		/// false means none of these applied.
		/// </summary>
		public bool OnEscape()
		{
			if (skipDialog.activeInHierarchy) {
				OnClickSkipNo ();
				return true;
			}
			if (skip.activeInHierarchy) {
				OnClickSkip ();
				return true;
			}
			 if (ButtonUtil.Click(button)) {
				return true;
			}
			if (window.activeInHierarchy || onTapScreen != null) {
				OnClickFrame ();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Frame taps act by state: Wait forwards to onTapScreen, Active closes the focus step,
		/// Move shows the whole line at once, and End closes the window only when no arrow is
		/// showing.
		/// </summary>
		public void OnClickFrame()
		{
			switch (state) {
			case State.Wait:
				if (onTapScreen != null) {
					this.onTapScreen ();
				}
				break;
			case State.Active:
				PlayClickSound ();
				focus.gameObject.SetActive (false);
				subFocus.gameObject.SetActive (false);
				SetActiveBackground (false);
				isBackground = false;
				state = State.None;
				if (onClose != null) {
					onClose ();
				}
				break;
			case State.Move:
				PlayClickSound ();
				SetStateEnd ();
				break;
			case State.End:
				if (!arrow.gameObject.activeSelf) {
					PlayClickSound ();
					SetActiveMessageWindow (false);
					SetActiveBackground (false);
					isBackground = false;
					state = State.None;
					if (onClose != null) {
						onClose ();
					}
				}
				break;
			}
		}

		/// <summary>
		/// Forced teardown that drops onClose afterwards, so no close callback fires for this step.
		/// </summary>
		public void SetEnd()
		{
			SetStateEndNone ();
			onClose = null;
		}

		/// <summary>
		/// Looks up the cursor on the arrow, the CanvasScaler anywhere under the root canvas and
		/// the typing clock, and records the block's starting colour before any call recolours it.
		/// </summary>
		private void Awake(){
			cursor = arrow.GetComponent<Cursor> ();
			initBlockColor = block.image.color;
			canvasScaler = base.transform.root.GetComponentInChildren<CanvasScaler> ();
			unscaledTime = base.GetComponent<UnscaledTime>();
		}

		/// <summary>
		/// The focus timer check runs before the skip-dialog early return, so a timed focus closes
		/// after one second even while the dialog is open; typing pauses while the dialog is
		/// active.
		/// </summary>
		private void Update(){
			if (skipUnscaledTime.GetIsStart()) {
				skipUnscaledTime.GetElapsedTime ();
			}
			if (focusWaitUnscaledTime.GetIsStart() && focusWaitUnscaledTime.GetElapsedTime() >= 1f) {
				focusWaitUnscaledTime.EndTime ();
				focus.gameObject.SetActive (false);
				subFocus.gameObject.SetActive (false);
				SetActiveBackground (false);
				isBackground = false;
				state = State.None;
				if (onClose != null) {
					onClose ();
				}
			}

			if (skipDialog.activeSelf) {
				return;
			}
			switch (state) {
			case State.Move:
				// Typing speed is messageSpeed characters per second of unscaled time, minus time
				// spent in the skip dialog, so it keeps running when Time.timeScale is 0.
				wordCount = (unscaledTime.GetElapsedTime() - waitTime) * messageSpeed;
				if (wordCount >= realWordCount) {
					this.SetStateEnd ();
				} else {
					this.message.text = GetShowMessage (messageData, (int)wordCount);
				}
				break;
			}
		}

		/// <summary>
		/// Copies tags whole and counts only visible characters, then closes still-open tags. For
		/// "a&lt;color=red&gt;bc&lt;/color&gt;" and count 2, the tag name "color" is recorded at
		/// the '=', the whole tag is copied at the '&gt;', and the result is
		/// "a&lt;color=red&gt;b&lt;/color&gt;".
		/// </summary>
		private string GetShowMessage(string message,int count)
		{
			int i = 0;
			int tagLength = 0;
			int messageCount = 0;
			string showMessage = string.Empty;
			List < string > tagList = new List< string >();
			for (; messageCount < count && i < message.Length; i++) {
				string text = message.Substring (i, 1);
				if (text == "<") {
					int j = 1;
					bool isEndTag = false;
					tagLength = 0;
					string tagName = string.Empty;
					while (i < message.Length) {
						tagLength++;
						string tag = message.Substring (i + j, 1);
						// A '/' right after '<' marks a closing tag, which removes its name from
						// the open list instead of adding one.
						if (j == 1 && tag == "/") {
							isEndTag = true;
						}
						// Names are taken only from tags that contain '=', so a tag like "<b>" is
						// copied but never closed automatically.
						if (tag == "=") {
							if (!isEndTag && j - 1 > 0) {
								tagName = message.Substring (i + 1, j - 1);
							}
						} else if (tag == ">") {
							if (isEndTag) {
								string listTagName = message.Substring (i + 2, j - 2);
								if (tagList.Contains(listTagName)) {
									tagList.Remove (listTagName);
								}
							} else {
								if (!string.IsNullOrEmpty (tagName)) {
									tagList.Add (tagName);
								}
							}
							string shortTag = message.Substring (i, j + 1);
							showMessage += shortTag;
							break;
						}
						j++;
					}
					// Skips past the tag; the for-loop increment then steps onto the first
					// character after '>'.
					i += j;
				} else {
					showMessage += text;
					messageCount++;
				}
			}
			for (int j = 0; j < tagList.Count; j++) {
				showMessage = showMessage + "</" + tagList [j] + ">";
			}
			return showMessage;
		}

		/// <summary>
		/// Shows the whole line, stops the face motion and enters End, where the next frame tap
		/// closes the window.
		/// </summary>
		private void SetStateEnd()
		{
			message.text = messageData.Substring(0, messageData.Length);
			face.SetStop ();
			state = State.End;
		}

		/// <summary>
		/// Common teardown: returns every borrowed object to its remembered parent, detaches the
		/// button listeners, re-enables the block, hides focus, cursor, window and panels, and
		/// stops the focus timer.
		/// </summary>
		private void SetStateEndNone()
		{
			if (target != null) {
				target.SetParent (targetParent, true);
				target = null;
			}
			if (optionTarget != null) {
				optionTarget.SetParent (optionTargetParent, true);
				optionTarget = null;
			}
			if (optionTargetAdd != null) {
				optionTargetAdd.SetParent (optionTargetParentAdd, true);
				optionTargetAdd = null;
			}
			if (buttons != null) {
				for (int i = 0; i < buttons.Length; i++) {
					buttons [i].onClick.RemoveListener (this.OnClickButton);
				}
				buttons = null;
			}
			button = null;
			block.enabled = true;
			focus.transform.SetParent (attention,true);
			focus.gameObject.SetActive (false);
			subFocus.gameObject.SetActive (false);
			if (cursor != null) {
				cursor.transform.SetParent (attention, true);
				cursor.gameObject.SetActive (false);
			}
			SetActiveMessageWindow (false);
			SetActiveBackground (false);
			isBackground = false;
			focusWaitUnscaledTime.EndTime ();
			state = State.None;
		}

		/// <summary>
		/// Shows or hides the window and skip button together, along with the focus frames only
		/// when the line was opened with a focus; the block is dimmed only while the window is
		/// shown.
		/// </summary>
		private void SetActiveMessageWindow(bool isActive)
		{
			window.SetActive (isActive);
			skip.SetActive (isActive && GetIsSkip ());
			if (isFocus) {
				focus.gameObject.SetActive (isActive);
				if (isSubFocus) {
					subFocus.gameObject.SetActive (isActive);
				}
			}
			block.image.color = isActive? blockBackgroundColor:initBlockColor;
		}

		/// <summary>
		/// Places the sub-focus with the same rules SetupFocus uses for the main focus, and sets
		/// isSubFocus so it is shown and hidden with the window.
		/// </summary>
		private void SetFocusInfo(Vector2 position, Vector2 size, Transform target = null)
		{
			if (target == null) {
				Vector3 savePosition = subFocus.transform.localPosition;
				savePosition.x = position.x;
				savePosition.y = position.y;
				subFocus.transform.localPosition = savePosition;
			} else {
				subFocus.transform.position = target.transform.position;
				Vector3 savePosition = subFocus.transform.localPosition;
				savePosition.x += position.x;
				savePosition.y += position.y;
				subFocus.transform.localPosition = savePosition;
			}
			subFocus.rectTransform.sizeDelta = size;
			subFocus.gameObject.SetActive(true);
			this.isSubFocus = true;
		}

		/// <summary>
		/// Cuts one hole with four panels: full-height strips left and right of the hole, and
		/// hole-wide strips above and below. For example, with a reference width of 1000, position
		/// (100, 0), size (210, 110) and offset 10, the hole spans x 0 to 200, the left strip is
		/// 500 wide at x -250 and the right one 300 wide at x 350.
		/// </summary>
		private void SetBackgroundPosition(Vector2 position, Vector2 size)
		{
			// Panel height is the reference height times the screen's width-to-height ratio, and
			// panels are centred on y 0.
			float yMax = canvasScaler.referenceResolution.y * Screen.currentResolution.width / Screen.currentResolution.height;
			float xHalf = canvasScaler.referenceResolution.x / 2f;
			float yHalf = yMax / 2f;
			float sizeX = size.x - focusSizeOffset;
			float sizeY = size.y - focusSizeOffset;
			float sizeXHalf = sizeX / 2f;
			float sizeYHalf = sizeY / 2f;

			float xMin = position.x - sizeXHalf;
			float xMax = position.x + sizeXHalf;
			float yMin = position.y - sizeYHalf;
			float yMax2 = position.y + sizeYHalf;
			this.backgrounds [0].rectTransform.sizeDelta = new Vector2 (xMin + xHalf, yMax);
			this.backgrounds [1].rectTransform.sizeDelta = new Vector2 (xHalf - xMax, yMax);
			this.backgrounds [2].rectTransform.sizeDelta = new Vector2 (sizeX, yHalf - yMax2);
			this.backgrounds [3].rectTransform.sizeDelta = new Vector2 (sizeX, yMin + yHalf);
			this.backgrounds [0].transform.localPosition = new Vector3 ((xMin - xHalf) / 2f, 0f, this.backgrounds [0].transform.localPosition.z);
			this.backgrounds [1].transform.localPosition = new Vector3 ((xHalf + xMax) / 2f, 0f, this.backgrounds [1].transform.localPosition.z);
			this.backgrounds [2].transform.localPosition = new Vector3 (position.x, (yHalf + yMax2) / 2f, this.backgrounds [2].transform.localPosition.z);
			this.backgrounds [3].transform.localPosition = new Vector3 (position.x, (yMin - yHalf) / 2f, this.backgrounds [3].transform.localPosition.z);
			backgroundNumber = 4;
			for (int i = 0; i < backgroundNumber; i++) {
				this.backgrounds [i].gameObject.SetActive(true);
			}

			this.isBackground = true;
		}

		private void SetBackgroundPosition(Vector2 position1, Vector2 size1, Vector2 position2, Vector2 size2)
		{
			float yMax = canvasScaler.referenceResolution.y * Screen.currentResolution.width / Screen.currentResolution.height;
			float xHalf = canvasScaler.referenceResolution.x / 2f;
			float yHalf = yMax / 2f;
			float sizeY2Half = size2.y / 2f;
			// When the first hole's centre lies within the second hole's height, the holes are
			// laid out side by side: three full-height columns and strips above and below each
			// hole; otherwise they are stacked as three full-width rows with strips left and right
			// of each hole.
			if (position2.y - sizeY2Half <= position1.y && position1.y <= (position2.y + sizeY2Half)) {
				Vector2 position = position1;
				Vector2 position3 = position2;
				Vector2 size = size1;
				Vector2 size3 = size2;
				// Orders the holes so position3 is the left one and position the right one.
				if (position1.x < position2.x) {
					position = position2;
					position3 = position1;
					size = size2;
					size3 = size1;
				}
				float sizeX = size3.x - focusSizeOffset;
				float sizeY = size3.y - focusSizeOffset;
				float sizeX2 = size.x - focusSizeOffset;
				float sizeY2 = size.y - focusSizeOffset;
				float sizeXHalf = sizeX / 2f;
				float sizeYHalf = sizeY / 2f;
				float sizeX2Half = sizeX2 / 2f;
				float sizeY2Half2 = sizeY2 / 2f;
				float xMin = position3.x - sizeXHalf;
				float xMax = position3.x + sizeXHalf;
				float yMin = position3.y - sizeYHalf;
				float yMax2 = position3.y + sizeYHalf;
				float xMin2 = position.x - sizeX2Half;
				float xMax2 = position.x + sizeX2Half;
				float yMin2 = position.y - sizeY2Half2;
				float yMax3 = position.y + sizeY2Half2;
				this.backgrounds [0].rectTransform.sizeDelta = new Vector2 (xMin + xHalf, yMax);
				this.backgrounds [1].rectTransform.sizeDelta = new Vector2 (xMin2 - xMax, yMax);
				this.backgrounds [2].rectTransform.sizeDelta = new Vector2 (xHalf - xMax2, yMax);
				this.backgrounds [3].rectTransform.sizeDelta = new Vector2 (sizeX, yHalf - yMax2);
				this.backgrounds [4].rectTransform.sizeDelta = new Vector2 (sizeX2, yHalf - yMax3);
				this.backgrounds [5].rectTransform.sizeDelta = new Vector2 (sizeX, yMin + yHalf);
				this.backgrounds [6].rectTransform.sizeDelta = new Vector2 (sizeX2, yMin2 + yHalf);
				this.backgrounds [0].transform.localPosition = new Vector3 ((xMin - xHalf) / 2f, 0f, this.backgrounds [0].transform.localPosition.z);
				this.backgrounds [1].transform.localPosition = new Vector3 ((xMax + xMin2) / 2f, 0f, this.backgrounds [1].transform.localPosition.z);
				this.backgrounds [2].transform.localPosition = new Vector3 ((xMax2 + xHalf) / 2f, 0f, this.backgrounds [2].transform.localPosition.z);
				// Panels 3–6 use the swapped order: 3 and 5 cover the left hole, 4 and 6 the right one.
				this.backgrounds [3].transform.localPosition = new Vector3 (position3.x, (yHalf + yMax2) / 2f, this.backgrounds [3].transform.localPosition.z);
				this.backgrounds [4].transform.localPosition = new Vector3 (position.x, (yHalf + yMax3) / 2f, this.backgrounds [4].transform.localPosition.z);
				this.backgrounds [5].transform.localPosition = new Vector3 (position3.x, (yMin - yHalf) / 2f, this.backgrounds [5].transform.localPosition.z);
				this.backgrounds [6].transform.localPosition = new Vector3 (position.x, (yMin2 - yHalf) / 2f, this.backgrounds [6].transform.localPosition.z);

			} else {
				Vector2 position = position1;
				Vector2 position3 = position2;
				Vector2 size = size1;
				Vector2 size3 = size2;
				// Orders the holes so position is the upper one and position3 the lower one; panel
				// 1 fills the gap between them.
				if (position1.y < position2.y) {
					position = position2;
					position3 = position1;
					size = size2;
					size3 = size1;
				}
				float sizeX = size.x - focusSizeOffset;
				float sizeY = size.y - focusSizeOffset;
				float sizeX2 = size3.x - focusSizeOffset;
				float sizeY2 = size3.y - focusSizeOffset;
				float sizeXHalf = sizeX / 2f;
				float sizeYHalf = sizeY / 2f;
				float sizeX2Half = sizeX2 / 2f;
				float sizeY2Half2 = sizeY2 / 2f;
				float xMin = position.x - sizeXHalf;
				float xMax = position.x + sizeXHalf;
				float yMin = position.y - sizeYHalf;
				float yMax2 = position.y + sizeYHalf;
				float xMin2 = position3.x - sizeX2Half;
				float xMax2 = position3.x + sizeX2Half;
				float yMin2 = position3.y - sizeY2Half2;
				float yMax3 = position3.y + sizeY2Half2;
				this.backgrounds [0].rectTransform.sizeDelta = new Vector2 (canvasScaler.referenceResolution.x, yHalf - yMax2);
				this.backgrounds [1].rectTransform.sizeDelta = new Vector2 (canvasScaler.referenceResolution.x, yMin - yMax3);
				this.backgrounds [2].rectTransform.sizeDelta = new Vector2 (canvasScaler.referenceResolution.x, yMin2 + yHalf);
				this.backgrounds [3].rectTransform.sizeDelta = new Vector2 (xHalf - xMax, sizeY);
				this.backgrounds [4].rectTransform.sizeDelta = new Vector2 (xHalf - xMax2, sizeY2);
				this.backgrounds [5].rectTransform.sizeDelta = new Vector2 (xMin + xHalf, sizeY);
				this.backgrounds [6].rectTransform.sizeDelta = new Vector2 (xMin2 + xHalf, sizeY2);
				this.backgrounds [0].transform.localPosition = new Vector3 (0f, (yHalf + yMax2) / 2f, this.backgrounds [0].transform.localPosition.z);
				this.backgrounds [1].transform.localPosition = new Vector3 (0f, (yMin + yMax3) / 2f, this.backgrounds [1].transform.localPosition.z);
				this.backgrounds [2].transform.localPosition = new Vector3 (0f, (yMin2 - yHalf) / 2f, this.backgrounds [2].transform.localPosition.z);
				this.backgrounds [3].transform.localPosition = new Vector3 ((xHalf + xMax) / 2f, position.y, this.backgrounds [3].transform.localPosition.z);
				this.backgrounds [4].transform.localPosition = new Vector3 ((xHalf + xMax2) / 2f, position3.y, this.backgrounds [4].transform.localPosition.z);
				this.backgrounds [5].transform.localPosition = new Vector3 ((xMin - xHalf) / 2f, position.y, this.backgrounds [5].transform.localPosition.z);
				this.backgrounds [6].transform.localPosition = new Vector3 ((xMin2 - xHalf) / 2f, position3.y, this.backgrounds [6].transform.localPosition.z);
			}
			backgroundNumber = 7;
			for (int i = 0; i < backgroundNumber; i++) {
				this.backgrounds[i].gameObject.SetActive(true);
			}

			this.isBackground = true;
		}

		/// <summary>
		/// Touches only the panels the last layout used; isBackground is cleared separately by the
		/// callers that close a step.
		/// </summary>
		private void SetActiveBackground(bool isActive = false)
		{
			for (int i = 0; i < backgroundNumber; i++) {
				this.backgrounds[i].gameObject.SetActive(isActive);
			}
		}

		/// <summary>
		/// A skip value above 0 both shows the skip button and is what onSkip receives.
		/// </summary>
		private bool GetIsSkip()
		{
			return conversationMaster.skip > 0;
		}

		/// <summary>
		/// Uses the serialized click clip when set, otherwise the shared button sound effect.
		/// </summary>
		protected void PlayClickSound()
		{
			if (clickSound != null) {
				SoundManager.PlaySe (clickSound, false);
			} else {
				SoundPlayer.PlaySe (SoundConstants.SE_BUTTON, false);
			}
		}
	}
}
