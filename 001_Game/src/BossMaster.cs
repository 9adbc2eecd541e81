/*
 * Holds one boss definition and finds bosses in the shared MasterData boss dictionary. The
 * response constructor converts the quest start boss data and resolves up to three attack pattern
 * ids against MasterData's attack dictionary, so that dictionary must be filled first. The static
 * lookups hand back the stored entry itself and return null when nothing matches.
 */
using Base.Util;
using System.Collections.Generic;
using Game.Core.Net;


///===================================================================================================
/// <summary>
/// ボスマスタ.
/// </summary>
///===================================================================================================
public class BossMaster
{
	/// <summary>ボスの種類.</summary>
	public enum Type :int
	{
		/// <summary>ユサタール.</summary>
		USATAUR			= 1,

		/// <summary>レベイアタン.</summary>
		LEVIAUTHAN		= 2,

		/// <summary>ゴビット.</summary>
		GOBBIT			= 3,

		/// <summary>ラビィス.</summary>
		RABBIX			= 4,

		/// <summary>ラビーナ.</summary>
		RABBINRIR		= 5,

		/// <summary>ユサリスク.</summary>
		USALISK			= 6,
	}

	/// <summary>
	/// 次の攻撃のパターン決定方式.
	/// </summary>
	public enum RepeatType :int
	{
		/// <summary>順番にパターンの攻撃を行い、それを何回も繰り返す.</summary>
		LOOP		= 1,
		
		/// <summary>完全ランダムな方式.</summary>
		RANDOM		= 2,
	}


	/// <summary>影エフェクトのID.</summary>
	public static readonly int LANE_SHADOW_EFFECT_ID = 110033;


	/// <summary>ボスマスタID.</summary>
	public int id;

	/// <summary>ボス.</summary>
	public int type;
	
	/// <summary>エリアID.</summary>
	public int area;
	
	/// <summary>ステージID.</summary>
	public int stage;
	
	/// <summary>ボス名.</summary>
	public string name;
	
	/// <summary>HP.</summary>
	public int hp;
	
	/// <summary>繰り返し方式.</summary>
	public RepeatType repeatType;
	
	/// <summary>攻撃データの配列.指定したパターンの攻撃を順番or完全ランダムで繰り返す</summary>
	public List<BossAttackMaster> pattern = new List<BossAttackMaster>();


	/// <summary>インスタンスクローンを作成するコンストラクタ.</summary>
	public BossMaster(BossMaster src)
	{
		this.id = src.id;
		this.type = src.type;
		this.area = src.area;
		this.stage = src.stage;
		this.name = src.name;
		this.hp = src.hp;
		// The list is assigned by reference, so adding or removing patterns on the clone also
		// changes the source's list.
		this.pattern = src.pattern;
		this.repeatType = src.repeatType;
	}

	public BossMaster()
	{
	}

	public BossMaster(int id, QuestStartResponse.BossData data)
	{
		this.pattern = new List<BossAttackMaster>();

		// This constructor sets no area or stage, so both keep their default of 0.
		this.id = id;
		this.type = StringUtil.ToInt(data.kind);
		this.name = data.name;
		this.hp = StringUtil.ToInt(data.hp);
		// The cast does not check the range, so a routine value other than 1 or 2 is kept as an
		// unnamed RepeatType.
		this.repeatType = (RepeatType)StringUtil.ToInt(data.routine);
		this.pattern = new List<BossAttackMaster>();
		// Patterns are added in the order pattern1, pattern2, pattern3, so the list holds zero to
		// three entries.
		foreach (string value in new List<string>() { data.pattern1, data.pattern2, data.pattern3 })
		{
			// Empty or non-numeric pattern fields and ids missing from the attack master are skipped.
			int patternId;
			BossAttackMaster bossAttackMaster;
			if (!int.TryParse(value, out patternId) || !MasterData.GetInstance().bossAttackMaster.TryGetValue(patternId, out bossAttackMaster) || bossAttackMaster == null)
			{
				continue;
			}
			this.pattern.Add(bossAttackMaster);
		}
	}
	/// <summary>
	/// ボス用情報取得.
	/// </summary>
	/// <returns>ボス用情報.</returns>
	/// <param name="id">ボスマスタID.</param>
	public static BossMaster Get(int id)
	{
		Dictionary<int, BossMaster> bossMaster = MasterData.GetInstance().bossMaster;
		
		// ContainsKey keeps an unknown id from throwing KeyNotFoundException; the caller gets null
		// instead.
		if(!bossMaster.ContainsKey(id))
		{
			return null;
		}
		
		return bossMaster[id];
	}
	
	/// <summary>
	/// ボス用情報取得.
	/// </summary>
	/// <returns>ボス用情報.</returns>
	/// <param name="area">エリアID.</param>
	/// <param name="stage">ステージID.</param>
	public static BossMaster Get(int area, int stage)
	{
		Dictionary<int, BossMaster> bossMaster = MasterData.GetInstance().bossMaster;
		
		// Returns the first entry whose area and stage both match; if several match, which one is
		// found depends on dictionary enumeration order.
		foreach(BossMaster data in bossMaster.Values)
		{
			if(data.area == area && data.stage == stage)
			{
				return data;
			}
		}
		
		return null;
	}

	/// <summary>
	/// 種類指定によるボス用情報取得.
	/// </summary>
	/// <returns>ボス用情報.</returns>
	/// <param name="type">ボスの種類.</param>
	public static BossMaster GetByType(int type)
	{
		Dictionary<int, BossMaster> bossMaster = MasterData.GetInstance().bossMaster;
		
		foreach(BossMaster data in bossMaster.Values)
		{
			
			// Like the area and stage lookup, the first matching type wins and no match gives
			// null.
			if(data.type == type)
			{
				return data;
			}
		}
		
		return null;
	}

}
