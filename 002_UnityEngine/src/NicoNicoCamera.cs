using UnityEngine;
using NicoNicoMiniJSON;

/// <summary>
/// Interface of camera attached to device.
/// </summary>
/// <remarks>
/// The NicoNicoCamera class provides access to two major features ;
/// <list type="number">
///   <listheader>
///     <description>Video/Audio Stream Acquiring</description>
///   </listheader>
///   <item>
///     <term>IsVideoRecordingSupported</term>
///   </item>
///   <item>
///     <term>IsAudioRecordingSupported</term>
///   </item>
///   <item>
///     <term>FramesPerSecond</term>
///   </item>
///   <item>
///     <term>MicrophoneGain</term>
///   </item>
///   <item>
///     <term>IsMicrophoneMuted</term>
///   </item>
/// </list>
/// 
/// <list type="number">
///   <listheader>
///     <description>Video Preview</description>
///   </listheader>
///   <item>
///     <term>IsPreviewVisible</term>
///   </item>
///   <item>
///     <term>PreviewTextureId</term>
///   </item>
///   <item>
///     <term>IsAudioOnly</term>
///   </item>
///   <item>
///     <term>PreviewGravity</term>
///   </item>
///   <item>
///     <term>PreviewMargin</term>
///   </item>
///   <item>
///     <term>PreviewPositionX/PreviewPositionY</term>
///   </item>
///   <item>
///     <term>PreviewWidth/PreviewHeight</term>
///   </item>
///   <item>
///     <term>PreviewBorderWidth</term>
///   </item>
///   <item>
///     <term>PreviewBorderColor</term>
///   </item>
/// </list>
/// </remarks>
public abstract class NicoNicoCamera
{
	
	/// <summary>
	/// Position of preview.
	/// </summary>
	public enum PreviewGravity 
	{
		/// <summary>
		/// The numeric order is sent to the SDK as an int, so reordering these values changes the
		/// corner the preview lands in.
		/// </summary>
		TopLeft, 
		TopRight, 
		BottomLeft, 
		BottomRight
	};
	
	// Preview position float negative value
	public const float PreviewPositionNegative = -3.4028235E+38F;

	/// <summary>
	/// Value indicating whether the <see cref="NicoNicoCamera"/> is running. This property is read-only.
	/// 
	/// If the <see cref="NicoNicoCamera"/> is running true; otherwise, false.
	/// </summary>
	public abstract bool IsRunning { get; }

	/// <summary>
	/// Start the <see cref="NicoNicoCamera"/> session.
	/// </summary>
	public abstract void StartSession();

	/// <summary>
	/// Stop the <see cref="NicoNicoCamera"/> session.
	/// </summary>
	public abstract void StopSession();
	
	/// <summary>
	/// Value indicating whether the <see cref="NicoNicoCamera"/> is requesting to start recording. This property is read-only.
	/// 
	/// If the <see cref="NicoNicoCamera"/> is recording true; otherwise, false.
	/// </summary>
	public abstract bool IsRecording { get; }

	/// <summary>
	/// Value indicating whether video recording on the <see cref="NicoNicoCamera"/> is supported. This property is read-only.
	/// 
	/// If video recording on the <see cref="NicoNicoCamera"/> is supported true; otherwise, false.
	/// </summary>
	public abstract bool IsVideoRecordingSupported { get; }
	
	/// <summary>
	/// Get or Set the number of <see cref="NicoNicoCamera"/> of video frames per second
	/// </summary>
	public abstract int FramesPerSecond {
		get;
		set;
	}

	/// <summary>
	/// Value indicating whether audio recording on the <see cref="NicoNicoCamera"/> is supported. This property is read-only.
	/// 
	/// If audio recording on the <see cref="NicoNicoCamera"/> is supported true; otherwise, false.
	/// </summary>
	public abstract bool IsAudioRecordingSupported { get; }

	/// <summary>
	/// Get or Set the value indicating amplify level of microphone capturing.
	/// </summary>
	public abstract float MicrophoneGain {
		get;
		set;
	}

	/// <summary>
	/// Get or Set the value indicating whether the <see cref="NicoNicoCamera"/> is muted.
	/// 
	/// If the <see cref="NicoNicoCamera"/> is muted true; otherwise, false.
	/// </summary>
	public abstract bool IsMicrophoneMuted {
		get;
		set;
	}
	
	/// <summary>
	/// Get or Set a type of recording that puts on the <see cref="NicoNicoCamera"/>.
	/// 
	/// If the <see cref="NicoNicoCamera"/> is recording as audio only true; otherwise, false.
	/// </summary>
	public abstract bool IsAudioOnly {
		get;
		set;
	}


	/// <summary>
	/// Get or Set video preview displaying on the <see cref="NicoNicoCamera"/>.
	/// 
	/// If video preview is displaying true; otherwise, false.
	/// </summary>
	public abstract bool IsPreviewVisible {
		get;
		set;
	}

	/// <summary>
	/// Get or Set position of the video preview displaying on the <see cref="NicoNicoCamera"/>.
	/// </summary>
	public abstract PreviewGravity CameraPreviewGravity {
		get;
		set;
	}

	/// <summary>
	/// Get or Set margin width of video preview.
	/// </summary>
	public abstract float PreviewMargin {
		get;
		set;
	}

	/// <summary>
	/// Get or Set x-axis position of video preview.
	/// </summary>
	public abstract float PreviewPositionX {
		get;
		set;
	}

	/// <summary>
	/// Get or Set y-axis position of video preview.
	/// </summary>
	public abstract float PreviewPositionY {
		get;
		set;
	}

	/// <summary>
	/// Get or Set width of video preview.
	/// </summary>
	public abstract float PreviewWidth {
		get;
		set;
	}

	/// <summary>
	/// Get or Set height of video preview.
	/// </summary>
	public abstract float PreviewHeight {
		get;
		set;
	}

	/// <summary>
	/// Get or Set border width of video preview.
	/// </summary>
	public abstract float PreviewBorderWidth {
		get;
		set;
	}

	/// <summary>
	/// Get or Set border color of video preview.
	/// </summary>
	public abstract Color PreviewBorderColor {
		get;
		set;
	}

	/// <summary>
	/// Set video preview with specifying texture ID.
	/// </summary>
	public abstract Texture2D PreviewTextureId {
		set;
	}

	/// <summary>
	/// Determines whether the application has security authorization to allow recording as video.
	/// </summary>
	/// <returns>
	/// If the application has permission to do true; otherwise, false.
	/// </returns>
	public abstract bool CheckCameraRecordingPermission();

	/// <summary>
	/// Determines whether the application has security authorization to allow recording as audio.
	/// </summary>
	/// <returns>
	/// If the application has permission to do true; otherwise, false.
	/// </returns>
	public abstract bool CheckMicrophoneRecordingPermission();

}
