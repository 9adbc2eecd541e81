using UnityEngine;
using System.Collections.Generic;

using Game.Core.Net;
using Base.Util;

/// <summary>
/// 特訓マスター
/// </summary>
public class TrainingCourseMaster
{
	/// <summary>
	/// 特訓種別
	/// </summary>
	public enum Kind {
		/// <summary>超速</summary>
		VERY_FAST = 1,
		/// <summary>激走</summary>
		FAST,
		/// <summary>のんびり</summary>
		SLOW,
		/// <summary>チュートリアル用</summary>
		TUTORIAL
	};
	
	/// <summary>
	/// 特訓ID
	/// </summary>
	public int id;

	/// <summary>
	/// 特訓名
	/// </summary>
	public string name;

	/// <summary>
	/// 特訓種別
	/// </summary>
	public Kind kind;

	/// <summary>
	/// 所要時間
	/// </summary>
	public long time;

	/// <summary>
	/// 獲得経験値最小
	/// </summary>
	public int minExp;

	/// <summary>
	/// 獲得経験値最大
	/// </summary>
	public int maxExp;

	/// <summary>
	/// 消費コイン
	/// </summary>
	public long coin;

	/// <summary>
	/// 時間短縮に必要なダイヤ
	/// </summary>
	public long diamond;

	/// <summary>
	/// キャラクター経験値
	/// </summary>
	public int exp;

	/// <summary>
	/// 経験値アップ対象リスト
	/// </summary>
	public List<CampaignMaster> campaigns = new List<CampaignMaster>();
	
	/// <summary>
	/// TrainingCourseMasterクラス
	/// </summary>
	public TrainingCourseMaster() {}

	/// <summary>
	/// TrainingCourseMasterクラス
	/// </summary>
	public TrainingCourseMaster( TrainingCourseListResponse.TrainingCourseData data )
	{
		id = StringUtil.ToInt( data.id );
		name = data.name;
		// The numeric kind is cast straight to the enum, so a value outside 1 to 4 becomes an
		// unnamed Kind value and never matches Get(Kind).
		kind = (Kind)StringUtil.ToInt( data.kind );
		time = StringUtil.ToLong( data.required_time );
		minExp = StringUtil.ToInt( data.min_reward_exp );
		maxExp = StringUtil.ToInt( data.max_reward_exp );
		coin = StringUtil.ToLong( data.coin );
		diamond = StringUtil.ToLong( data.return_need_diamond );
		exp = StringUtil.ToInt( data.reward_member_exp );
	}

	/// <summary>
	/// 特訓リストレスポンスより特訓マスターとキャンペーン情報をセットする
	/// </summary>
	public static void SetResponse( TrainingCourseListResponse response )
	{
		// When the course list is missing, nothing is done and the previous master stays in place;
		// only a non-null list clears and rebuilds it.
		TrainingCourseListResponse.TrainingCourseData[] courses = response.training_courses;
		if ( courses == null ) {
			return;
		}
		
		Dictionary<int,TrainingCourseMaster> master = MasterData.GetInstance().trainingCourseMaster;
		master.Clear();

		foreach ( TrainingCourseListResponse.TrainingCourseData data in courses ) {
			TrainingCourseMaster item = new TrainingCourseMaster( data );
			
			// キャンペーン情報をセット
			item.campaigns.Clear();
			// Each course gets its own CampaignMaster objects built from the full campaign list;
			// response.campaigns must not be null once there are courses.
			for( int i = 0; i < response.campaigns.Count; i++ ) {
				item.campaigns.Add( new CampaignMaster( response.campaigns[i] ) );	
			}
			// Dictionary.Add throws on a duplicate course id, which leaves the master only partly
			// rebuilt.
			master.Add( item.id, item );
		}
	}

	/// <summary>
	/// 取得する
	/// </summary>
	public static TrainingCourseMaster Get( Kind kind )
	{
		Dictionary<int,TrainingCourseMaster> master = MasterData.GetInstance().trainingCourseMaster;
		// Returns the first course of the given kind in enumeration order, or null when none
		// exists.
		foreach ( TrainingCourseMaster item in master.Values ) {
			if ( item.kind == kind ) {
				return item;				
			}
		}
		return null;
	}
}
