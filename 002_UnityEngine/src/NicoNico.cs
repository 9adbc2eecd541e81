/*
 * Provides one MonoBehaviour that stays alive across scenes and wraps a platform back end for
 * authentication, gameplay recording, video upload and live publishing. Awake picks the back end.
 * It uses the Android implementation when NicoNicoImplementationAndroid.CanBeEnabled() passes, and
 * otherwise the base Implementation, whose members do nothing and report false, null or zero.
 * Public methods and properties forward to that back end. Private handler methods take string
 * payloads, parse them with NicoNicoMiniJSON and raise the matching C# event. The publishing
 * handlers also switch the audio component and an end-of-frame coroutine on and off, and Update
 * reports changes in screen size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NicoNico : MonoBehaviour
{
	/// <summary>
	/// OAuth client credentials set in the Inspector. They are read only in Awake, when the Android
	/// implementation is built, so changing them afterwards does not affect the running back end.
	/// </summary>
	[HeaderAttribute("NicoNico OAuth")]
	public string clientId;
	public string clientSecret;

	public delegate void FailedErrorDelegate(Error error);
	public event FailedErrorDelegate FailedError;

	public delegate void WillOpenViewDelegate();
	public event WillOpenViewDelegate WillOpenView;

	public delegate void OpenedViewDelegate();
	public event OpenedViewDelegate OpenedView;

	public delegate void WillCloseViewDelegate();
	public event WillCloseViewDelegate WillCloseView;

	public delegate void ClosedViewDelegate();
	public event ClosedViewDelegate ClosedView;

	public delegate void WillOpenChildViewDelegate();
	public event WillOpenChildViewDelegate WillOpenChildView;

	public delegate void OpenedChildViewDelegate();
	public event OpenedChildViewDelegate OpenedChildView;

	public delegate void WillChangeSizeChildViewDelegate(Rect toFrame);
	public event WillChangeSizeChildViewDelegate WillChangeSizeChildView;

	public delegate void ChangedSizeChildViewDelegate(Rect fromFrame);
	public event ChangedSizeChildViewDelegate ChangedSizeChildView;

	public delegate void WillCloseChildViewDelegate();
	public event WillCloseChildViewDelegate WillCloseChildView;

	public delegate void ClosedChildViewDelegate();
	public event ClosedChildViewDelegate ClosedChildView;

	public delegate void StartedRecordingDelegate();
	public event StartedRecordingDelegate StartedRecording;

	public delegate void StoppedRecordingDelegate();
	public event StoppedRecordingDelegate StoppedRecording;

	public delegate void PausedRecordingDelegate();
	public event PausedRecordingDelegate PausedRecording;

	public delegate void ResumedRecordingDelegate();
	public event ResumedRecordingDelegate ResumedRecording;

	public delegate void StartedUploadingDelegate();
	public event StartedUploadingDelegate StartedUploading;

	public delegate void FinishedUploadingDelegate(string videoId, string url);
	public event FinishedUploadingDelegate FinishedUploading;

	public delegate void ProgressUploadingDelegate(float progress);
	public event ProgressUploadingDelegate ProgressUploading;

	public delegate void ReadyForPublishingDelegate(NicoNicoPublisher publisher);
	public event ReadyForPublishingDelegate ReadyForPublishing;

	public delegate void StartedPublishingDelegate();
	public event StartedPublishingDelegate StartedPublishing;

	public delegate void StoppedPublishingDelegate();
	public event StoppedPublishingDelegate StoppedPublishing;

	public delegate void PausedPublishingDelegate();
	public event PausedPublishingDelegate PausedPublishing;

	public delegate void BeginWaitingForPublishingDelegate();
	public event BeginWaitingForPublishingDelegate BeginWaitingForPublishing;

	public delegate void UpdateProgramStatisticsDelegate(NicoNicoPublisher.Program.Statistics statistics);
	public event UpdateProgramStatisticsDelegate UpdateProgramStatistics;

	public delegate void UpdatePublishTimesDelegate(float elapsedTime, float remainingTime);
	public event UpdatePublishTimesDelegate UpdatePublishTimes;

	public delegate void ProgramEndPrenoticeDelegate();
	public event ProgramEndPrenoticeDelegate ProgramEndPrenotice;

	public delegate void ReceivedCommentInPublishingDelegate(NicoNicoPublisher.Comment comment);
	public event ReceivedCommentInPublishingDelegate ReceivedCommentInPublishing;

	public delegate void ReceivedCommentWhileDisconnectedInPublishingDelegate(NicoNicoPublisher.Comment comment);
	public event ReceivedCommentWhileDisconnectedInPublishingDelegate ReceivedCommentWhileDisconnectedInPublishing;

	public delegate void ReceivedBroadcasterCommentInPublishingDelegate(NicoNicoPublisher.BroadcasterComment comment, float duration);
	public event ReceivedBroadcasterCommentInPublishingDelegate ReceivedBroadcasterCommentInPublishing;

	public delegate void ReceivedBroadcasterCommentWhileDisconnectedInPublishingDelegate(NicoNicoPublisher.BroadcasterComment comment);
	public event ReceivedBroadcasterCommentWhileDisconnectedInPublishingDelegate ReceivedBroadcasterCommentWhileDisconnectedInPublishing;

	public delegate void ReceivedBackStagePassCommentInPublishingDelegate(NicoNicoPublisher.BackStagePassComment comment);
	public event ReceivedBackStagePassCommentInPublishingDelegate ReceivedBackStagePassCommentInPublishing;

	public delegate void ReceivedBackStagePassCommentWhileDisconnectedInPublishingDelegate(NicoNicoPublisher.BackStagePassComment comment);
	public event ReceivedBackStagePassCommentWhileDisconnectedInPublishingDelegate ReceivedBackStagePassCommentWhileDisconnectedInPublishing;

	public delegate void PostedBroadcasterCommentDelegate();
	public event PostedBroadcasterCommentDelegate PostedBroadcasterComment;
	/// <summary>
	/// Handed to the Android implementation's constructor in Awake together with the credentials;
	/// the base Implementation never sees it.
	/// </summary>
	[SpaceAttribute(10f)]
	public NicoNico.ConfigurationMode configurationMode;

	// カメラ画面表示開始通知
	public delegate void CameraStartedSessionDelegate();
	public event CameraStartedSessionDelegate CameraStartedSession;

	// カメラ画面表示停止通知
	public delegate void CameraStoppedSessionDelegate();
	public event CameraStoppedSessionDelegate CameraStoppedSession;

	// マイクの利用許可設定の変更通知
	public delegate void SpeakerSetEnabledDelegate();
	public event SpeakerSetEnabledDelegate SpeakerSetEnabled;

	// マイクの利用許可要求
	public delegate void SpeakerCheckedAvailabilityDelegate(Error error);
	public event SpeakerCheckedAvailabilityDelegate SpeakerCheckedAvailability;

	public delegate void FinishedAuthenticationDelegate(NicoNico.User user);
	public event FinishedAuthenticationDelegate FinishedAuthentication;

	public enum ConfigurationMode
	{
		Debug = 0,
		Release = 1,
	}

	/// <summary>
	/// Category passed through ShowUploadView, which defaults to Game. Every member has an explicit
	/// number, so reordering or inserting members leaves existing values unchanged; a new member
	/// appended at the end would take the next free number, 30.
	/// </summary>
	public enum VideoCategory
	{
		Music = 0,
		Entertaiment = 1,
		Anime = 2,
		Game = 3,
		Radio = 4,
		Sport = 5,
		Science = 6,
		Cooking = 7,
		Politics = 8,
		Animal = 9,
		History = 10,
		Nature = 11,
		Lecture = 12,
		Play = 13,
		Sing = 14,
		Dance = 15,
		Draw = 16,
		NicoTech = 17,
		IdolMaster = 18,
		Toho = 19,
		Vocaloid = 20,
		Are = 21,
		Diary = 22,
		Other = 23,
		NicoNicoIndies = 24,
		Travel = 25,
		Drive = 26,
		Handcraft = 27,
		Make = 28,
		R18 = 29,
	}

	/// <summary>
	/// Lock and cache behind SharedInstance. OnApplicationQuit resets the cached instance to null,
	/// so a later lookup searches the scene again.
	/// </summary>
	private static object lockObject = new object();
	private static NicoNico instance = null;

	/// <summary>
	/// Resolves the singleton lazily: the cached field first, then any NicoNico already in the
	/// scene, and last a new GameObject named "NicoNico" with the component added. The added
	/// component's Awake reads SharedInstance again on the same thread. C# lock is reentrant, so
	/// this nested call runs its own lookup instead of deadlocking, and the outer assignment then
	/// stores the component AddComponent returned.
	/// </summary>
	public static NicoNico SharedInstance
	{
		get {
			lock (lockObject) {
				if (NicoNico.instance == null) {
					NicoNico.instance = UnityEngine.Object.FindObjectOfType(typeof(NicoNico)) as NicoNico;

					if (NicoNico.instance == null) {
						bool dirty = true;
						// In the editor outside play mode nothing is created, so the getter
						// returns null there and no GameObject is added to the scene being edited.
						if (Application.isEditor && !Application.isPlaying) {
							dirty = false;
						}
						if (dirty) {
							GameObject singleton = new GameObject("NicoNico");
							NicoNico.instance = singleton.AddComponent<NicoNico>();
						}
					}
				}
				return NicoNico.instance;
			}
		}
	}

	/// <summary>
	/// Back end built once in Awake. Every forwarding member below dereferences it, so calling them
	/// on a component whose Awake has not run throws NullReferenceException.
	/// </summary>
	private Implementation implementation;
	/// <summary>
	/// Handle of the running RecordRendering coroutine, or null when none runs. ActivateVideo uses
	/// it to keep at most one such coroutine alive.
	/// </summary>
	private Coroutine renderCoroutine;
	/// <summary>
	/// Screen size seen in the previous Update. Both start at 0, so the first Update reports the
	/// real size, for example 1920x1080, as a change.
	/// </summary>
	private int previousWidth;
	private int previousHeight;

	/// <summary>
	/// These accessors return whatever the back end exposes. With the base Implementation, Camera,
	/// Speaker, Publisher and CurrentUser are null and every flag is false.
	/// </summary>
	public NicoNicoCamera Camera {
		get { return implementation.Camera; }
	}

	public NicoNicoSpeaker Speaker {
		get { return implementation.Speaker; }
	}

	public NicoNicoPublisher Publisher {
		get { return implementation.Publisher; }
	}

	public int FramesPerSecond {
		get { return implementation.FramesPerSecond; }
		set { implementation.FramesPerSecond = value; }
	}

	public string Version {
		get { return implementation.Version; }
	}

	public bool IsEnabled {
		get { return implementation.IsEnabled; }
	}

	public bool IsViewVisible {
		get { return implementation.IsViewVisible; }
	}

	public bool IsChildViewVisible {
		get { return implementation.IsChildViewVisible; }
	}

	public User CurrentUser {
		get { return implementation.CurrentUser; }
	}

	/// <summary>
	/// Starts authentication in the back end. Completion is raised as FinishedAuthentication by
	/// NicoNicoDidFinishAuthentication below, carrying a User built from the payload.
	/// </summary>
	public void Authenticate()
	{
		implementation.Authenticate();
	}

	/// <summary>
	/// Alias that reads the same back-end flag as IsEnabled.
	/// </summary>
	[Obsolete("use method IsEnabled instead", false)]
	public bool IsSupported {
		get { return implementation.IsEnabled; }
	}

	public void DestroySession()
	{
		implementation.DestroySession();
	}

	/// <summary>
	/// The recording controls forward without any state checks here. Their outcomes come back as
	/// StartedRecording, StoppedRecording, PausedRecording and ResumedRecording through the
	/// handlers below.
	/// </summary>
	public void StartRecording()
	{
		implementation.StartRecording();
	}

	public void StopRecording()
	{
		implementation.StopRecording();
	}

	public void PauseRecording()
	{
		implementation.PauseRecording();
	}

	public void ResumeRecording()
	{
		implementation.ResumeRecording();
	}
	public bool IsRecording {
		get { return implementation.IsRecording(); }
	}

	public bool HasRecordedMovie {
		get { return implementation.HasRecordedMovie(); }
	}

	public bool IsUploading {
		get { return implementation.IsUploading(); }
	}

	/// <summary>
	/// Returns the back end's answer; the base Implementation returns false. Null tag lists are
	/// passed through as null rather than being replaced with empty lists.
	/// </summary>
	public bool ShowUploadView(VideoCategory category = VideoCategory.Game, string title = "", string description = "", List<string> editableTags = null, List<string> uneditableTags = null)
	{
		return implementation.ShowUploadView(category, title, description, editableTags, uneditableTags);
	}

	public bool ShowPublishView(string title = "", string description = "", List<string> uneditableTags = null)
	{
		return implementation.ShowPublishView(title, description, uneditableTags);
	}

	public bool ShowPublishMenu()
	{
		return implementation.ShowPublishMenu();
	}

	public bool ShowPortalView(List<string> pickupContents = null, string title = "", string description = "", List<string> uneditableTags = null)
	{
		return implementation.ShowPortalView(pickupContents, title, description, uneditableTags);
	}

	/// <summary>
	/// Each obsolete Camera* wrapper forwards to implementation.Camera. They need a back end whose
	/// Camera is non-null, because the base Implementation returns null there and dereferencing it
	/// throws.
	/// </summary>
	[Obsolete("use method Camera.StartSession instead", false)]
	public void CameraStartSession()
	{
		implementation.Camera.StartSession();
	}

	[Obsolete("use method Camera.StopSession instead", false)]
	public void CameraStopSession()
	{
		implementation.Camera.StopSession();
	}

	[Obsolete("use method Camera.IsRunning instead", false)]
	public bool CameraIsRunning()
	{
		return implementation.Camera.IsRunning;
	}

	[Obsolete("use method Camera.IsRecording instead", false)]
	public bool CameraIsRecording()
	{
		return implementation.Camera.IsRecording;
	}

	[Obsolete("use method Camera.IsAudioOnly instead", false)]
	public bool CameraIsAudioOnly()
	{
		return implementation.Camera.IsAudioOnly;
	}

	[Obsolete("use method Camera.IsAudioOnly instead", false)]
	public void CameraSetAudioOnly(bool audioOnly)
	{
		implementation.Camera.IsAudioOnly = audioOnly;
	}

	[Obsolete("use method Camera.IsPreviewVisible instead", false)]
	public bool CameraIsPreviewVisible()
	{
		return implementation.Camera.IsPreviewVisible;
	}

	[Obsolete("use method Camera.IsPreviewVisible instead", false)]
	public void CameraSetPreviewVisible(bool visible)
	{
		implementation.Camera.IsPreviewVisible = visible;
	}

	[Obsolete("use method Camera.PreviewGravity instead", false)]
	public NicoNicoCamera.PreviewGravity CameraGetPreviewGravity()
	{
		return implementation.Camera.CameraPreviewGravity;
	}

	[Obsolete("use method Camera.PreviewGravity instead", false)]
	public void CameraSetPreviewGravity(NicoNicoCamera.PreviewGravity gravity)
	{
		implementation.Camera.CameraPreviewGravity = gravity;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public float CameraGetPreviewPositionX()
	{
		return implementation.Camera.PreviewPositionX;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public void CameraSetPreviewPositionX(float x)
	{
		implementation.Camera.PreviewPositionX = x;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public float CameraGetPreviewPositionY()
	{
		return implementation.Camera.PreviewPositionY;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public void CameraSetPreviewPositionY(float y)
	{
		implementation.Camera.PreviewPositionY = y;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public float CameraGetPreviewWidth()
	{
		return implementation.Camera.PreviewWidth;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public void CameraSetPreviewWidth(float width)
	{
		implementation.Camera.PreviewWidth = width;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public float CameraGetPreviewHeight()
	{
		return implementation.Camera.PreviewHeight;
	}

	[Obsolete("use method Camera.PreviewRect instead", false)]
	public void CameraSetPreviewHeight(float height)
	{
		implementation.Camera.PreviewHeight = height;
	}

	[Obsolete("use method Camera.PreviewBorderWidth instead", false)]
	public float CameraGetPreviewBorderWidth()
	{
		return implementation.Camera.PreviewBorderWidth;
	}

	[Obsolete("use method Camera.PreviewBorderWidth instead", false)]
	public void CameraSetPreviewBorderWidth(float width)
	{
		implementation.Camera.PreviewBorderWidth = width;
	}

	/// <summary>
	/// The components go straight into UnityEngine.Color, so they use Unity's 0-to-1 scale; for
	/// example, (1, 0, 0, 1) gives opaque red.
	/// </summary>
	[Obsolete("use method Camera.PreviewBorderColor instead", false)]
	public void CameraSetPreviewBorderColor(float red, float green, float blue, float alpha)
	{
		implementation.Camera.PreviewBorderColor = new Color(red, green, blue, alpha);
	}

	[Obsolete("use method Camera.PreviewMargin instead", false)]
	public float CameraGetPreviewMargin()
	{
		return implementation.Camera.PreviewMargin;
	}

	[Obsolete("use method Camera.PreviewMargin instead", false)]
	public void CameraSetPreviewMargin(float margin)
	{
		implementation.Camera.PreviewMargin = margin;
	}

	[Obsolete("use method Camera.IsVideoRecordingSupported instead", false)]
	public bool CameraIsVideoRecordingSupported()
	{
		return implementation.Camera.IsVideoRecordingSupported;
	}

	[Obsolete("use method Camera.IsAudioRecordingSupported instead", false)]
	public bool CameraIsAudioRecordingSupported()
	{
		return implementation.Camera.IsAudioRecordingSupported;
	}

	[Obsolete("use method Camera.CheckCameraRecordingPermission instead", false)]
	public bool CameraIsAudioCheckRecordingPermission()
	{
		return implementation.Camera.CheckCameraRecordingPermission();
	}
	[Obsolete("use method Camera.MicrophoneGain instead", false)]
	public float CameraGetMicrophoneGain()
	{
		return implementation.Camera.MicrophoneGain;
	}
	[Obsolete("use method Camera.MicrophoneGain instead", false)]
	public void CameraSetMicrophoneGain(float gain)
	{
		implementation.Camera.MicrophoneGain = gain;
	}

	/// <summary>
	/// Wraps an error payload in an Error and raises FailedError. A null or empty string, or JSON
	/// that does not parse to an object, is dropped without raising anything.
	/// NicoNicoPublisherDidPostBroadcasterComment also routes through here.
	/// </summary>
	private void NicoNicoDidFailWithError(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				if (FailedError != null) FailedError(new Error(dictionary));
			}
		}
	}

	/// <summary>
	/// The view and child-view handlers carry no payload. Each raises its event only when it has a
	/// subscriber; with none, the call does nothing.
	/// </summary>
	private void NicoNicoWillShowView()
	{
		if (WillOpenView != null) WillOpenView();
	}

	private void NicoNicoDidShowView()
	{
		if (OpenedView != null) OpenedView();
	}

	private void NicoNicoWillHideView()
	{
		if (WillCloseView != null) WillCloseView();
	}

	private void NicoNicoDidHideView()
	{
		if (ClosedView != null) ClosedView();
	}

	private void NicoNicoWillShowChildView()
	{
		if (WillOpenChildView != null) WillOpenChildView();
	}

	private void NicoNicoDidShowChildView()
	{
		if (OpenedChildView != null) OpenedChildView();
	}

	/// <summary>
	/// Builds a Rect from the numeric keys x, y, width and height, then raises
	/// WillChangeSizeChildView. Each key is read through the indexer, so a payload missing one of
	/// them throws KeyNotFoundException before the event is raised, while a non-numeric value
	/// becomes 0.
	/// </summary>
	private void NicoNicoWillChangeChildView(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				var rect = new Rect();
				// DoubleOrLongAsDouble accepts either boxed form. A parsed integer 0 gives 0f, and
				// a parsed 12.5 gives 12.5f.
				rect.x = (float)DoubleOrLongAsDouble(dictionary["x"]);
				rect.y = (float)DoubleOrLongAsDouble(dictionary["y"]);
				rect.width = (float)DoubleOrLongAsDouble(dictionary["width"]);
				rect.height = (float)DoubleOrLongAsDouble(dictionary["height"]);
				if (WillChangeSizeChildView != null) WillChangeSizeChildView(rect);
			}
		}
	}

	/// <summary>
	/// Parses the same way as NicoNicoWillChangeChildView but raises ChangedSizeChildView. The
	/// delegate calls its parameter fromFrame, yet the value passed is the frame read from this
	/// payload.
	/// </summary>
	private void NicoNicoDidChangeChildView(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				var rect = new Rect();
				rect.x = (float)DoubleOrLongAsDouble(dictionary["x"]);
				rect.y = (float)DoubleOrLongAsDouble(dictionary["y"]);
				rect.width = (float)DoubleOrLongAsDouble(dictionary["width"]);
				rect.height = (float)DoubleOrLongAsDouble(dictionary["height"]);
				if (ChangedSizeChildView != null) ChangedSizeChildView(rect);
			}
		}
	}

	private void NicoNicoWillHideChildView()
	{
		if (WillCloseChildView != null) WillCloseChildView();
	}

	private void NicoNicoDidHideChildView()
	{
		if (ClosedChildView != null) ClosedChildView();
	}

	private void NicoNicoDidStartRecording()
	{
		if (StartedRecording != null) StartedRecording();
	}

	private void NicoNicoDidFinishRecording()
	{
		if (StoppedRecording != null) StoppedRecording();
	}

	private void NicoNicoDidPauseRecording()
	{
		if (PausedRecording != null) PausedRecording();
	}

	private void NicoNicoDidResumeRecording()
	{
		if (ResumedRecording != null) ResumedRecording();
	}

	private void NicoNicoDidStartUploading()
	{
		if (StartedUploading != null) StartedUploading();
	}

	/// <summary>
	/// Reads "videoId" and "url" with hard string casts and raises FinishedUploading. A missing key
	/// throws before the event is raised.
	/// </summary>
	private void NicoNicoDidFinishUploading(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				var videoId = (string)dictionary["videoId"];
				var url = (string)dictionary["url"];
				if (FinishedUploading != null) FinishedUploading(videoId, url);
			}
		}
	}

	private void NicoNicoDidProgressUploading(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				// Unlike the frame and time handlers, this checks for the key first, so a payload
				// without "progress" is ignored instead of throwing. The value is forwarded
				// unscaled, in whatever range the back end sends.
				if (dictionary.ContainsKey("progress")) {
					var progress = (float)DoubleOrLongAsDouble(dictionary["progress"]);
					if (ProgressUploading != null) ProgressUploading(progress);
				}
			}
		}
	}

	// カメラ画面表示開始通知
	private void NicoNicoCameraDidStartSession()
	{
		if (CameraStartedSession != null) CameraStartedSession();
	}

	// カメラ画面表示停止通知
	private void NicoNicoCameraDidStopSession()
	{
		if (CameraStoppedSession != null) CameraStoppedSession();
	}

	/// <summary>
	/// Builds a Program from the raw JSON and hands it to the back end before raising
	/// ReadyForPublishing. Subscribers therefore run after the implementation's ReadyForPublishing
	/// has returned, and they receive the Publisher object rather than the Program.
	/// </summary>
	private void NicoNicoReadyForPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var program = new NicoNicoPublisher.Program(json);
			implementation.ReadyForPublishing(program);
			if (ReadyForPublishing != null) ReadyForPublishing(implementation.Publisher);
		}
	}

	/// <summary>
	/// Subscribers run first; then the audio component is activated and the end-of-frame coroutine
	/// is started. ActivateVideo ignores repeated starts, so a second start notice does not add a
	/// second coroutine.
	/// </summary>
	private void NicoNicoDidStartPublishing()
	{
		if (StartedPublishing != null) StartedPublishing();
		ActivateAudio(true);
		ActivateVideo(true);
	}

	/// <summary>
	/// Runs in this order: the back end is told first, then subscribers run, then audio and the
	/// frame coroutine are switched off.
	/// </summary>
	private void NicoNicoDidFinishPublishing()
	{
		implementation.FinishPublishing();
		if (StoppedPublishing != null) StoppedPublishing();
		ActivateAudio(false);
		ActivateVideo(false);
	}

	/// <summary>
	/// Pausing only deactivates audio. The frame coroutine keeps calling OnEndDraw until a finish
	/// notice stops it, and a later start notice turns audio back on.
	/// </summary>
	private void NicoNicoDidPausePublishing()
	{
		if (PausedPublishing != null) PausedPublishing();
		ActivateAudio(false);
	}

	private void NicoNicoDidBeginWaitingForPublishing()
	{
		if (BeginWaitingForPublishing != null) BeginWaitingForPublishing();
	}

	/// <summary>
	/// Same ordering as NicoNicoReadyForPublishing. The back end receives the Statistics object
	/// before subscribers get that same instance.
	/// </summary>
	private void NicoNicoDidUpdateProgramStatistics(string json)
	{
		if (json != null && json.Length > 0) {
			var statistics = new NicoNicoPublisher.Program.Statistics(json);
			implementation.UpdateProgramStatistics(statistics);
			if (UpdateProgramStatistics != null) UpdateProgramStatistics(statistics);
		}
	}

	/// <summary>
	/// Both elapsed_time and remaining_time are required, since the indexer throws on a missing
	/// key. Integer and fractional JSON numbers alike are narrowed to float.
	/// </summary>
	private void NicoNicoDidUpdatePublishTimes(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				var elapsedTime = (float)DoubleOrLongAsDouble(dictionary["elapsed_time"]);
				var remainingTime = (float)DoubleOrLongAsDouble(dictionary["remaining_time"]);
				if (UpdatePublishTimes != null) UpdatePublishTimes(elapsedTime, remainingTime);
			}
		}
	}

	private void NicoNicoProgramEndPrenotice()
	{
		if (ProgramEndPrenotice != null) ProgramEndPrenotice();
	}

	/// <summary>
	/// The plain and back-stage comment handlers pass the raw JSON to the comment type's
	/// constructor and raise the event, dropping null or empty payloads. Each WhileDisconnected
	/// variant raises its own separate event.
	/// </summary>
	private void NicoNicoDidReceiveCommentInPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var comment = new NicoNicoPublisher.Comment(json);
			if (ReceivedCommentInPublishing != null) ReceivedCommentInPublishing(comment);
		}
	}

	private void NicoNicoDidReceiveCommentWhileDisconnectedInPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var comment = new NicoNicoPublisher.Comment(json);
			if (ReceivedCommentWhileDisconnectedInPublishing != null) ReceivedCommentWhileDisconnectedInPublishing(comment);
		}
	}

	/// <summary>
	/// The payload is parsed here only to read the required "duration" key. The BroadcasterComment
	/// is then built from the same raw string, so the text is parsed twice. A payload that is not a
	/// JSON object raises nothing.
	/// </summary>
	private void NicoNicoDidReceiveBroadcasterCommentInPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				var duration = (float)DoubleOrLongAsDouble(dictionary["duration"]);
				var comment = new NicoNicoPublisher.BroadcasterComment(json);
				if (ReceivedBroadcasterCommentInPublishing != null) ReceivedBroadcasterCommentInPublishing(comment, duration);
			}
		}
	}

	private void NicoNicoDidReceiveBroadcasterCommentWhileDisconnectedInPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var comment = new NicoNicoPublisher.BroadcasterComment(json);
			if (ReceivedBroadcasterCommentWhileDisconnectedInPublishing != null) ReceivedBroadcasterCommentWhileDisconnectedInPublishing(comment);
		}
	}

	private void NicoNicoDidReceiveBackStagePassCommentInPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var comment = new NicoNicoPublisher.BackStagePassComment(json);
			if (ReceivedBackStagePassCommentInPublishing != null) ReceivedBackStagePassCommentInPublishing(comment);
		}
	}

	private void NicoNicoDidReceiveBackStagePassCommentWhileDisconnectedInPublishing(string json)
	{
		if (json != null && json.Length > 0) {
			var comment = new NicoNicoPublisher.BackStagePassComment(json);
			if (ReceivedBackStagePassCommentWhileDisconnectedInPublishing != null) ReceivedBackStagePassCommentWhileDisconnectedInPublishing(comment);
		}
	}

	private void NicoNicoPublisherDidPostBroadcasterComment(string json)
	{
		// The payload's meaning is inverted here. A non-empty payload is treated as an error and
		// sent through NicoNicoDidFailWithError, and PostedBroadcasterComment is raised only when
		// the payload is null or empty.
		if (json != null && json.Length > 0) {
			NicoNicoDidFailWithError(json);
			return;
		}
		if (PostedBroadcasterComment != null) PostedBroadcasterComment();
	}

	// マイクの利用許可設定の変更通知
	private void NicoNicoSpeakerDidSetEnabled()
	{
		if (SpeakerSetEnabled != null) SpeakerSetEnabled();
	}

	// マイクの利用許可要求
	private void NicoNicoSpeakerDidCheckAvailability(string json)
	{
		// A null, empty or non-object payload gives subscribers a null error, while a JSON object
		// is wrapped in an Error. Unlike the other payload handlers, this event is raised in every
		// case.
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			Error error = null;
			if (dictionary != null) error = new Error(dictionary);
			if (SpeakerCheckedAvailability != null) SpeakerCheckedAvailability(error);
		} else {
			if (SpeakerCheckedAvailability != null) SpeakerCheckedAvailability(null);
		}
	}

	private void NicoNicoDidFinishAuthentication(string json)
	{
		if (json != null && json.Length > 0) {
			var dictionary = NicoNicoMiniJSON.Json.Deserialize(json) as Dictionary<string,object>;
			if (dictionary != null) {
				// User's constructor reads five keys with the indexer and hard casts, so a payload
				// missing any of them throws before FinishedAuthentication is raised.
				var user = new User(dictionary);
				if (FinishedAuthentication != null) FinishedAuthentication(user);
			}
		}
	}
	
	/// <summary>
	/// Detaches every subscriber from every event this class declares; any new event needs a
	/// matching line here. GetInvocationList returns an array copy, so removing handlers while
	/// looping over it is allowed.
	/// </summary>
	private void RemoveAllEvents()
	{
		if (FailedError != null) foreach (var element in FailedError.GetInvocationList()) FailedError -= (FailedErrorDelegate)element;
		if (WillOpenView != null) foreach (var element in WillOpenView.GetInvocationList()) WillOpenView -= (WillOpenViewDelegate)element;
		if (OpenedView != null) foreach (var element in OpenedView.GetInvocationList()) OpenedView -= (OpenedViewDelegate)element;
		if (WillCloseView != null) foreach (var element in WillCloseView.GetInvocationList()) WillCloseView -= (WillCloseViewDelegate)element;
		if (ClosedView != null) foreach (var element in ClosedView.GetInvocationList()) ClosedView -= (ClosedViewDelegate)element;
		if (WillOpenChildView != null) foreach (var element in WillOpenChildView.GetInvocationList()) WillOpenChildView -= (WillOpenChildViewDelegate)element;
		if (OpenedChildView != null) foreach (var element in OpenedChildView.GetInvocationList()) OpenedChildView -= (OpenedChildViewDelegate)element;
		if (WillChangeSizeChildView != null) foreach (var element in WillChangeSizeChildView.GetInvocationList()) WillChangeSizeChildView -= (WillChangeSizeChildViewDelegate)element;
		if (ChangedSizeChildView != null) foreach (var element in ChangedSizeChildView.GetInvocationList()) ChangedSizeChildView -= (ChangedSizeChildViewDelegate)element;
		if (WillCloseChildView != null) foreach (var element in WillCloseChildView.GetInvocationList()) WillCloseChildView -= (WillCloseChildViewDelegate)element;
		if (ClosedChildView != null) foreach (var element in ClosedChildView.GetInvocationList()) ClosedChildView -= (ClosedChildViewDelegate)element;
		if (StartedRecording != null) foreach (var element in StartedRecording.GetInvocationList()) StartedRecording -= (StartedRecordingDelegate)element;
		if (StoppedRecording != null) foreach (var element in StoppedRecording.GetInvocationList()) StoppedRecording -= (StoppedRecordingDelegate)element;
		if (PausedRecording != null) foreach (var element in PausedRecording.GetInvocationList()) PausedRecording -= (PausedRecordingDelegate)element;
		if (ResumedRecording != null) foreach (var element in ResumedRecording.GetInvocationList()) ResumedRecording -= (ResumedRecordingDelegate)element;
		if (StartedUploading != null) foreach (var element in StartedUploading.GetInvocationList()) StartedUploading -= (StartedUploadingDelegate)element;
		if (FinishedUploading != null) foreach (var element in FinishedUploading.GetInvocationList()) FinishedUploading -= (FinishedUploadingDelegate)element;
		if (ProgressUploading != null) foreach (var element in ProgressUploading.GetInvocationList()) ProgressUploading -= (ProgressUploadingDelegate)element;
		// カメラ画面表示開始通知
		if (CameraStartedSession != null) foreach (var element in CameraStartedSession.GetInvocationList()) CameraStartedSession -= (CameraStartedSessionDelegate)element;

		// カメラ画面表示停止通知
		if (CameraStoppedSession != null) foreach (var element in CameraStoppedSession.GetInvocationList()) CameraStoppedSession -= (CameraStoppedSessionDelegate)element;

		// マイクの利用許可設定の変更通知
		if (SpeakerSetEnabled != null) foreach (var element in SpeakerSetEnabled.GetInvocationList()) SpeakerSetEnabled -= (SpeakerSetEnabledDelegate)element;

		// マイクの利用許可要求
		if (SpeakerCheckedAvailability != null) foreach (var element in SpeakerCheckedAvailability.GetInvocationList()) SpeakerCheckedAvailability -= (SpeakerCheckedAvailabilityDelegate)element;
		if (ReadyForPublishing != null) foreach (var element in ReadyForPublishing.GetInvocationList()) ReadyForPublishing -= (ReadyForPublishingDelegate)element;
		if (StartedPublishing != null) foreach (var element in StartedPublishing.GetInvocationList()) StartedPublishing -= (StartedPublishingDelegate)element;
		if (StoppedPublishing != null) foreach (var element in StoppedPublishing.GetInvocationList()) StoppedPublishing -= (StoppedPublishingDelegate)element;
		if (PausedPublishing != null) foreach (var element in PausedPublishing.GetInvocationList()) PausedPublishing -= (PausedPublishingDelegate)element;
		if (BeginWaitingForPublishing != null) foreach (var element in BeginWaitingForPublishing.GetInvocationList()) BeginWaitingForPublishing -= (BeginWaitingForPublishingDelegate)element;
		if (UpdateProgramStatistics != null) foreach (var element in UpdateProgramStatistics.GetInvocationList()) UpdateProgramStatistics -= (UpdateProgramStatisticsDelegate)element;
		if (UpdatePublishTimes != null) foreach (var element in UpdatePublishTimes.GetInvocationList()) UpdatePublishTimes -= (UpdatePublishTimesDelegate)element;
		if (ProgramEndPrenotice != null) foreach (var element in ProgramEndPrenotice.GetInvocationList()) ProgramEndPrenotice -= (ProgramEndPrenoticeDelegate)element;
		if (ReceivedCommentInPublishing != null) foreach (var element in ReceivedCommentInPublishing.GetInvocationList()) ReceivedCommentInPublishing -= (ReceivedCommentInPublishingDelegate)element;
		if (ReceivedCommentWhileDisconnectedInPublishing != null) foreach (var element in ReceivedCommentWhileDisconnectedInPublishing.GetInvocationList()) ReceivedCommentWhileDisconnectedInPublishing -= (ReceivedCommentWhileDisconnectedInPublishingDelegate)element;
		if (ReceivedBroadcasterCommentInPublishing != null) foreach (var element in ReceivedBroadcasterCommentInPublishing.GetInvocationList()) ReceivedBroadcasterCommentInPublishing -= (ReceivedBroadcasterCommentInPublishingDelegate)element;
		if (ReceivedBroadcasterCommentWhileDisconnectedInPublishing != null) foreach (var element in ReceivedBroadcasterCommentWhileDisconnectedInPublishing.GetInvocationList()) ReceivedBroadcasterCommentWhileDisconnectedInPublishing -= (ReceivedBroadcasterCommentWhileDisconnectedInPublishingDelegate)element;
		if (ReceivedBackStagePassCommentInPublishing != null) foreach (var element in ReceivedBackStagePassCommentInPublishing.GetInvocationList()) ReceivedBackStagePassCommentInPublishing -= (ReceivedBackStagePassCommentInPublishingDelegate)element;
		if (ReceivedBackStagePassCommentWhileDisconnectedInPublishing != null) foreach (var element in ReceivedBackStagePassCommentWhileDisconnectedInPublishing.GetInvocationList()) ReceivedBackStagePassCommentWhileDisconnectedInPublishing -= (ReceivedBackStagePassCommentWhileDisconnectedInPublishingDelegate)element;
		if (PostedBroadcasterComment != null) foreach (var element in PostedBroadcasterComment.GetInvocationList()) PostedBroadcasterComment -= (PostedBroadcasterCommentDelegate)element;
		if (FinishedAuthentication != null) foreach (var element in FinishedAuthentication.GetInvocationList()) FinishedAuthentication -= (FinishedAuthenticationDelegate)element;
	}

	private void Awake()
	{
		// SetupAudio runs even on a duplicate component before it destroys itself. This is
		// harmless because SetupAudio adds nothing once a NicoNicoAudioAndroid exists.
		SetupAudio();

		// A second NicoNico placed in a scene finds the first instance already cached here. It
		// then destroys its own GameObject, along with every other component on that object.
		if (this != SharedInstance) {
			Destroy(gameObject);
			return;
		}

		// Only the surviving singleton outlives scene loads and builds a back end.
		DontDestroyOnLoad(gameObject);

		if (implementation == null) {
			// The back end is built once: the Android implementation when its CanBeEnabled check
			// passes, otherwise the no-op base class.
			if (NicoNicoImplementationAndroid.CanBeEnabled()) {
				implementation = new NicoNicoImplementationAndroid(clientId, clientSecret, this.configurationMode);
			} else {
				implementation = new Implementation();
			}
		}

		// Only logs. The component stays, and calls still forward to whichever back end was built.
		if (!IsEnabled) {
			Debug.Log("NicoNico is not enabled.");
		}
	}

	/// <summary>
	/// Clears subscribers and the cached singleton, so a later SharedInstance lookup starts from
	/// the scene again instead of returning this component.
	/// </summary>
	void OnApplicationQuit()
	{
		RemoveAllEvents();
		NicoNico.instance = null;
	}

	/// <summary>
	/// Going to the background tells the back end and deactivates the audio component. Coming back
	/// only calls OnResume, so audio stays off until the next publishing start notice turns it on.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
			implementation.OnPause();
			ActivateAudio(false);
		} else {
			implementation.OnResume();
		}
	}

	/// <summary>
	/// Repeats SetupAudio after every Awake in the scene has run. An AudioListener created in
	/// another object's Awake can therefore still receive the audio component.
	/// </summary>
	private void Start()
	{
		SetupAudio();
	}

	/// <summary>
	/// Each pass waits until rendering of the current frame has finished, then calls OnEndDraw. The
	/// loop has no exit of its own and ends only when ActivateVideo stops it.
	/// </summary>
	private IEnumerator RecordRendering()
	{
		while (true) {
			yield return new WaitForEndOfFrame();
			OnEndDraw();
		}
	}

	private void OnEndDraw()
	{
		implementation.OnEndDraw();
	}

	void Update()
	{
		// Compares against the previous frame's size. After a rotation from 1920x1080 to
		// 1080x1920, exactly one Update reports 1080x1920, and the next sees no difference.
		if (Screen.width != previousWidth || Screen.height != previousHeight) {
			implementation.OnScreenSizeChange(Screen.width, Screen.height);
		}
		previousWidth = Screen.width;
		previousHeight = Screen.height;
	}

	/// <summary>
	/// Adds NicoNicoAudioAndroid to the GameObject of whichever AudioListener FindObjectOfType
	/// returns, unless a NicoNicoAudioAndroid already exists anywhere. With no AudioListener in the
	/// scene nothing is added, and ActivateAudio then does nothing.
	/// </summary>
	private void SetupAudio()
	{
		NicoNicoAudioAndroid audio = (NicoNicoAudioAndroid)UnityEngine.Object.FindObjectOfType(typeof(NicoNicoAudioAndroid));
		if (audio == null) {
			AudioListener audioListener = (AudioListener)UnityEngine.Object.FindObjectOfType(typeof(AudioListener));
			if (audioListener != null) {
				GameObject go = audioListener.gameObject;
				go.AddComponent<NicoNicoAudioAndroid>();
			}
		}
	}

	/// <summary>
	/// Sets the active field on the NicoNicoAudioAndroid that FindObjectOfType returns, if there is
	/// one.
	/// </summary>
	private void ActivateAudio(bool active)
	{
		NicoNicoAudioAndroid audio = (NicoNicoAudioAndroid)UnityEngine.Object.FindObjectOfType(typeof(NicoNicoAudioAndroid));
		if (audio != null) {
			audio.active = active;
		}
	}

	/// <summary>
	/// The null checks make both directions idempotent. A second activation keeps the existing
	/// coroutine, and a second deactivation does nothing.
	/// </summary>
	private void ActivateVideo(bool active)
	{
		if (active) {
			if (renderCoroutine == null) {
				renderCoroutine = StartCoroutine(this.RecordRendering());
			}
		} else {
			if (renderCoroutine != null) {
				StopCoroutine(renderCoroutine);
				renderCoroutine = null;
			}
		}
	}

	/// <summary>
	/// JSON numbers may arrive boxed as double or long, and unboxing needs the exact type, so this
	/// tries both. A boxed long 3 gives 3.0, a boxed double 0.25 gives 0.25, and anything else,
	/// including null or a string, gives 0.0.
	/// </summary>
	private double DoubleOrLongAsDouble(object value)
	{
		if (value is double) {
			return (double)value;
		} else if (value is long) {
			return (long)value;
		}
		return 0.0;
	}

	/// <summary>
	/// User built from the authentication payload. Each field maps to one snake_case key, and
	/// "premium" must be a JSON boolean or the cast throws.
	/// </summary>
	public class User
	{
		public string UserId;
		public string NickName;
		public string ThumbnailURL;
		public string ThumbnailSmallURL;
		public bool IsPremium;

		public User(Dictionary<string,object> dictionary)
		{
			this.UserId = (string)dictionary["user_id"];
			this.NickName = (string)dictionary["nickname"];
			this.ThumbnailURL = (string)dictionary["thumbnail_url"];
			this.ThumbnailSmallURL = (string)dictionary["thumbnail_small_url"];
			this.IsPremium = (bool)dictionary["premium"];
		}
	}

	public class Error
	{
		/// <summary>
		/// Fields start at 0 and empty strings, so keys missing from the payload leave these
		/// defaults.
		/// </summary>
		int code = 0;
		string domain = string.Empty;
		string reason = string.Empty;
		string description = string.Empty;

		public Error(Dictionary<string,object> dictionary)
		{
			if (dictionary.ContainsKey("domain")) {
				this.domain = (string)dictionary["domain"];
			}
			if (dictionary.ContainsKey("code")) {
				// A string code sets Code to that string's GetHashCode value and keeps the text as
				// Reason. A numeric code must be a boxed long: for example, 404 unboxes to long
				// 404 and narrows to int 404, while a fractional code fails the cast.
				if (dictionary["code"] is string) {
					this.code = dictionary["code"].GetHashCode();
					this.reason = (string)dictionary["code"];
				} else {
					this.code = (int)(long)dictionary["code"];
				}
			}
			if (dictionary.ContainsKey("description")) {
				this.description = (string)dictionary["description"];
			}
			// Checked after the code, so a non-empty "reason" replaces text taken from a string
			// code, and an empty one leaves that text in place.
			if (dictionary.ContainsKey("reason") && (string)dictionary["reason"] != string.Empty) {
				this.reason = (string)dictionary["reason"];
			}
		}

		public string Domain {
			get {
				return domain;
			}
		}
		public int Code {
			get {
				return code;
			}
		}
		public string Description {
			get {
				return description;
			}
		}
		public string Reason {
			get {
				return reason;
			}
		}
	}

	//------ Implementation
	public class Implementation
	{
		/// <summary>
		/// Base back end used when the Android one cannot be enabled. Every member does nothing,
		/// returning false, null, 0 or "0.00", and a subclass overrides members to supply real
		/// behaviour.
		/// </summary>
		public Implementation()
		{
		}

		public virtual NicoNicoCamera Camera {
			get { return null; }
		}

		public virtual NicoNicoPublisher Publisher {
			get { return null; }
		}

		public virtual NicoNicoSpeaker Speaker {
			get { return null; }
		}

		public virtual bool ShowUploadView(VideoCategory category, string title, string description, List<string> editableTags, List<string> uneditableTags)
		{
			return false;
		}
		public virtual bool ShowPublishView(string title = "", string description = "", List<string> uneditableTags = null)
		{
			return false;
		}
		public virtual bool ShowPublishMenu()
		{
			return false;
		}
		public virtual bool ShowPortalView(List<string> pickupContents = null, string title = "", string description = "", List<string> uneditableTags = null)
		{
			return false;
		}
		public virtual void StartRecording()
		{
		}

		public virtual void StopRecording()
		{
		}

		public virtual void PauseRecording()
		{
		}
		public virtual void ResumeRecording()
		{
		}

		/// <summary>
		/// The setter discards the value, so FramesPerSecond reads 0 here whatever was assigned.
		/// </summary>
		public virtual int FramesPerSecond {
			get { return 0; }
			set {}
		}
		public virtual string Version {
			get { return "0.00"; }
		}

		public virtual bool IsRecording()
		{
			return false;
		}

		public virtual bool IsUploading()
		{
			return false;
		}

		public virtual bool HasRecordedMovie()
		{
			return false;
		}

		public virtual bool IsEnabled {
			get { return false; }
		}

		public virtual void ReadyForPublishing(NicoNicoPublisher.Program program)
		{
		}

		public virtual void UpdateProgramStatistics(NicoNicoPublisher.Program.Statistics statistics)
		{
		}

		public virtual void FinishPublishing()
		{
		}

		public virtual void Authenticate()
		{
		}

		public virtual void DestroySession()
		{
		}

		public virtual User CurrentUser {
			get { return null; }
		}

		public virtual bool IsViewVisible {
			get { return false; }
		}

		public virtual bool IsChildViewVisible {
			get { return false; }
		}

		/// <summary>
		/// Hooks called by NicoNico: OnEndDraw from the end-of-frame coroutine, OnPause and
		/// OnResume from OnApplicationPause, and OnScreenSizeChange from Update whenever the size
		/// differs from the previous frame.
		/// </summary>
		public virtual void OnEndDraw()
		{
		}
		public virtual void OnPause()
		{
		}
		public virtual void OnResume()
		{
		}
		public virtual void OnScreenSizeChange(int width, int height)
		{
		}

	}

}
