/*
 * Sends game events to three analytics destinations: a KPI server through a KpiConnection that
 * TrackEvent polls as a coroutine, Adjust through fixed tables that turn event names into Adjust
 * tokens, and Tapjoy through thin pass-through calls. All state is static and shared by every
 * caller. The Adjust helpers look a name up before sending, so a name missing from its table is
 * dropped with no error or log. InitTapjoy only hooks the log handlers and does not connect.
 * TotalChargeCount sorts a spending total into a tier label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.adjust.sdk;
using TapjoyUnity;

namespace Game.Core.Net
{
	public class Analytics
	{
		public static readonly string
			REGIST			= "regist",
			TUTORIAL		= "tutorial",
			HOME			= "home",
			NEWS			= "news",
			PRESENT			= "present",
			MISSION			= "mission",
			MENU			= "menu",
			PROFILE			= "profile",
			STAMINA			= "stamina",
			FARM			= "farm",
			FARM_TRAINING	= "farm_training",
			FARM_LEVELUP	= "farm_levelup",
			FARM_SKILLUP	= "farm_skillup",
			FARM_EVO		= "farm_evo",
			FARM_TEAM		= "farm_team",
			RACE_MENU		= "race_menu",
			RACE_SINGLE		= "race_single",
			RACE_SINGLE_CLEAR = "race_single_clear",
			RACE_ITEM		= "race_item",
			RACE_ARENA		= "race_arena",
			RACE_FRIEND		= "race_friend",
			STAMP_ARENA		= "stamp_arena",
			STAMP_FRIEND	= "stamp_friend",
			SHOP			= "shop",
			SHOP_DAIA		= "shop_daia",
			SHOP_COIN		= "shop_coin",
			GACHA			= "gacha",
			FRIEND			= "friend";

		public static readonly int
			OPERATION_PUSH_INDEX	= 1,
			PLAYER_RANK = 2,
			TOTAL_PLAY_CM = 3,
			TOTAL_CHARGE = 4,
			ARENA_RANK = 5;


		/// <summary>
		/// Adjust tokens for stage clears, keyed by the strings TourClearTrackEvent builds; stages
		/// not listed here are never reported.
		/// </summary>
		private static Dictionary<string, string> TourToken = new Dictionary<string, string>()
		{
			{"clear_1_3",	"fcjdxx"},
			{"clear_1_7",	"kb7pvd"},
			{"clear_2_3",	"ftzjkq"},
			{"clear_3_3",	"ysk81n"},
			{"clear_3_7",	"5vn76f"},
			{"clear_4_3",	"mfznc2"},
			{"clear_5_3",	"ivx7lg"},
			{"clear_5_7",	"libk3s"},
			{"clear_6_3",	"fjb7hy"},
			{"clear_6_7",	"3a7467"},
			{"clear_1_3H",	"pifz9n"},
			{"clear_1_7H",	"pqthk7"},
			{"clear_2_3H",	"251j3c"},
			{"clear_2_7H",	"6a3pwx"},
			{"clear_3_3H",	"24vay5"},
			{"clear_3_7H",	"6d0l91"},
			{"clear_4_3H",	"v14sck"},
			{"clear_5_3H",	"ak3i38"},
			{"clear_5_7H",	"b9r9uc"},
			{"clear_6_3H",	"duucy2"}



		};

		/// <summary>
		/// Adjust tokens for the ranks RankUpTrackEvent reports: ranks 1 to 5, then every fifth
		/// rank up to 30.
		/// </summary>
		private static Dictionary<string, string> rankToken = new Dictionary<string, string>()
		{
			{"userrank_1",	"6nwygj"},
			{"userrank_2",	"j1qzlq"},
			{"userrank_3",	"yx7zy4"},
			{"userrank_4",	"by8wbp"},
			{"userrank_5",	"fxvu61"},
			{"userrank_10",	"qqpsrk"},
			{"userrank_15",	"ihd87k"},
			{"userrank_20",	"sbzqif"},
			{"userrank_25", "33b37u"},
			{"userrank_30",	"gof0dt"}


		};

		/// <summary>
		/// TrackPurchaseAdjust indexes four of these keys directly rather than checking them first,
		/// so removing one of them makes that lookup throw.
		/// </summary>
		private static Dictionary<string, string> adjustToken = new Dictionary<string, string>()
		{
			{"daily_start_game",	"1qhpo7"},
			{"6",	"c0w7zn"},
			{"9",	"2exver"},
			{"12",	"bi7ytu"},
			{"30",	"ycv8s1"},
			{"daily_play_arena",	"z4esxu"},
			{"daily_play_friendbattle",	"55kjda"},

			{"100003",	"tn9rra"},
			{"100002",	"nickka"},

			{"ぴよコイン",	"a17j7a"},
			{"行動力",		"wrj3f9"},
			{"ぴよキー",	"qp3g9r"},
			{"チーム枠",	"btjd5s"},
			{"ぴよダイヤ",	"lk52bv"},
			{"初心者応援パック",	"m6b10m"},
			{"お得パック",	"i4np3p"},
			{"極上ログインボーナス",	"2zjbzp"},

			{"★1進化メダル",	"v8sprw"},
			{"★2進化メダル",	"7c2wrh"},
			{"★3進化メダル",	"i03vi9"},
			{"★4進化メダル",	"4tcozt"},
			{"★5進化メダル",	"ksqlh7"},
			{"ガチャチケット",	"nxi9t7"},
			{"buy_dailyitem",	"c9wkx5"},
			{"ネコ",	"b9fqjh"},
			{"キモネコ",	"bbptsw"},
			{"ウシネコ",	"el5zz1"},
			{"ネコフラワー",	"fi8rey"},
			{"とり黒子",	"768cpw"},
			{"とりゴーレム",	"tlvyj6"},
			{"とりエンジェル",	"6660lw"},
		};

		/// <summary>
		/// Must be run as a coroutine, for example through StartCoroutine, because the body only
		/// runs when enumerated. It starts the request and yields one frame at a time until
		/// con.isDone, so the caller resumes only after the request ends, whatever its outcome.
		/// </summary>
		public static IEnumerator TrackEvent(string category, string subcategory, int number)
		{
			Debug.Log ("kpi = " + category);	
			KpiConnection con = new KpiConnection (category, subcategory, number);
			con.Connect();

			while (!con.isDone) 
			{
				yield return null;
			}
		}

		public static bool isStartGameSend = false;
		public static bool isPlayArenaSend = false;
		public static bool isPlayFriendBattleSend = false;

		public static void AdjustTrackEvent(string category)
		{
			// Keys mix named events, bare numbers and item names, so this one call covers all of
			// them. For example, "9" sends its token, while "7" is absent and sends nothing.
			if(adjustToken.ContainsKey(category))
			{
				Debug.Log ("adjust = " + category);	
				string cmd = adjustToken[category];
				AdjustEvent adjustEvent = new AdjustEvent(cmd);
				Adjust.trackEvent (adjustEvent);
			}

		}

		public static void TourClearTrackEvent(int area, int stage, int difficulty)
		{
			
			string cmd = string.Empty;
			// Difficulty 1 adds an H suffix and any other value adds none. Area 3, stage 7,
			// difficulty 1 gives "clear_3_7H", which is listed and sent. Area 2, stage 7,
			// difficulty 0 gives "clear_2_7", which is not listed, so nothing is tracked.
			if (difficulty == 1) 
			{
				cmd = string.Format ("clear_{0}_{1}H", area, stage);
			} 
			else 
			{
				cmd = string.Format ("clear_{0}_{1}", area, stage);
			}

			if (TourToken.ContainsKey (cmd)) 
			{
				string token = TourToken [cmd];
				AdjustEvent adjustEvent = new AdjustEvent (token);
				Adjust.trackEvent (adjustEvent);

			}

		}

		public static void RankUpTrackEvent(int rank)
		{
			string cmd = string.Format("userrank_{0}",rank);

			// Rank 10 builds "userrank_10" and is sent, while rank 6 builds "userrank_6" and is
			// skipped.
			if (rankToken.ContainsKey (cmd)) 
			{
				string token = rankToken [cmd];
				AdjustEvent adjustEvent = new AdjustEvent (token);
				Adjust.trackEvent (adjustEvent);
		
			}

		}

		public static void TrackPurchaseAdjust(int type, string id, string currencyCode, double productPrice)
		{
			string token=string.Empty;

			// The product id is checked before the type, so a beginner pack gets its own token
			// even if its type is also TYPE_PACK. Any other type leaves token empty, and the
			// method returns without sending.
			if( id == ShopMaster.ID_BEGINNER_PACK_IOS ||
				id == ShopMaster.ID_BEGINNER_PACK_ANDROID	)
			{
				token = adjustToken ["初心者応援パック"];
			}
			else if( type == ShopMaster.TYPE_PACK )
			{
				token = adjustToken ["お得パック"];
			}
			else if( type == ShopMaster.TYPE_DIAMOND)
			{
				token = adjustToken ["ぴよダイヤ"];
			}
			else if (type == ShopMaster.TYPE_LOGIN_BONUS) 
			{
				token = adjustToken ["極上ログインボーナス"];
			}

			if (string.IsNullOrEmpty (token))
				return;

			AdjustEvent adjustEvent = new AdjustEvent (token);
			adjustEvent.setRevenue (productPrice, currencyCode);
			Adjust.trackEvent (adjustEvent);
		}
		public static void InitTapjoy()
		{
			// Without this flag, a second call would subscribe the handlers again, and each
			// connect result would then be logged twice.
			if(initializedTapjoy) return;

			Tapjoy.OnConnectSuccess += HandleOnConnectSuccess;
			Tapjoy.OnConnectFailure += HandleOnConnectFailure;

			initializedTapjoy = true;
		}

		private static void HandleOnConnectSuccess()
		{
			Debug.Log ("[Tapjoy] Connect Success");
		}

		private static void HandleOnConnectFailure()
		{
			Debug.Log ("[Tapjoy] Connect Failure");
		}

		private static bool initializedTapjoy;

		/// <summary>
		/// Keys are the param values that TapJoyTutorialTrackEvent accepts, and the values are the
		/// strings it actually sends.
		/// </summary>
		private static Dictionary<string, string> TapJoyToken = new Dictionary<string, string>()
		{
			{"6",	"1"},
			{"9",	"2"},
			{"12",	"3"},
			{"27",	"4"},
            {"21",  "5"},
            {"29",  "6"},
		};

		public static void TapJoyTutorialTrackEvent (string param)
		{
			// Unlisted params are ignored. For example, "27" sends "4" under the fixed category
			// and name.
			if (TapJoyToken.ContainsKey (param)) 
			{				
				Debug.Log ("tapJoy = " + param);	
				string msg = TapJoyToken [param];
				Tapjoy.TrackEvent ("チュートリアル", "チュートリアル", msg);
			}

		}

		public static void TrackTapjoyEvent(string category, string name, long value)
		{
			Tapjoy.TrackEvent(category, name, value);
		}

		/// <summary>
		/// Sends a user event to Tapjoy using a string event parameter.
		/// </summary>
		/// <param name="category">category for tying related metrics together</param>
		/// <param name="name">human-readable event name for the event</param>
		/// <param name="parameter1">string parameter that gives deeper insight into your events</param>
		/// <param name="value">(optional) integer parameter that gives deeper insight into your events</param>
		public static void TrackTapjoyEvent(string category, string name, string parameter1, 
			string parameter2 = null, long value = 0)
		{
			Tapjoy.TrackEvent(category, name, parameter1, parameter2, value);
		}

		/// <summary>
		/// Provides customer cohort information.
		/// </summary>
		/// <param name="variableIndex">Cohort variable slot</param>
		/// <param name="value">value string containing customer cohort information</param>
		public static void SetTapjoyCohortVariable(int variableIndex, string value)
		{
			Tapjoy.SetUserCohortVariable(variableIndex, value);
		}

		public static void TrackPurchaseTapjoy(string productId, string currencyCode, 
			double productPrice, string campaignId = null)
		{
			Tapjoy.TrackPurchase(productId, currencyCode, productPrice, campaignId);
		}


		/// <summary>
		/// Returns the upper bound of the tier whose range (lower, upper] contains charge. At 3000
		/// the check fails at 0–1000 and matches 1000–5000, giving "5000". Exactly 1000 matches
		/// 0–1000 and gives "1000". A total above 100000 gives "MAX". Zero or a negative total
		/// never exceeds 0, so the loop runs out and returns "0".
		/// </summary>
		public static string TotalChargeCount(long charge)
		{
			for(int i=0;i<charge_count.Length;i++)
			{
				long count = charge_count[i];

				if(i == (charge_count.Length -1) && charge > count)
				{
					return "MAX";
				}

				if (i == (charge_count.Length -1))
				{
					break;
				}

				long c = charge_count[i+1];
				if (charge > count && c >= charge) 
				{
					return c.ToString();
				}
			}

			charge = 0;
			return charge.ToString();
		}

		/// <summary>
		/// Must stay in ascending order, since each tier spans one entry to the next.
		/// </summary>
		private static long[] charge_count = new [] 
		{ 
			(long)0,
			(long)1000,
			(long)5000,
			(long)10000,
			(long)20000,
			(long)50000,
			(long)100000
		};
	
		
	}
}
