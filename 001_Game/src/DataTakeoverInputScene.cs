/*
 * The scene where the player enters a takeover code and password to take over other save data.
 * Failures the server answers with HTTP 400 are counted in save data. When the count reaches
 * failureNumber, a lock start time is stored, and every later attempt shows the failure dialog
 * until lockTime seconds of server time have passed. On success the save data is rebuilt, keeping
 * only the identity and login fields, the local player data is cleared, and the success dialog
 * returns to the previous scene.
 */
using System;
using System.Collections;
using Game.Core.Net;
using Base.Ui;
using UnityEngine;
using UnityEngine.UI;
using Option;

public class DataTakeoverInputScene : BaseGameScene, IEscapeHandler
{
    [SerializeField]
    private InputField password;
    [SerializeField]
    private InputField passingCode;

    [SerializeField]
    private GameObject normalDialog;
    [SerializeField]
    private GameObject failureDialog;
    [SerializeField]
    private MessageBox successDialog;

    [SerializeField]
    private AudioClip popupSound;

    /// <summary>
    /// Failed attempts allowed before the lock starts.
    /// </summary>
    [SerializeField]
    private int failureNumber = 10;
    /// <summary>
    /// Lock length in seconds, here 300.
    /// </summary>
    [SerializeField]
    private long lockTime = 5 * 60;


    public void OnClickYes()
    {
        SaveData saveData = SaveData.GetInstance();

        // Example: a lock started at second 1000 with lockTime 300 still holds at 1299 and is
        // cleared at 1300.
        if (saveData.takeoverFailureStartTime > 0 && (GetTicksSecond()) - saveData.takeoverFailureStartTime >= lockTime)
        {
            saveData.takeoverFailureCount = 0;
            saveData.takeoverFailureStartTime = 0;
            saveData.Save();
        }

        if (saveData.takeoverFailureStartTime > 0)
        {
            SoundManager.PlaySe(popupSound, false);
            failureDialog.SetActive(true);
        }
        else
        {
            // The entered code is passed first and the password second.
            StartCoroutine(GetTakeoverDoInfo(passingCode.text, password.text));
        }
    }

    public void OnClickNo()
    {
        GoBackScene(false);
    }

    public bool OnEscape()
    {
        // ダイアログが開いていたら何もしない
        var dialog = GetComponentsInChildren<MessageBox>();

        if (dialog.Length > 0)
        {
            return false;
        }

        OnClickNo();
        return true;
    }


    private long GetTicksSecond()
    {
        // Server time in whole seconds, the unit used by takeoverFailureStartTime and lockTime.
        return ServerDateTime.Now.Ticks / TimeSpan.TicksPerSecond;
    }

    private IEnumerator GetTakeoverDoInfo(string code, string type)
    {
        var con = new TakeoverDoConnection(code, type);
        con.Connect();
        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            // 失敗数消しつつ以前のセーブデータ情報取得
            SaveData saveData = SaveData.GetInstance();
            // These are read before Delete, which discards the old save data.
            var uuid = saveData.uuid;
            var token = saveData.token;
            var refreshToken = saveData.refreshToken;
            var lastServerType = saveData.lastServerType;

            // 破壊して
            SaveData.Delete();

            // 新規作成
            saveData = SaveData.GetInstance();

            // 以前のセーブデータ情報登録
            saveData.uuid = uuid;
            saveData.token = token;
            saveData.refreshToken = refreshToken;
            saveData.takeoverFailureCount = 0;
            saveData.lastServerType = lastServerType;
            saveData.Save();

            // プレイヤーデータも破壊して再取得させる
            PlayerData.ClearLocalData();

            OptionScene.SetOperationPushOn();

            //入力情報の初期化
            password.text = string.Empty;
            passingCode.text = string.Empty;

            // アセットバンドルstaticフラグを初期化（再取得させる為）
            initializedAssets = false;

            // 成功ダイアログ表示
            successDialog.Open((int value) =>
            {
                GoBackScene(false);
            });
        }
        else if (con.responseCode == HttpStatus.BAD_REQUEST)
        {
            SoundManager.PlaySe(popupSound, false);
            SaveData saveData = SaveData.GetInstance();

            // With failureNumber 10, the ninth failure shows the normal dialog and the tenth
            // starts the lock.
            saveData.takeoverFailureCount++;

            // 失敗回数オーバー
            if (saveData.takeoverFailureCount >= failureNumber)
            {
                failureDialog.SetActive(true);
                saveData.takeoverFailureStartTime = GetTicksSecond();
            }
            else
            {
                normalDialog.SetActive(true);
            }
            saveData.Save();
        }
        else
        {
            // Other failures record a generic exception unless one is already set.
            if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
        }

        BaseSystem.HandlingException();
    }

}
