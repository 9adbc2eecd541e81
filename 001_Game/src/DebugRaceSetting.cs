/*
 * Lets the user edit the player AI entry of PartnerAiMaster with nine sliders. OnEnable copies the
 * entry's fields into the sliders. Slider edits set isChange and update the matching value text.
 * OnDisable writes the slider values back into the same master object, but only when something
 * changed and an entry was found. Setup and Save must use the same field order for slider indices
 * 0 to 8.
 */
using UnityEngine;
using UnityEngine.UI;


public class DebugRaceSetting : MonoBehaviour
{
	[SerializeField]
	private CommonSetting commonSetting;

	[SerializeField]
	private Slider[] sliders;

	[SerializeField]
	private Text[] valueTexts;


	private PartnerAiMaster master;

	private bool isChange;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void OnEnable()
	{
		this.Setup();
	}

	void OnDisable()
	{
		this.Save();
	}

	public void OnClickBack()
	{
		this.commonSetting.SetMode(CommonSetting.Mode.TOP);
	}

	public void Setup()
	{
		this.isChange = false;

		// If the player AI entry is missing, every slider is disabled and no values are loaded.
		bool containsKey = MasterData.GetInstance().partnerAiMaster.ContainsKey(PartnerAiMaster.ID_PLAYER_AI);

		foreach(var s in this.sliders)
		{
			s.interactable = containsKey;
		}

		if( !containsKey )
		{
			return;
		}

		this.master = MasterData.GetInstance().partnerAiMaster[PartnerAiMaster.ID_PLAYER_AI];

		sliders[0].value = this.master.aiChangeLane;
		sliders[1].value = this.master.aiSkill;
		sliders[2].value = this.master.aiChangeChara;
		sliders[3].value = this.master.aiDash;
		sliders[4].value = this.master.aiGimmick;
		sliders[5].value = this.master.aiUseItem;
		sliders[6].value = this.master.aiAvoidingFromBoss;
		sliders[7].value = this.master.aiTreasure;
		sliders[8].value = this.master.aiStartDash;
	}

	public void OnValueChange( int index )
	{
		this.isChange = true;

		// The float slider value is truncated to an int for display, so 3.7 shows as 3.
		this.SetValue(index, (int)this.sliders[index].value);
	}

	private void SetValue( int index, int value )
	{
		this.valueTexts[index].text = value.ToString();
	}

	private void Save()
	{
		if( !this.isChange )
		{
			return;;
		}

		if( this.master == null )
		{
			return;
		}

		// Writes straight into the object held in partnerAiMaster, so later readers of that
		// dictionary see the new values.
		this.master.aiChangeLane = (int)sliders[0].value;
		this.master.aiSkill = (int)sliders[1].value;
		this.master.aiChangeChara = (int)sliders[2].value;
		this.master.aiDash = (int)sliders[3].value;
		this.master.aiGimmick = (int)sliders[4].value;
		this.master.aiUseItem = (int)sliders[5].value;
		this.master.aiAvoidingFromBoss = (int)sliders[6].value;
		this.master.aiTreasure = (int)sliders[7].value;
		this.master.aiStartDash = (int)sliders[8].value;
	}
}
