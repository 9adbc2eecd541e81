using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Serializable so Unity can store these rows inside TickerMasterAsset.
/// </summary>
[Serializable]
public class TickerMaster {
	// ID
	public int id;
	// 画面ID
	public int screenId;
	// 表示テキスト
	public string text;

	// 画面IDに該当するティッカーを取得する
	public static TickerMaster[] Get( int screenId )
	{
		// Does a linear scan over every ticker; the result order follows the dictionary's
		// enumeration order, and no matching screen gives an empty array rather than null.
		List<TickerMaster> result = new List<TickerMaster>();
		Dictionary<int,TickerMaster> master = MasterData.GetInstance().tickerMaster;
		foreach ( TickerMaster item in master.Values ) {
			if ( item.screenId == screenId ) {
				result.Add( item );
			}
		}
		return result.ToArray();
	}

	// ホーム：宿題のお知らせ
	public static readonly int HOME_HOMEWORK = 1;
	// ホーム：プレゼントのお知らせ
	public static readonly int HOME_PRESENT = 2;

	// 画面: ホーム画面
	public static readonly int SCREEN_HOME = 101;

	// 画面: 畑 畑メイン
	public static readonly int SCREEN_FARM_MAIN = 201;
	// 画面: 畑 キャラ一覧
	public static readonly int SCREEN_FARM_CHARA_LIST = 202;
	// 画面: 畑 畑メニュー
	public static readonly int SCREEN_FARM_MENU = 203;
	// 画面: 畑 特訓
	public static readonly int SCREEN_FARM_TRAINING = 204;
	// 画面: 畑 スキルアップ
	public static readonly int SCREEN_FARM_SKILLUP = 205;
	// 画面: 畑 超ひよこ合宿
	public static readonly int SCREEN_FARM_EVOLUTION = 206;
	// 画面: 畑 アイテム一覧
	public static readonly int SCREEN_FARM_ITEM = 207;
	//画面: 畑 育成キャラ詳細
	public static readonly int SCREEN_FARM_CHARACTER_DETAIL = 208;

	// 画面: ショップ ショップメニュー
	public static readonly int SCREEN_SHOP_MENU = 301;
	// 画面: ショップ コイン
	public static readonly int SCREEN_SHOP_COIN = 302;
	// 画面: ショップ ダイヤ
	public static readonly int SCREEN_SHOP_DIAMOND = 303;
	// 画面: ショップ 旅
	public static readonly int SCREEN_SHOP_DEPART = 304;
	// 画面: ショップ VIP情報
	public static readonly int SCREEN_SHOP_VIP = 305;
	// 画面: ショップ メダル交換
	public static readonly int SCREEN_SHOP_MEDAL = 306;

	// 画面: ガチャ
	public static readonly int SCREEN_GACHA_TOP = 401;
	
	// 画面: フレンド
	public static readonly int SCREEN_FRIEND = 501;
	// 画面: フレンド招待
	public static readonly int SCREEN_FRIEND_INVITE = 502;
	// 画面: フレンド検索
	public static readonly int SCREEN_FRIEND_SEACH = 503;
	// 画面: フレンド フォロー中リスト
	public static readonly int SCREEN_FRIEND_FOLLOW = 504;
	// 画面: フレンド フォロワーリスト
	public static readonly int SCREEN_FRIEND_FOLLOWER = 505;
	// 画面: フレンド 超ひよ子さん推薦
	public static readonly int SCREEN_FRIEND_RECOMMEND = 506;

	// 画面: インフォメーション
	public static readonly int SCREEN_INFO = 601;
	
	// 画面: PRESENT
	public static readonly int SCREEN_PRESENT = 701;
	
	// 画面: 宿題
	public static readonly int SCREEN_HOMEWORK = 801;

	// 画面: メニュー
	public static readonly int SCREEN_MENU = 901;
	// 画面: メニュー インベントリ
	public static readonly int SCREEN_MENU_ITEM = 902;
	// 画面: メニュー プロフィール
	public static readonly int SCREEN_PROFILE = 903;
	// 画面: メニュー niconico連携
	public static readonly int SCREEN_NICONICO = 904;
	// 画面: メニュー ログイン
	public static readonly int SCREEN_LOGIN = 905;
	// 画面: メニュー 遊び方
	public static readonly int SCREEN_HOW_TO = 906;
	// 画面: メニュー 設定
	public static readonly int SCREEN_SETTING = 907;
	// 画面: メニュー お知らせ情報
	public static readonly int SCREEN_VARIOUS_INFORMATION = 908;
	
	// 画面: レース選択メニュー
	public static readonly int SCREEN_RACE_MENU = 1001;
	// 画面: ツアー選択画面
	public static readonly int SCREEN_RACE_TOUR = 1002;
	// 画面: イベント選択画面
	public static readonly int SCREEN_RACE_EVENT = 1003;
	// 画面: レース選択 アリーナ画面
	public static readonly int SCREEN_RACE_ARENA = 1004;
	// 画面: レース選択 フレンドレース
	public static readonly int SCREEN_RACE_FRIEND_RACE = 1005;
	// 画面: レース選択 レース確認
	public static readonly int SCREEN_RACE_CONFIRMATION = 1006;
	// 画面: レース選択 フレンドRACEルーム
	public static readonly int SCREEN_RACE_FRIEND_RACE_ROOM = 1007;
}
