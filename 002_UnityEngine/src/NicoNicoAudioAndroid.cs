/*
 * Each frame while active, this asks the shared Java wrapper how many audio samples the elapsed
 * frame time needs. It captures that many samples per output channel from the audio listener and
 * hands the channel buffers to the wrapper.
 */
using UnityEngine;

public class NicoNicoAudioAndroid : MonoBehaviour 
{
	public bool active = false;
	
	private int channels;
	private float[][] audioData;
	
	void Awake()
	{
		DontDestroyOnLoad (gameObject);
	}
	
	void Start ()
	{
		// Stereo gives two channels and every other speaker mode gives one, while the buffer array
		// always has two slots.
		channels = AudioSettings.speakerMode == AudioSpeakerMode.Stereo ? 2 : 1;
		audioData = new float[2][];
	}
	
	void Update()
	{
		if (!active) {
			return;
		}
		var wrapper = unityWrapper;
		int sampleCount = wrapper.Call<int>("getNumberOfRequiredAudioSamples", Time.deltaTime);
		if (sampleCount == 0) {
			return;
		}
		for (int channel = 0; channel < channels; channel++) {
			audioData[channel] = new float[sampleCount];
			AudioListener.GetOutputData(audioData[channel], channel);
		}
		wrapper.Call("onUpdateAudioData", audioData[0], audioData[1]);
	}
	
	private AndroidJavaObject unityWrapper {
		get {
			var unityWrapperClass = new AndroidJavaClass("jp.nicovideo.android.sdk.bindings.unity.UnityWrapper");
			return unityWrapperClass.CallStatic<AndroidJavaObject>("getSharedInstance");
		}
	}
}
