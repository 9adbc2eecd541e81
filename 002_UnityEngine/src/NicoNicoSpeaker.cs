/// <summary>
/// Interface of the microphone used for publishing; the answers come back through
/// NicoNico.SpeakerSetEnabled and NicoNico.SpeakerCheckedAvailability.
/// </summary>
public abstract class NicoNicoSpeaker
{
	/// <summary>
	/// Get or Set whether the microphone is used; a change is reported by SpeakerSetEnabled.
	/// </summary>
	public abstract bool IsEnabled {
		get;
		set;
	}

	/// <summary>
	/// Ask whether the microphone can be used; the answer is reported by SpeakerCheckedAvailability.
	/// </summary>
	public abstract void CheckAvailability();
}
