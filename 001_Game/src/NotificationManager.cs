/*
 * Builds local notifications for full activity, treasure appearance and returning training
 * characters whenever the app is paused, and cancels all pending ones on start and on resume. Each
 * build clears the time-keyed schedule, runs the activity, treasure and training setters in that
 * order, then hands every entry to LocalNotificationPlugin. A setter adds nothing unless save data
 * is loaded and its notice setting is on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 通知管理
/// </summary>
public class NotificationManager : MonoBehaviour {
    // 行動力
    private static readonly string ACTIVITY_MESSAGE = "行動力が全回復したよっ！";
    // お宝
    private static readonly string TRISURE_MESSAGE = "お宝をもったトリジャーが出現したよっ！";
    // 自主トレ
    private static readonly string TRAINING_MESSAGE = "自主トレから{0}が帰還したよっ！";

    // 登録予定の通知一覧
    private SortedDictionary<System.DateTime, string> schedules = new SortedDictionary<System.DateTime, string>();

    // Use this for initialization
	void Awake()
    {
        // アプリ切り替え時にスクリプトがリセットされてしまい通知の解除に失敗するので。
        GameObject.DontDestroyOnLoad(gameObject);

        // アプリ起動時 および 再開時に通知を全てキャンセルする
        LocalNotificationPlugin.CancelLocalNotifications();
    }

    /// <summary>
    /// アプリ切り替え時の処理
    /// </summary>
    /// <param name="pauseStatus">アプリ一時停止中かどうか</param>
    void OnApplicationPause(bool pauseStatus)
    {
        // アプリ一時停止
        if (pauseStatus)
        {
            // Scheduling on pause and cancelling on resume means notices exist only while the app
            // is in the background.
            this.ScheduleLocalNotification();
        }
        // アプリ復帰
        else
        {
            // 通知を全てキャンセル
            LocalNotificationPlugin.CancelLocalNotifications();
        }
    }

    /// <summary>
    /// 行動力の全回復前に通知を表示する設定
    /// </summary>
    public void SetActivityLocalNotification()
    {
        // データが読み込み済みかどうか
        if (!SaveData.IsLoaded())
        {
            return;
        }
        // 通知が有効かどうか
        if (!SaveData.GetInstance().enabledNoticeActionPoint)
        {
            // When activity is below stamina_max, the notice time is activityRemainingTime plus
            // stamina_interval seconds times (max − activity − 1). For example, max 10, activity 7
            // and interval 300 give activityRemainingTime plus 600 seconds. At or above the max,
            // nothing is added.
            return;
        }
        // プレイヤーデータ
        PlayerData data = UserData.GetPlayerData();

        // スタミナ最大値
        int staminaMax = SettingMaster.Get<int>("stamina_max");
        // スタミナ回復インターバル
        float staminaInterval = SettingMaster.Get<int>("stamina_interval");

        // スタミナ
        int activity = data.activity;

        // 最大未満かどうか
        if (staminaMax > activity)
        {
            // 最大値までの残り
            int remaining = staminaMax - activity;
            // まだ通知のタイミングまで余裕があるので-1
            remaining--;

            // 回復しきる時間
            DateTime date = data.activityRemainingTime;
            // 通知時刻
            DateTime noticeDate = date + System.TimeSpan.FromSeconds((int)staminaInterval * remaining);

            // 通知対象に登録
            schedules.Add(noticeDate, ACTIVITY_MESSAGE);
        }
    }

    /// <summary>
    /// お宝の出現前に通知を表示する設定
    /// </summary>
    public void SetTrisureLocalNotification()
    {
        // データが読み込み済みかどうか
        if (!SaveData.IsLoaded())
        {
            return;
        }
        // 通知が有効かどうか
        if (!SaveData.GetInstance().enabledNoticeTrisure)
        {
            return;
        }
        // プレイヤーデータ
        PlayerData data = UserData.GetPlayerData();

        // お宝の出現予定時刻
        DateTime? noticeTime = data.treasureTime;
        if (noticeTime == null)
        {
            // A player without a treasure time gets no treasure notice.
            return;
        }

        // 通知対象に登録
        if (schedules.ContainsKey((DateTime)noticeTime))
        {
            // When another notice already uses this time, the texts are joined with a line break
            // instead of adding a second key, which SortedDictionary.Add would reject.
            schedules[(DateTime)noticeTime] += "\n" + TRISURE_MESSAGE;
        }
        else
        {
            schedules.Add((DateTime)noticeTime, TRISURE_MESSAGE);
        }
    }

    /// <summary>
    /// 自主トレの完了前に通知を表示する設定
    /// </summary>
    public void SetTrainingeLocalNotification()
    {
        // データが読み込み済みかどうか
        if (!SaveData.IsLoaded())
        {
            return;
        }
        // 通知が有効かどうか
        if (!SaveData.GetInstance().enabledNoticeTraining)
        {
            return;
        }
        // プレイヤーデータ
        PlayerData data = UserData.GetPlayerData();

        // Tracks the character ids already handled in this pass.
        List<int> characterIds = new List<int>();
        // キャラクター
        for (int i = 0; i < data.characterList.Count; i++)
        {
            CharacterData character = data.characterList[i];

            // 自主トレ中かどうか
            if (character.trainingCourseId == 0)
            {
                // Characters with trainingCourseId 0 are skipped.
                continue;
            }

            // 自主トレの完了予定時刻
            DateTime noticeTime = character.trainingEndTime;
            // 重複を避ける
            if (characterIds.Contains(character.id))
            {
                // A character id seen before is skipped, so each character gives at most one
                // notice even if it is listed twice.
                continue;
            }
            else
            {
                characterIds.Add(character.id);
            }
            // 通知対象に登録
            if (schedules.ContainsKey(noticeTime))
            {
                schedules[noticeTime] += "\n" + string.Format(TRAINING_MESSAGE, character.name);
            }
            else
            {
                // The character's name is filled into the message template.
                schedules.Add(noticeTime, string.Format(TRAINING_MESSAGE, character.name));
            }
        }

    }

    /// <summary>
    /// 通知をスケジュールする
    /// </summary>
    private void ScheduleLocalNotification()
    {
        // 登録対象
        schedules.Clear();

        // 行動力の設定
        SetActivityLocalNotification();

        // お宝の設定
        SetTrisureLocalNotification();

        // 自主トレの設定
        SetTrainingeLocalNotification();

        // スケジュールを登録
        foreach (var schedule in schedules)
        {
            // Keys are times, so notices are handed over in time order. Notices with an
            // identical time share one entry, their texts joined by a line break.
            LocalNotificationPlugin.ScheduleLocalNotification(schedule.Key, schedule.Value);
        }
    }
}
