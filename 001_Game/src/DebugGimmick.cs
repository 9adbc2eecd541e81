/*
 * Shows one debug gimmick row: a label built from the gimmick table, distance and lane, and a
 * two-text switch whose colors mark whether the stored info is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugGimmick : MonoBehaviour {

    [SerializeField] private Text labelText;
    [System.NonSerializedAttribute]public DebugGimmickInfo info;
    [SerializeField] private Text[] switchText = new Text[2];

    void Start () {
	
	}
	
	void Update () {
	
	}

    public void SetGimmickInfo(DebugGimmickInfo info)
    {
        this.info = info;
        // Distance uses format 0.#, so 12.34 shows as 12.3 and 5.0 shows as 5.
        labelText.text = DebugSetting.GIMMICK_TABLE[info.id] + "/" + info.distance.ToString("0.#") + "m / レーン：" + (info.lane + 1);  //1基準表示
        UpdateState();
    }

    public void OnClickEnabled(bool enabled)
    {
        info.enabled = enabled;
        UpdateState();
    }

    private void UpdateState()
    {
        switchText[0].color = info.enabled ? Color.white : Color.black;
        switchText[1].color = !info.enabled ? Color.white : Color.black;
    }
}
