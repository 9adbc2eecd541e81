/*
 * Shows race time as MM:SS.cc using digit sprites. Update adds frame time to the clock every
 * frame, but it redraws only after StartTime, which also resets the clock to zero. Init stores the
 * limit and draws zero. In count-down mode the drawn value becomes the time left before the limit,
 * clamped at zero. ForcedSetTime draws any value without changing the clock.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Race.Ui
{
public class TimerView : MonoBehaviour {
	
	public Image[]	minuteImages	= new Image[2];
	public Image[]	secondImages	= new Image[2];
	public Image[]	millisecondImages = new Image[2];
	public Sprite[]	numberSprites	= new Sprite[10];

	private float	time;
	private bool	isStarted;

	private bool enabledLimit = false;
	private float limit = 0f;

	void Start () {
	}
	


	void Update ()
	{
		this.time += Time.deltaTime;
		if(this.isStarted == false) {
			return; //動いてないなら何もしない
		}

		UpdateTime(this.time);
	}


	public void Init(float limit, bool enabledLimit = false)
	{
		this.isStarted = false;
		this.limit = limit;
		this.enabledLimit = enabledLimit;
		this.UpdateTime(0f);
	}

	public void StartTime()
	{
		this.isStarted = true;
		this.time = 0f;
	}

	public void StopTime()
	{
		this.isStarted = false;
	}

	public float GetTime()
	{
		return this.time;
	}

	public float GetLimitTime()
	{
		return this.limit;
	}


	public void SetTime(float time)
	{
		this.time = time;
	}


	public void SetEnabledLimit(bool enabled)
	{
		this.enabledLimit = enabled;
	}

	public void SetLimitTime(float limit)
	{
		this.limit = limit;
	}

	private void UpdateTime(float time)
	{
		var mode = UserData.GetRaceData().mode;
		if( mode == (int)RaceData.Mode.COUNT_DOWN)
		{
			// Without an enabled limit, count-down mode still shows elapsed time, only clamped at
			// zero.
			if(this.enabledLimit)
			{
				time = this.limit - time;
			}
			
			if(time < 0f)
			{
				time = 0f;
			}
		}
		
		// Rounding to hundredths keeps float noise out of the centisecond digits. For example,
		// 65.4321 becomes 65.43 and is drawn as 01:05.43.
		time *= 100;
		time = Mathf.RoundToInt(time);
		time /= 100;

		// The minutes digits use %10, so minutes above 99 wrap around.
		this.minuteImages[0].sprite = this.numberSprites[(int)time / 60 / 10 % 10];
		this.minuteImages[1].sprite = this.numberSprites[(int)time / 60 / 1 % 10];
		this.secondImages[0].sprite = this.numberSprites[(int)time % 60 / 10];
		this.secondImages[1].sprite = this.numberSprites[(int)time % 60 % 10];
		// RoundToInt absorbs products such as 6542.9995 for 65.43, so 43 is drawn and not 42.
		this.millisecondImages[0].sprite = this.numberSprites[Mathf.RoundToInt(time * 100 % 100) / 10];
		this.millisecondImages[1].sprite = this.numberSprites[Mathf.RoundToInt(time * 100 % 100) % 10];

	}

	public void ForcedSetTime( float time )
	{
		this.UpdateTime(time);
	}



	public void SetTranslucent(bool b)
	{
		// Applies half alpha, or full opacity, to this object's Image and to every child Image.
		var alpha = b == true ? 0.5f : 1f;
		Utility.SetImageAlpha(this.GetComponent<UnityEngine.UI.Image>(), alpha);
		foreach (var v in this.GetComponentsInChildren<UnityEngine.UI.Image>())
		{   Utility.SetImageAlpha(v, alpha);
		}
	}
}
}
