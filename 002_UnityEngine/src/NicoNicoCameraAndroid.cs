/*
 * Adapts the abstract camera interface to a Java camera object by forwarding each property get or
 * set to the matching Java method on the wrapped object. Session control, recording state,
 * microphone mute and preview texture are not forwarded; they log warnings or return fixed values.
 * Border colour is converted between the Java side's integers and Unity's float Color.
 */
using UnityEngine;

class NicoNicoCameraAndroid : NicoNicoCamera 
{
	private AndroidJavaObject cameraObject;

	/// <summary>
	/// The Java object is stored as given and used by every forwarding member, so a null here only
	/// shows up as an exception when a member is first called.
	/// </summary>
	public NicoNicoCameraAndroid (AndroidJavaObject javaObject)
	{
		cameraObject = javaObject;
	}

	public override bool IsRunning  {
		get {
			return cameraObject.Call<bool>("isRunning");
		}
	}
	
	public override void StartSession () {
		Debug.LogWarning ("Camera.StartSession is not supported for Android");
	}

	public override void StopSession () {
		Debug.LogWarning ("Camera.StopSession is not supported for Android");
	}

	public override bool IsRecording  {
		get {
			// because niconicosdk android camera manages itself, we can't know recording state from NicoNicoCamera
			// this class always returns false
			Debug.LogWarning ("Camera.IsRecording always returns false on Android.");
			return false;
		}
	}

	public override bool IsVideoRecordingSupported  {
		get {
			return cameraObject.Call<bool>("isVideoRecordingSupported");
		}
	}
	
	public override int FramesPerSecond {
		get {
			return cameraObject.Call<int>("getFramesPerSecond");
		}
		set {
			cameraObject.Call("setFramesPerSecond", value);
		}
	}
	
	public override bool IsAudioRecordingSupported  {
		get {
			return cameraObject.Call<bool>("isAudioRecordingSupported");
		}
	}
	
	public override float MicrophoneGain {
		get {
			return cameraObject.Call<float>("getMicrophoneGain");
		}
		set {
			cameraObject.Call("setMicrophoneGain", value);
		}
	}
	
	public override bool IsMicrophoneMuted {
		get {
			// no getter
			return false;
		}
		set {
			// no setter
		}
	}
	
	public override bool IsAudioOnly {
		get {
			return cameraObject.Call<bool>("isAudioOnly");
		}
		set {
			cameraObject.Call("setAudioOnly", value);
		}
	}

	
	public override bool IsPreviewVisible {
		get {
			return cameraObject.Call<bool>("isPreviewVisible");
		}
		set {
			cameraObject.Call("setPreviewVisible", value);
		}
	}
	
	public override PreviewGravity CameraPreviewGravity {
		get {
			// The enum's declaration order (TopLeft 0 through BottomRight 3) is the integer
			// exchanged with Java, so reordering the enum changes which corner both sides mean.
			return (PreviewGravity) cameraObject.Call<int>("getPreviewGravity");
		}
		set {
			cameraObject.Call("setPreviewGravity", (int) value);
		}
	}
	
	public override float PreviewMargin {
		get {
			return cameraObject.Call<float>("getPreviewMargin");
		}
		set {
			cameraObject.Call("setPreviewMargin", value);
		}
	}
	
	public override float PreviewPositionX {
		get {
			return cameraObject.Call<float>("getPreviewPositionX");
		}
		set {
			cameraObject.Call("setPreviewPositionX", value);
		}
	}
	
	public override float PreviewPositionY {
		get {
			return cameraObject.Call<float>("getPreviewPositionY");
		}
		set {
			cameraObject.Call("setPreviewPositionY", value);
		}
	}
	
	public override float PreviewWidth {
		get {
			return cameraObject.Call<float>("getPreviewWidth");
		}
		set {
			cameraObject.Call("setPreviewWidth", value);
		}
	}
	
	public override float PreviewHeight {
		get {
			return cameraObject.Call<float>("getPreviewHeight");
		}
		set {
			cameraObject.Call("setPreviewHeight", value);
		}
	}
	
	public override float PreviewBorderWidth {
		get {
			return cameraObject.Call<float>("getPreviewBorderWidth");
		}
		set {
			cameraObject.Call("setPreviewBorderWidth", value);
		}
	}
	
	public override Color PreviewBorderColor {
		get {
			// The int is unpacked as ARGB: alpha in the top byte, then red, green and blue.
			// Masking with 0xFF discards sign bits that the shift carries in for a negative int.
			// For example, 0x80FF0000 gives alpha 128 and red 255, so the result is Color(1, 0, 0,
			// 0.502).
			int rgbaInt = cameraObject.Call<int>("getPreviewBorderColor");
			int alpha = (rgbaInt >> 24) & 0xFF;
			int red = (rgbaInt >> 16) & 0xFF;
			int green = (rgbaInt >> 8) & 0xFF;
			int blue = (rgbaInt >> 0) & 0xFF;
			return new Color(red / 255.0f, green / 255.0f, blue / 255.0f, alpha / 255.0f);
		}
		set {
			// Sends four separate integers in alpha, red, green, blue order rather than one packed
			// int. The cast truncates, so 0.5 becomes 127, and components outside 0 to 1 are
			// passed on unclamped.
			cameraObject.Call("setPreviewBorderColor", (int)(value.a * 255.0f), (int)(value.r * 255.0f), (int)(value.g * 255.0f), (int)(value.b * 255.0f));
		}
	}

	public override Texture2D PreviewTextureId {
		set {
			// on android we can't set texture id
			// niconicosdk manages camera preview texture id
			Debug.LogWarning ("Camera.PreviewTextureId is not supported for Android");
		}
	}
	
	// I think we couldn't check these permission, because niconicosdk manages itself.
	
	public override bool CheckCameraRecordingPermission () {
		// Answers from the wrapped object's video-support flag; no permission is queried here.
		return IsVideoRecordingSupported;
	}
	
	public override bool CheckMicrophoneRecordingPermission () {
		return IsVideoRecordingSupported;
	}

}
