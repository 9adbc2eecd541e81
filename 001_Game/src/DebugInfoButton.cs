/*
 * Shows a running FPS readout that refreshes about every half second, and opens the common
 * settings panel, hidden at start, when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoButton : MonoBehaviour {

    [SerializeField] private CommonSetting commonSetting;
    [SerializeField] private Text text;

    private int frameCount = 0;
    private float time = 0.0f;

	void Start ()
    {
        commonSetting.gameObject.SetActive(false);
	}
	
    void Update () {
        UpdateFps();
	}

    public void OnClick()
    {
        commonSetting.gameObject.SetActive(true);
    }

    private void UpdateFps()
    {
        frameCount++;
        // Frames are counted until at least half a second of real time has passed, then their rate
        // is shown; for example, 30 frames over 0.5 s shows 60.
        float fpsMeasuringDeltaTime = Time.realtimeSinceStartup - time;
        if (fpsMeasuringDeltaTime < 0.5f)
        {
            return;
        }
 
        time = Time.realtimeSinceStartup;
        text.text = "fps : " + ((float)frameCount / fpsMeasuringDeltaTime).ToString("0.#");
        frameCount = 0;
    }
}
