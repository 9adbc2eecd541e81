using UnityEngine;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NicoNicoMiniJSON;

/// <summary>
/// The Android implementation of NicoNico.
/// This class delegates to the niconicosdk API library.
/// </summary>
public class NicoNicoImplementationAndroid : NicoNico.Implementation
{
	const int UNITY_RENDER_EVENT_ON_END_DRAW = 0x25250010;
	const int UNITY_RENDER_EVENT_ON_PAUSE    = 0x25250020;
	const int UNITY_RENDER_EVENT_ON_RESUME   = 0x25250030;
	const int UNITY_RENDER_EVENT_ON_SCREEN_SIZE_CHANGE   = 0x25250040;

	private NicoNicoCameraAndroid camera;
	private NicoNicoPublisherAndroid publisher;
	private NicoNicoSpeakerAndroidImpl speaker;
	private AutoResetEvent waitForInitializeComplete;
	
	[DllImport("niconico")]
	private static extern IntPtr GetUnityNativePluginRenderEventHandler();
	
	/// <summary>
	/// Blocks the calling thread until the SDK init on the Android UI thread finishes; calling this
	/// from the UI thread itself would deadlock.
	/// </summary>
	public NicoNicoImplementationAndroid (string clientId, string clientSecret, NicoNico.ConfigurationMode configurationMode)
	{
		// Features are optional; without the asset a null JSON string goes to the SDK.
		var features = (NicoNicoFeatures) Resources.Load("NicoNicoFeatures");
		string featuresJSON = null;
		if (features) {
			featuresJSON = features.ToJSON();
		}
		
		int sampleRate = AudioSettings.outputSampleRate;
		// Only mono counts as one channel here, unlike the audio feeder which treats only stereo
		// as two.
		int channelCount = AudioSettings.speakerMode == AudioSpeakerMode.Mono ? 1 : 2; 
		waitForInitializeComplete = new AutoResetEvent(false);

		RunOnUIThread(() => {
			Debug.Log ("start niconicosdk initialization");
			try {
				AndroidJavaObject configurationModeObject = null;
				if (configurationMode == NicoNico.ConfigurationMode.Debug) {
					// Test mode maps to the SDK's Debug configuration; any other mode leaves the
					// object null.
					configurationModeObject = new AndroidJavaClass("jp.nicovideo.android.sdk.NicoNico$ConfigurationMode").GetStatic<AndroidJavaObject>("Debug");
				} else if (configurationMode == NicoNico.ConfigurationMode.Release) {
					configurationModeObject = new AndroidJavaClass("jp.nicovideo.android.sdk.NicoNico$ConfigurationMode").GetStatic<AndroidJavaObject>("Release");
				}
				var frameworkVersion = "5.0";
				unityWrapper.Call("initNicoNicoSdk", currentActivity, clientId, clientSecret, configurationModeObject, featuresJSON, frameworkVersion, Screen.width, Screen.height, sampleRate, channelCount);
				
				// After initializing TVU SDK, create NicoNicoCamera.
				var cameraObject = unityWrapper.Call<AndroidJavaObject>("getCameraWrapper");
				// Camera and speaker are created only after init succeeds; on failure they stay
				// null and their getters return null.
				camera = new NicoNicoCameraAndroid(cameraObject);
				
				// create NicoNicoSpeaker
				var speakerObject = unityWrapper.Call<AndroidJavaObject>("getSpeakerWrapper");
				speaker = new NicoNicoSpeakerAndroidImpl(speakerObject);

				Debug.Log ("niconicosdk initialization was completed");
			} catch(AndroidJavaException e ) {
				Debug.LogError("niconicosdk initialization was failed:" + e.Message);
			}
			// Signalled even after an exception so the waiting constructor is never stuck.
			waitForInitializeComplete.Set();
		});
		waitForInitializeComplete.WaitOne();
	}

	/// <summary>
	/// Gets the camera that supports recording of the view video.
	/// 
	/// The value of the <see cref="Camera"/> object. This property is read-only.
	/// </summary>
	public override NicoNicoCamera Camera {
		get {
			return camera;
		}
	}

	/// <summary>
	/// Null until ReadyForPublishing runs and again after FinishPublishing.
	/// </summary>
	public override NicoNicoPublisher Publisher
	{
		get {
			return publisher;
		}
	}
	
	public override NicoNicoSpeaker Speaker
	{
		get {
			return speaker;
		}
	}

	/// <summary>
	/// Shows a view for uploading new videos to niconico.
	/// </summary>
	/// <param name="category">Category of uploading video.</param>
	/// <param name="title">(Optional) Title of uploading video.</param>
	/// <param name="description">(Optional) Description of uploading video.</param>
	/// <param name="editableTags">(Optional) List of tags that provides candidates for tagging uploading video</param>
	/// <param name="uneditableTags">(Optional) List of tags that the uploading video will be forced to have</param>
	/// <returns></returns>
	public override bool ShowUploadView(NicoNico.VideoCategory category, string title, string description, List<string> editableTags, List<string> uneditableTags) {
		// not supported on Android SDK for now
		Debug.LogWarning("UploadView is not supported for Android");
		return false;
	}
	
	/// <summary>
	/// Shows a view for going live to nicolive or uploading new videos to niconico.
	/// </summary>
	/// <param name="title">(Optional) Title of publishing video.</param>
	/// <param name="description">Description of publishing video.</param>
	/// <param name="uneditableTags">(Optional) List of tags that the uploading video will be forced to have</param>
	/// <returns></returns>
	public override bool ShowPublishView(string title, string description, List<string> uneditableTags) {
		
		// Sends an end-of-draw event first so the SDK has video state before its view opens.
		SetupVideo();

		var argumentMap = new Dictionary<string, object>();
		argumentMap.Add("title", title);
		argumentMap.Add("description", description);
		// Null tag lists become empty lists so the JSON always carries the key.
		if (uneditableTags != null) {
			argumentMap.Add("uneditableTags", uneditableTags);
		} else {
			argumentMap.Add("uneditableTags", new List<string>());
		}
		string json = Json.Serialize(argumentMap);
		return this.unityWrapper.Call<bool>("showPublishView", json);
	}
	
	/// <summary>
	/// Shows a view which provides options only for publishing.
	/// </summary>
	/// <returns></returns>
	public override bool ShowPublishMenu() {
		return this.unityWrapper.Call<bool>("showPublishMenu");
	}

	public override bool ShowPortalView (List<string> pickupContents = null, string title = "", string description = "", List<string> uneditableTags = null) {
		SetupVideo();

		var argumentMap = new Dictionary<string, object>();
		if (pickupContents != null) {
			argumentMap.Add("pickupContents", pickupContents);
		} else {
			argumentMap.Add("pickupContents", new List<string>());
		}
		argumentMap.Add("title", title);
		argumentMap.Add("description", description);
		if (uneditableTags != null) {
			argumentMap.Add("uneditableTags", uneditableTags);
		} else {
			argumentMap.Add("uneditableTags", new List<string>());
		}
		string json = Json.Serialize(argumentMap);
		return this.unityWrapper.Call<bool>("showPortalView", json);
	}

	public static bool CanBeEnabled() {
		var cls = new AndroidJavaClass("jp.nicovideo.android.sdk.NicoNico");
		return cls.CallStatic<bool>("isEnabled");
	}
		
	/// <summary>
	/// Gets the niconico SDK version string.
	/// </summary>
	public override string Version
	{
		get {
			return unityWrapper.Call<string>("getVersion");
		}
	}
	
	/// <summary>
	/// Gets whether the niconico SDK is enabled or not.
	/// </summary>
	public override bool IsEnabled
	{
		get {
			return CanBeEnabled();
		}
	}
	
	/// <summary>
	/// Gets whether any of the niconico SDK's view controllers is showing.
	/// </summary>
	public override bool IsViewVisible
	{
		get {
			return unityWrapper.Call<bool>("isViewVisible");
		}
	}
	
	/// <summary>
	/// Gets whether any of the niconico SDK's child view controllers is showing.
	/// </summary>
	public override bool IsChildViewVisible
	{
		get {
			return unityWrapper.Call<bool>("isChildViewVisible");
		}
	}

	/// <summary>
	/// Starts recording of the view video.
	/// </summary>
	public override void StartRecording() {
		// not supported for now on Android
		Debug.LogWarning("Recording is not supported for Android");
	}
	
	/// <summary>
	/// Stops the video recording session currently in progress.
	/// </summary>
	public override void StopRecording() {
		// not supported for now on Android
		Debug.LogWarning("Recording is not supported for Android");
	}
	
	/// <summary>
	/// Pauses the invocation of the NicoNicoRecordingSessionDelegate. 
	/// All the processes of the underlying recording session are allowed to run to completion.
	/// </summary>
	public override void PauseRecording() {
		// not supported for now on Android
		Debug.LogWarning("Recording is not supported for Android");
	}

	/// <summary>
	/// Resumes the invocation of NicoNicoRecordingSessionDelegate.
	/// </summary>
	public override void ResumeRecording() {
		// not supported for now on Android
		Debug.LogWarning("Recording is not supported for Android");
	}
	
	/// <summary>
	/// Get or Set the number of video frames per second.
	/// </summary>
	public override int FramesPerSecond {
		get {
			return unityWrapper.Call<int>("getFramesPerSecond");
		}
		set {
			unityWrapper.Call("setFramesPerSecond", value);
		}
	}
		
	/// <summary>
	/// Starts the authentication process and, on success, attempts to restore the session if the information is available. 
	/// 
	/// Does nothing if the authentication process is already in progress.
	/// </summary>
	public override void Authenticate() {
		SetupVideo();
		unityWrapper.Call("authenticate");
	}
	
	/// <summary>
	/// Destroys the current session.
	/// 
	/// Requires any authentication process to have already been performed.
	/// </summary>
	public override void DestroySession() {
		unityWrapper.Call("destroySession");
	}

	/// <summary>
	/// Gets a user account logged in.
	/// </summary>
	public override NicoNico.User CurrentUser {
		get {
			var userJson = unityWrapper.Call<string>("getCurrentUser");
			if (userJson != null && userJson.Length > 0) {
				var userMap = Json.Deserialize(userJson) as Dictionary<string, object>;
				if (userMap != null) {
					var user = new NicoNico.User(userMap);
					return user;
				}
			}
			return null;
		}
	}
	
	/// <summary>
	/// Update NicoNicoPublishViewController view to ready for publishing.
	/// </summary>
	/// <param name="program">Publishing Program.</param>
	public override void ReadyForPublishing(NicoNicoPublisher.Program program) {
		// The publisher is only replaced when the SDK returns a wrapper; otherwise any earlier one
		// stays.
		var androidPublisher = unityWrapper.Call<AndroidJavaObject>("getPublishWrapper");
		if (androidPublisher != null) {
			publisher = new NicoNicoPublisherAndroid(program, androidPublisher);
		}
	}

	/// <summary>
	/// Update on Publishing program statistics by given data.
	/// </summary>
	/// <param name="statistics">Update program statistics data.</param>
	public override void UpdateProgramStatistics(NicoNicoPublisher.Program.Statistics statistics)
	{
		// Throws if no program is being published, since publisher is then null.
		publisher.PublishProgram.ProgramStatistics = statistics;
	}

	/// <summary>
	/// Finish Publishing programs.
	/// </summary>
	public override void FinishPublishing() {
		publisher = null;
	}

	public override void OnEndDraw() {
		if (unityWrapper != null) {
			// With multithreaded rendering the event must run on the render thread, so it goes
			// through the native plugin queue rather than a direct Java call.
			if (IsMTRendering) {
				QueueNativePluginEvent(UNITY_RENDER_EVENT_ON_END_DRAW);
			} else {
				unityWrapper.Call("onEndDraw");
			}
		}
	}
	
	private void SetupVideo() {
		OnEndDraw();
	}
	
	public override void OnPause() {
		if (unityWrapper != null) {
			if (IsMTRendering) {
				QueueNativePluginEvent(UNITY_RENDER_EVENT_ON_PAUSE);
			} else {
				unityWrapper.Call("onPause");
			}
		}
	}

	public override void OnResume() {
		if (unityWrapper != null) {
			if (IsMTRendering) {
				QueueNativePluginEvent(UNITY_RENDER_EVENT_ON_RESUME);
			} else {
				unityWrapper.Call("onResume");
			}
		}
	}

	public override void OnScreenSizeChange(int width, int height) {
		if (unityWrapper != null) {
			if (IsMTRendering) {
				// Size goes over first outside the GL thread so the queued render event has the
				// new dimensions when it runs.
				unityWrapper.Call("onScreenSizeChangeOutsideGLThread", width, height);
				QueueNativePluginEvent(UNITY_RENDER_EVENT_ON_SCREEN_SIZE_CHANGE);
			} else {
				unityWrapper.Call("onScreenSizeChange", width, height);
			}
		}
	}

	private AndroidJavaObject currentActivity {
		get {
			var unityClassActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			return unityClassActivity.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}

	private AndroidJavaObject unityWrapper {
		get{
			var unityWrapperClass = new AndroidJavaClass("jp.nicovideo.android.sdk.bindings.unity.UnityWrapper");
			return unityWrapperClass.CallStatic<AndroidJavaObject>("getSharedInstance");
		}
	}
	
	private void RunOnUIThread(Action runnable)
	{
		currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(runnable));
	}

	private void QueueNativePluginEvent(int eventId)
	{
		// The event id must match one of the constants above for the native handler to act on it.
		GL.IssuePluginEvent(GetUnityNativePluginRenderEventHandler(), eventId);
	}

	private bool IsMTRendering
	{
		get {
			return SystemInfo.graphicsMultiThreaded;
		}
	}
}
