using UnityEngine;
using System.Collections.Generic;
using NicoNicoMiniJSON;

/// <summary>
/// Project asset loaded from Resources by name and turned into the JSON feature set handed to the
/// SDK at startup.
/// </summary>
public class NicoNicoFeatures : ScriptableObject 
{
	/// <summary>
	/// Support validation policy type
	/// </summary>
	public enum SupportValidationPolicy
	{
		// strict policy
		strict,
		// permissive policy
		permissive
	}

	/// <summary>
	/// Service which niconicosdk supports.
	/// </summary>
	public enum Services
	{
		// Nicolive
		Nicolive = 1,
		// Nicovideo
		Nicovideo = 2
	}

	/// <summary>
	/// Niconicosdk available service limit
	/// </summary>
	public Services AvaiableServices = Services.Nicolive;
	
	// supports auxiliary audio input
	public bool SupportsAuxiliaryAudioInput = false;
	
	// if other audio player playing on iOS, set this value 'false'
	public bool ShouldInterruptOtherAudio = true;
	
	/// <summary>
	/// Available minimum storage free space.
	/// Niconicosdk checks remaining storage free space to record video, 
	/// And if remaining space over this value, niconicosdk could record video.
	/// This value is bytes unit and 268435456 is 256[MB](256*1024*1024).
	/// </summary>
	public int StorageFreeSpaceLimit = 256 * 1024 * 1024;
	
	/// <summary>
	/// The video upload task could continue to upload while TVUploadApplication is running on the background.
	/// </summary>
	public bool EnableBackgroundUpload = true;
	
	// public should auto perform resume if has missing upload task
	public bool ShouldAutoResumeUploading = true;
	
	// capacity for live comments
	public int MaxCapacityForLiveComments = 200;
	
	// should dispaly comment
	public bool EnableRenderingCommentsForPublish = true;
	
	// should make up dummy comment
	public bool ShouldGenerateDummyCommentsForPublishing = false;
	
	// permit to record camera
	public bool PermittedRecordingCameraForPublishing = true;
	
	// finish program before (seconds)
	public int ProgramEndPrenoticeTime = 60 * 5;
	
	/// <summary>
	/// Enables sharing extended data to twitter
	/// how to get API key.
	/// https://dev.twitter.com/docs/auth/2-legged-auth
	/// </summary>
	public bool EnableShareTwitter = true;
	
	/// <summary>
	/// Twitter OAuth client identifier.
	/// </summary>
	public string TwitterClientId = string.Empty;
	
	/// <summary>
	/// Twitter OAuth client secret.
	/// </summary>
	public string TwitterClientSecret = string.Empty;
	
	/// <summary>
	/// Whether to show account sign up button or not.
	/// </summary>
	public bool ShouldShowAccountSignupButton = false;
	
	/// <summary>
	/// Support validation policy for iOS
	/// </summary>
	public SupportValidationPolicy SupportValidationPolicyForIOS = SupportValidationPolicy.permissive;
	
	/// <summary>
	/// Support validation policy for Android
	/// </summary>
	public SupportValidationPolicy SupportValidationPolicyForAndroid = SupportValidationPolicy.strict;

	/// <summary>
	/// Serialize this class to JSON.
	/// </summary>
	/// <returns>serialized JSON</returns>
	public string ToJSON()
	{
		// Key names here are the contract with the native SDK and must match what it reads,
		// including spelling.
		var features = new Dictionary<string, object>();
		features.Add("AvailableServices", (int)AvaiableServices);
		features.Add("ShouldShowAccountSignupButton", ShouldShowAccountSignupButton);
		features.Add("SupportsAuxiliaryAudioInput", SupportsAuxiliaryAudioInput);
		features.Add("ShouldInterruptOtherAudio", ShouldInterruptOtherAudio);
		features.Add("StorageFreeSpaceLimit", StorageFreeSpaceLimit);
		features.Add("EnableBackgroundUpload", EnableBackgroundUpload);
		features.Add("ShouldAutoResumeUploading", ShouldAutoResumeUploading);
		features.Add("MaxCapacityForLiveComments", MaxCapacityForLiveComments);
		features.Add("EnableRenderingCommentsForPublish", EnableRenderingCommentsForPublish);
		features.Add("ShouldGenerateDummyCommentsForPublishing", ShouldGenerateDummyCommentsForPublishing);
		features.Add("PermittedRecordingCameraForPublishing", PermittedRecordingCameraForPublishing);
		features.Add("ProgramEndPrenoticeTime", ProgramEndPrenoticeTime);
		features.Add("EnableShareTwitter", EnableShareTwitter);
		features.Add("TwitterClientId", TwitterClientId);
		features.Add("TwitterClientSecret", TwitterClientSecret);
		// Policies go out as enum names ("strict"/"permissive"), so renaming an enum member
		// changes the JSON.
		features.Add("SupportValidationPolicyForIOS", SupportValidationPolicyForIOS.ToString());
		features.Add("SupportValidationPolicyForAndroid", SupportValidationPolicyForAndroid.ToString());
		// Joined with no separator, e.g. "unity" plus the running engine version.
		features.Add("FrameworkType", "unity" + Application.unityVersion);
		
		var serializedJSON = Json.Serialize(features);
		return serializedJSON;
	}
}
