/*
 * Keeps one in-memory settings and login record per save slot and persists it as UTF-8 JSON
 * through FileManager. Load selects a slot, reusing the cached record when the slot is unchanged
 * and otherwise reading that slot's file. Save and Delete then act on the last loaded slot.
 * GetInstance hands out the cached record, creating a default one if none exists.
 */
using UnityEngine;
using Base.Util;
using System.Text;
using System;
using System.Collections.Generic;
using Tutorial;

//SaveDataのdataVersionフィールドで管理する
public class SaveData
{
	/// <summary>
	/// Values stored in autoLevel.
	/// </summary>
	public static readonly int ASSIST_OFF = 0;
	public static readonly int ASSIST_SEMIAUTO = 1;
	public static readonly int ASSIST_AUTO = 2;

	public static readonly string FILE_NAME = "save";

	private static SaveData instance;
	public long saveTime = 0;

	public string uuid = string.Empty;			//ログイン用ID
	public string token = string.Empty;			//ログイン用トークン
	public string refreshToken = string.Empty;	//トークン再取得用
	public string dataVersion = string.Empty;
	public int bgmVolume = 100;								//ゲーム内オプション
	public int seVolume = 100;
	public bool enabledNoticeActionPoint = true;	//アクションポイント満タン通知
	public bool enabledNoticeTraining = true;		//修行終了通知
	public bool enabledNoticeTrisure = true;		//宝ガチャ無料回数回復通知
    public bool enabledNoticeAdmin = true;
	public bool isPendingPurchase = false; //課金雪だるま対策
	public bool isTouchLaneChange = false;
	public bool isLowResolution = false;	//描画解像度を1.0未満にして解像度を落とすためのフラグ。
	public int questNowAreaId = 0;			//最後にプレイしたエリアID
    public int questNowStage = 1;			//最後にプレイしたステージ  0だったらおかしい
    public List<int> questClearAreaId = new List<int>();			//クリアしたエリアをすべて記録する
    public bool isBattleTipsFlag = false;			//RPGバトルヒント
	/// <summary>
	/// Sized to the number of HelpScreen.Timing values.
	/// </summary>
	public bool[] isFirstFlags = new bool[Enum.GetValues(typeof(HelpScreen.Timing)).Length];
    public List<int> isTipsFlags = new List<int>();
    public bool isAcceptTermsOfService;//利用規約に同意している

	public bool reviewFlag = false;				//レビューを表示したときにtureにする
	public long takeoverFailureStartTime = 0;	//引き継ぎ失敗し始めた
	public int takeoverFailureCount = 0;		//引き継ぎ失敗数
    public List<string> cacheTextureNames = new List<string>();
    public long lastShowDiamondShopTime = 0;
    public long lastShowVipShopTime = 0;
    public long lastShowDepartShopTime = 0;
    public long lastShowMedalShopTime = 0;
    public long lastShowCoinShopTime = 0;

	public bool enabledAttributeLane = true;
	//マスターフラグでオンオフを切り替える
    public bool enabledMasterGimmick = true;
    //指定で出すためのオンオフ
    public bool enabledDebugGimmick = true;
    public List<DebugGimmickInfo> gimmickList = new List<DebugGimmickInfo>();

    public bool enableNiconico = false;
    public bool enablePermissionSetting = false;
    public long lastOpenHomeTime = 0;   //ホーム画面に通常行動で入った時間

    public int characterSortKey = 0;
    public int characterSortOrder = 0;

    public bool enabledDebguButton = true;//デバッグボタンオフオン

    public long lastDailyStartTime = 0;
    public long lastPlayArenaTime = 0;
    public long lastPlayFriendBattleTime = 0;
    public int totalPlayCM = 0;
    public long totalPay = 0;
    
    public bool playedFriendRace = false;
    public int autoLevel = SaveData.ASSIST_OFF;             //オート設定の保存

    public bool enabledRandomGimmick = false;

    public int lastServerType = 0;              //前回のサーバー種別
    //初期化
    public static SaveData GetInstance()
	{
		// Creates defaults when nothing is loaded, and selects slot 0 if no Load has run, so Save
		// has a file name.
		if(instance == null)
		{
			instance = new SaveData();
		}
        if (loadedSlot < 0)
        {
            loadedSlot = 0;
        }
		return instance;
	}

	//保存
	public void Save()
	{
        Debug.Log("SaveData.Save() slot : " + loadedSlot);

		// Unix time of the local clock at write time; the whole object, including this stamp, is
		// serialized.
		saveTime = TimeUtil.GetUnixTime(DateTime.Now);
		string str = JsonUtil.ToJson(this);
		FileManager.Save(GetFileName(loadedSlot), Encoding.UTF8.GetBytes(str));
	}

	//load
	public static SaveData Load(int slot = -1)
	{
		if(slot < 0)
		{
            // A negative slot means the current slot, or slot 0 before any load.
            slot = (loadedSlot < 0 ? 0 : loadedSlot);
		}

        Debug.Log("SaveData.Load() slot : " + slot);

        // Switching slots drops the cached record so that the other slot's file is read.
        if (slot != loadedSlot)
        {
            instance = null;
        }
		SaveData ret = instance;

		if(ret != null)
		{
			return ret;
		}
        byte[] bytes = FileManager.Load(GetFileName(slot));
        // With no file the instance stays null, and GetInstance below returns a default record.
        if (bytes != null)
        {
            instance = JsonUtil.ToObject<SaveData>(Encoding.UTF8.GetString(bytes));
        }
        loadedSlot = slot;
		return GetInstance();
	}
	
	//データ破棄
	public static void Delete()
	{
        Debug.Log("SaveData.Delete() slot : " + loadedSlot);

        // The slot stays selected, so the next GetInstance yields a fresh default record for the
        // same slot.
        FileManager.Delete(GetFileName(loadedSlot));
		instance = null;
	}

	public static bool IsLoaded()
	{
		return instance != null;
	}

    /// <summary>
    /// Stays -1 until a slot is chosen by Load or GetInstance.
    /// </summary>
    private static int loadedSlot = -1;

	private static string GetFileName (int slot)
	{
		string str = FILE_NAME;
		// Slot 0 uses "save" and slot 2 uses "save2"; negative slots also map to "save".
		if(slot > 0)
		{
			str += slot;
		}
		return str;
	}
}
