using UnityEngine;

/// <summary>
/// 性格情報
/// </summary>
public class PersonalityData
{
	/// <summary>
	/// 性格タイプ
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// なし
		/// </summary>
		NONE ,

		/// <summary>
		/// 敵が被るアイテムを使用しない
		/// </summary>
		DISABLE ,

		/// <summary>
		/// 発動するアイテムを効果逆にして発動する
		/// </summary>
		REVERSE ,

		/// <summary>
		/// 曇天時使用アイテム強化
		/// </summary>
		INCREASE_RAIN ,

		/// <summary>
		/// きり時使用アイテム強化
		/// </summary>
		INCREASE_FOG ,

		/// <summary>
		/// 砂嵐時使用アイテム強化
		/// </summary>
		INCREASE_SANDSTORM ,

		/// <summary>
		/// 雪雪原時使用アイテム強化
		/// </summary>
		INCREASE_SNOW ,

		/// <summary>
		/// 向かい風時使用アイテム強化
		/// </summary>
		INCREASE_HEADWIND ,

		/// <summary>
		/// 追い風時使用アイテム強化
		/// </summary>
		INCREASE_TAILWIND ,

		/// <summary>
		/// 曇天時使用アイテム弱体化
		/// </summary>
		DECREASE_RAIN , 

		/// <summary>
		/// きり時使用アイテム弱体化
		/// </summary>
		DECREASE_FOG , 

		/// <summary>
		/// 砂嵐時使用アイテム弱体化
		/// </summary>
		DECREASE_SANDSTORM , 

		/// <summary>
		/// 雪雪原時使用アイテム弱体化
		/// </summary>
		DECREASE_SNOW , 

		/// <summary>
		/// 向かい風時使用アイテム弱体化
		/// </summary>
		DECREASE_HEADWIND , 

		/// <summary>
		/// 追い風時使用アイテム弱体化
		/// </summary>
		DECREASE_TAILWIND , 
	};

	/// <summary>
	/// ID
	/// </summary>
	public int id;

	/// <summary>
	/// 性格名
	public string name;

	/// <summary>
	/// 説明文
	public string content;

	/// <summary>
	/// 種類
	/// </summary>
	public int[] type = new int[6];

	/// <summary>
	/// 強さ
	/// </summary>
	public int[] param = new int[6];
}
