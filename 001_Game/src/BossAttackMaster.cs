using System;
using Base.Util;
using UnityEngine;
using Game.Core.Net;


///===================================================================================================
/// <summary>
/// ボス攻撃マスタ情報.
/// </summary>
///===================================================================================================
[Serializable]
public class BossAttackMaster
{
	/// <summary>攻撃パターンID.</summary>
	public int id;

	/// <summary>弾種別.</summary>
	//単発攻撃
	//連続攻撃
	//同時攻撃
	//同時攻撃（レーン指定）
	//Wave
	public enum AmmoType : int
	{
		/// <summary>単発攻撃.</summary>
		SINGLE = 1,

		/// <summary>連続.</summary>
		MULTIPLE_IN_ORDER = 2,

		/// <summary>同時.</summary>
		MULTIPLE_AT_ONCE = 3,
		
		/// <summary>同時（レーン指定）.</summary>
		SAME_LANE_AT_ONCE = 4,

		/// <summary>Wave.</summary>
		WAVEFROM = 5,
	};

	/// <summary>弾種別.</summary>
	public int ammoType;

	/// <summary>行動開始直後の移動ライン数.</summary>
	//行動開始直後の移動ライン数 ：弾数が複数の場合にだけ、使用する。
	public int attackMoveNum;

	/// <summary>攻撃の構え時間.</summary>
	public float attackWaitTime;

	/// <summary>移動速度補正.</summary>
	public float moveSpeedRate;

	/// <summary>移動待機時間.</summary>
	public float moveWaitTime;

	/// <summary>攻撃後のモーション継続時間.</summary>
	public float attackMotionWaitTime;

	/// <summary>弾速.</summary>
	public float ammoSpeed;

	/// <summary>ダメージを受けるまでの時間.</summary>
	public float damageTime;

	/// <summary>1弾目のライン指定.</summary>
	//1弾目のライン指定
	//1レーン
	//2レーン
	//3レーン
	//4レーン
	//現在位置（移動しない）
	//ランダム
	public enum AttackStart : int
	{
		/// <summary>
		/// Lanes are numbered from 1. The following members continue in order, so NOW_POSITION is 5
		/// and RANDOM is 6.
		/// </summary>
		LANE_1 = 1,
		
		LANE_2,
		
		LANE_3,
		
		LANE_4,
		
		/// <summary>現在位置.</summary>
		NOW_POSITION,

		/// <summary>ランダム.</summary>
		RANDOM,
	};
	
	/// <summary>1弾目のライン指定.</summary>
	public int attackStart;

	/// <summary>弾の数.</summary>
	//弾の数 ：弾種別が単発以外の場合に使用
	//再生するアニメーションで使用するキャラクター数分以下の数を設定してください。
	public int attackNum;

	/// <summary>次の攻撃の起点.</summary>
	public enum AttackMovePoint : int
	{
		/// <summary>上から開始.</summary>
		TOP_START = 1,

		/// <summary>下から開始.</summary>
		BOTTOM_START = 2,

		/// <summary>ランダム.</summary>
		RANDOM = 3,
	};

	/// <summary>次の攻撃の起点.</summary>
	public int attackMovePoint;

	/// <summary>次の攻撃までの待機時間.</summary>
	public float attackIntervalTime;

	/// <summary>連続攻撃時の弾間隔.</summary>
	public float attackInterval;

	/// <summary>攻撃パターンSE0.</summary>
	public string se1;
	/// <summary>攻撃パターンSE1.</summary>
	public string se2;
	/// <summary>攻撃パターンSE2.</summary>
	public string se3;

	/// <summary>SE再生のタイミング.</summary>
	public float attackSeWaitTime;
}
