using UnityEngine;

/// <summary>
/// Thin bridge over the SDK's Java speaker wrapper.
/// </summary>
class NicoNicoSpeakerAndroidImpl : NicoNicoSpeaker
{
	private AndroidJavaObject speakerObject;

	public NicoNicoSpeakerAndroidImpl (AndroidJavaObject javaObject)
	{
		speakerObject = javaObject;
	}

	public override bool IsEnabled {
		get {
			return speakerObject.Call<bool>("isEnabled");
		}
		set {
			speakerObject.Call("setEnabled", value);
		}
	}

	public override void CheckAvailability () {
		speakerObject.Call("checkAvailability");
	}
}
