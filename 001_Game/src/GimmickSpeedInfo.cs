using System;
using UnityEngine;

/// <summary>
/// ギミックの速度一時変化
/// </summary>
public class GimmickSpeedInfo
{
	/// <summary>
	/// 状態
	/// </summary>
	[NonSerialized]
	public State state = State.NONE;

	/// <summary>
	/// スピードに加算される値
	/// </summary>
	[NonSerialized]
	public float speedRate;

	/// <summary>
	/// 持続時間
	/// </summary>
	[NonSerialized]
	public float effectTime;

	/// <summary>
	/// 加速時の速度
	/// </summary>
	[NonSerialized]
	public float maxSpeed;

	/// <summary>
	/// 速度減衰値
	/// </summary>
	[NonSerialized]
	public float maxSpeedDown;

	/// <summary>
	/// 現在のキャラクタの最大速度
	/// </summary>
	private float charaSpeedMax;

	/// <summary>
	/// 開始時間
	/// </summary>
	private float startTime;

	/// <summary>
	/// 加速かどうか
	/// </summary>
	[NonSerialized]
	public bool isSpeedUp;

	/// <summary>
	/// 状態
	/// </summary>
	public enum State
	{
		/// <summary>
		/// なし 
		/// </summary>
		NONE = 0,
		/// <summary>
		/// 効果中
		/// </summary>
		ACTIVE = 1,
		/// <summary>
		/// 序所に減少中
		/// </summary>
		REMAIN = 2,
	}

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="effectTime">効果時間[sec]</param>
    /// <param name="speedRate">速度の変動値[%]</param>
    /// <param name="charaSpeedMax">速度の変動値をつかうとき、0を指定する</param>
    public GimmickSpeedInfo(float effectTime, float speedRate, float charaSpeedMax, bool isFixedValue = false)
	{
		this.effectTime = effectTime;
		// Stored relative to 1: a rate of 1.2 becomes +0.2 (speed-up) and 0.8 becomes −0.2
		// (slow-down).
		this.speedRate = speedRate - 1.0f;
		this.charaSpeedMax = charaSpeedMax;
		startTime = Time.time;
		state = State.ACTIVE;
		// A positive fixed value counts as a speed-up; otherwise only a positive product counts,
		// so a charaSpeedMax of 0 takes the slow-down path.
		isSpeedUp = isFixedValue ? speedRate > 0.0f : charaSpeedMax * this.speedRate > 0.0f;
		maxSpeed = 0.0f;
		if (isSpeedUp)
		{
			// With isFixedValue the raw rate is the speed gain itself; otherwise it is a share of
			// the character's top speed.
			maxSpeed = isFixedValue ? speedRate : charaSpeedMax * this.speedRate;
			// The per-step decay uses the deltaTime at construction, so the boost fades to zero
			// over about BOOST_DECREASE_TIME seconds at that frame rate.
			maxSpeedDown = ((maxSpeed * Time.deltaTime) / float.Parse(MasterData.GetInstance().settingMaster["BOOST_DECREASE_TIME"].value));
		}
		else
		{
			maxSpeedDown = float.Parse(MasterData.GetInstance().settingMaster["SPEED_DOWN_RATE"].value);
		}
	}

	/// <summary>
	/// 状態を更新する
	/// </summary>
	public void UpdateState()
	{
		if (state == State.ACTIVE)
		{
			if (isSpeedUp)
			{
				if (Time.time - startTime > effectTime)
				{
					state = State.REMAIN;
				}
			}
			else
			{
				// A slow-down ramps maxSpeed down by the set rate each update, never going below
				// charaSpeedMax × speedRate.
				maxSpeed -= maxSpeedDown;
				if (maxSpeed < charaSpeedMax * speedRate)
				{
					maxSpeed = charaSpeedMax * speedRate;
				}
				if (Time.time - startTime > effectTime)
				{
					// A slow-down ends at once when its time runs out, with no REMAIN phase.
					maxSpeed = 0.0f;
					state = State.NONE;
				}
			}
		}
		else if (state == State.REMAIN)
		{
			// Only a speed-up reaches REMAIN; here the boost decays each update until it drops
			// below zero.
			maxSpeed -= maxSpeedDown;
			if (maxSpeed < 0.0f) 
			{
				maxSpeed = 0.0f;
				state = State.NONE;
			}
		}
	}
}
