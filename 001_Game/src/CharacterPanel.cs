/*
 * Places the three characters of the selected team on the home screen, turns apart close
 * characters, layers them by depth and runs the lamp bonus. Setup must run first; until it does,
 * and whenever HomeScene has no instance, Update does nothing. After that, each frame turns one of
 * two close, same-facing characters, shows the lamp on the leader once the player's lampTime has
 * passed, and re-sorts drawing order. Tapping the lamp plays the character's touch routine, then
 * sends a server request whose result opens an item dialog; closing that dialog hides the lamp and
 * lets the check run again.
 */
using Game.Core.Net;
using UnityEngine.Assertions;
using System.Collections.Generic;
using UnityEngine;
using Game.Sound;
using Game.Core;
using Base.Util;
using Base.Ui;
using Common.Ui;
using System;
using System.Collections;
using Race.Ui;


public class CharacterPanel : MonoBehaviour
{

  [SerializeField]
  private HomeScene homeScene;

  [SerializeField]
  private List<MovingCharacter> movingCharacters = new List<MovingCharacter>(3);

  private List<int> sortOrder = new List<int>() { 0, 1, 2 };

  /// <summary>
  /// Home spots for characters 0 to 2, given to MoveTo as (x, depth); Setup moves the team leader's
  /// spot to depth -2.
  /// </summary>
  private static readonly Vector2[] initPosition =
  {
    new Vector2(-2.39f, -1.5f),
    new Vector2(0.93f, -1.5f),
    new Vector2(4.13f, -1.5f)
  };

  /// <summary>
  /// Added to x so characters returning from a race start off to the right, and used as the x
  /// target when leaving for the race menu.
  /// </summary>
  private static readonly float OUT_X = 15;

  private bool setuped;


  /// <summary>
  /// Character currently showing the lamp; null means no lamp is shown, which is what lets
  /// CheckLamp show it again.
  /// </summary>
  private MovingCharacter visibleLampCaharacter;

  void Start()
  {

  }

  private void Update()
  {
    //ロビー以外は動き止める
    if (HomeScene.GetInstance() == null) { return; }


    if (!setuped)
    {
      return;
    }

    ReleaseDistance();
    CheckLamp();
    SortZ();
  }

  public void Setup()
  {

    var teamData = PlayerData.GetSelectTeamData();
    var characterDatas = teamData.characterList;

    for (int i = 0; i < 3; i++)
    {
      CharacterData data = characterDatas[i];
      movingCharacters[i].Setup(data);

      var pos = initPosition[i];
      // The leader stands at depth -2 instead of -1.5, lower than the other two.
      if (i == teamData.leaderIndex)
      {
        pos.y = -2f;
      }
      // MoveTo switches the character to HOME mode only on arrival, so ReleaseDistance stays idle
      // until all three have arrived.
      movingCharacters[i].MoveTo(pos, HomeScene.Mode.HOME);
    }

    setuped = true;
  }

  void ReleaseDistance()
  {
    // Characters count as close when their world x differs by less than dis after dividing by 100,
    // i.e. under 200 units; e.g. x 50 and 230 give 1.8.
    float dis = 2;
    MovingCharacter m0 = movingCharacters[0];
    MovingCharacter m1 = movingCharacters[1];
    MovingCharacter m2 = movingCharacters[2];

		//モードがホーム以外は止める
		if(m0.Mode() != HomeScene.Mode.HOME) {
      return;
    }
    if (m1.Mode() != HomeScene.Mode.HOME)
    {
      return;
    }
    if (m2.Mode() != HomeScene.Mode.HOME)
    {
      return;
    }

    //離れる処理
    float d01 = Mathf.Abs((m0.transform.position.x - m1.transform.position.x) / 100);
    float d02 = Mathf.Abs((m0.transform.position.x - m2.transform.position.x) / 100);
    float d12 = Mathf.Abs((m1.transform.position.x - m2.transform.position.x) / 100);

    if (m0.IsMoveArea() || m1.IsMoveArea() || m2.IsMoveArea())
    {
      //エリアに入っている時は反応しない
      return;
    }

    // Pairs are checked in the order 0-1, 0-2, 1-2; a close pair facing opposite ways returns at
    // once, so later pairs wait for the next frame. The third argument is the character outside
    // the pair.
    if (d01 < dis)
    {
      if (!IsSameDir(m0, m1))
      {
        return;
      }
      SetDiration(m0, m1, m2);
    }
    if (d02 < dis)
    {
      if (!IsSameDir(m2, m0))
      {
        return;
      }
      SetDiration(m0, m2, m1);
    }
    if (d12 < dis)
    {
      if (!IsSameDir(m2, m1))
      {
        return;
      }
      SetDiration(m1, m2, m0);
    }
  }
  /// <summary>
  /// Turns whichever of the pair has been in its current walk longer, and only if the other one is
  /// not pausing; equal move times turn neither. The new heading comes from ChangeDir on the other
  /// two headings, and waitChangeTime blocks another turn for ColSize seconds.
  /// </summary>
  void SetDiration(MovingCharacter m0, MovingCharacter m1, MovingCharacter m2)
  {
    if (m0.MoveTime() > m1.MoveTime())
    {
      if (m1.StayWaitTime() > 0)
      {
        return;
      }

      if (Time.timeSinceLevelLoad > m0.waitChangeTime)
      {
        float dir = ChangeDir(m1.moveDir, m2.moveDir);
        m0.ChangeDir(dir);
        m0.waitChangeTime = Time.timeSinceLevelLoad + m0.ColSize();
      }
    }
    else if (m1.MoveTime() > m0.MoveTime())
    {
      if (m0.StayWaitTime() > 0)
      {
        return;
      }

      if (Time.timeSinceLevelLoad > m1.waitChangeTime)
      {
        float dir = ChangeDir(m0.moveDir, m2.moveDir);
        m1.ChangeDir(dir);
        m1.waitChangeTime = Time.timeSinceLevelLoad + m1.ColSize();
      }
    }
  }
  bool IsSameDir(MovingCharacter m0, MovingCharacter m1)
  {
    if (m0.IsLeftDirection() == m1.IsLeftDirection())
    {
      return true;
    }
    if (!m0.IsLeftDirection() == !m1.IsLeftDirection())
    {
      return true;
    }

    return false;
  }
  /// <summary>
  /// Takes the mean of two headings in degrees, subtracts 180 and negates, returning radians.
  /// Example: 0 and π/2 give 0° and 90°, mean 45°, minus 180 is -135°, negated 135°, returned as
  /// 3π/4.
  /// </summary>
  float ChangeDir(float dir0, float dir1)
  {
    double d0 = (dir0 * 180 / Mathf.PI);
    double d1 = (dir1 * 180 / Mathf.PI);
    double d = (d0 + d1) / 2 - 180;

    return -(float)((d / 180) * Mathf.PI);
  }

  /// <summary>
  /// Orders characters by depth (GetPos().y) ascending, ties by index; the first gets local z 0.1
  /// and is asked for sibling index 2, the last gets 0.3 and index 0. Example: depths -2, -1.5,
  /// -1.5 for characters 1, 0, 2 give order 1, 0, 2.
  /// </summary>
  void SortZ()
  {
    sortOrder.Sort(Compare);
    for (int i = 0; i < sortOrder.Count; ++i)
    {
      Transform t = movingCharacters[sortOrder[i]].transform;
      Utility.SetLocalPosition(t, float.NaN, float.NaN, (i + 1) / 10f);
      t.SetSiblingIndex(sortOrder.Count - i - 1);
    }
  }
  int Compare(int index1, int index2)
  {
    float y1 = movingCharacters[index1].GetPos().y;
    float y2 = movingCharacters[index2].GetPos().y;

    int compare = y1.CompareTo(y2);
    if (compare == 0)
    {

      compare = index1.CompareTo(index2);
    }

    return compare;
  }

  /// <summary>
  /// キャラクターリストの取得
  /// </summary>
  /// <returns>The movin charcters.</returns>
  public List<MovingCharacter> GetMovingCharcters()
  {
    return movingCharacters;
  }

  /// <summary>
  /// Raises the activate event.
  /// </summary>
  public void OnActivate()
  {
    foreach (MovingCharacter mc in movingCharacters)
    {
      mc.OnActivate();
    }
  }

  /// <summary>
  /// チームの画面戻り
  /// </summary>
  public void MoveInitPosition(bool fromRace)
  {
    SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);
    // Targets are initPosition without the leader offset that Setup applies; fromRace first
    // teleports each character OUT_X to the right so it walks in from there.
    for (int i = 0; i < 3; i++)
    {
      MovingCharacter moving = movingCharacters[i];
      if (fromRace)
      {
        moving.SetPos(initPosition[i].x + OUT_X, initPosition[i].y);
      }
      moving.MoveTo(initPosition[i], HomeScene.Mode.HOME);
    }
  }

  /// <summary>
  /// 右サイドメニューへ移動
  /// </summary>
  public float MoveRightPosition()
  {
    // Returns the longest of the three MoveTo durations, when the last character arrives.
    float moveTime = 0;
    SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);

    for (int i = 0; i < 3; i++)
    {
      MovingCharacter moving = movingCharacters[i];
      // The target keeps the current local y, which Update writes as depth plus lift height; only
      // x becomes OUT_X.
      var pos = moving.transform.localPosition;
      pos.x = OUT_X;

      float t = moving.MoveTo(pos, HomeScene.Mode.RACE_MENU);
      if (t > moveTime)
      {
        moveTime = t;
      }
    }

    return moveTime;
  }

  public IEnumerator ReloadCharacters()
  {
    using (LoadingScreen.SetEnabled())
    {
      var characterDatas = PlayerData.GetSelectTeamData().characterList;
      AssetLoader loader = new AssetLoader();
      foreach (var characterData in characterDatas)
      {
        loader.AddUiCharacterRequest(characterData.GetAppearanceId());
      }

      Debug.Log("ReloadCharacters load");
      yield return loader.Load();
      Debug.Log("ReloadCharacters load end");
      if (BaseSystem.ExistsException())
      { // 破棄確認
        yield break;
      }
      // Characters are replaced only after a load with no recorded exception, taking the first
      // three list entries.
      for (int i = 0; i < 3; i++)
      {
        movingCharacters[i].SetCharacter(characterDatas[i]);
      }
    }
  }

  private void CheckLamp()
  {
    if (HomeScene.GetCurrentMode() != HomeScene.Mode.HOME)
    {
      return;
    }
    DateTime serverDatetime = ServerDateTime.Now;
    if (visibleLampCaharacter == null)
    {
      // lampTime is nullable; null never shows the lamp, otherwise it appears once server time
      // reaches it.
      if (UserData.GetPlayerData().lampTime != null && serverDatetime >= ((DateTime)UserData.GetPlayerData().lampTime))
      {
        SetLampBonus();
      }
    }
  }

  void SetLampBonus()
  {
    visibleLampCaharacter = movingCharacters[PlayerData.GetSelectTeamData().leaderIndex];
    visibleLampCaharacter.SetActiveLamp(true);
  }

  public void OnClickLamp()
  {
    visibleLampCaharacter.LampClickAnimation();
    StartCoroutine(Analytics.TrackEvent(Analytics.HOME, "2", 1));
    StartCoroutine(TouchLamp());
  }

  private IEnumerator TouchLamp()
  {
    yield return StartCoroutine(visibleLampCaharacter.TouchLampRoutine());
    GetLamp();
  }

  void OpenBonusDialog(int id, String name, int num)
  {
    homeScene.OpenItemBonusDialog(id, name, num, OnCloseItemBonusDialog);
  }

  /// <summary>
  /// Hiding the lamp and clearing the field lets CheckLamp show it again when the new lampTime
  /// arrives.
  /// </summary>
  void OnCloseItemBonusDialog(int o)
  {
    visibleLampCaharacter.SetActiveLamp(false);
    visibleLampCaharacter = null;
  }

  void GetLamp()
  {
    StartCoroutine(ConnectGetLamp());
  }

  private IEnumerator ConnectGetLamp()
  {
    HomeLightBulbConnection con = new HomeLightBulbConnection();
    con.Connect();
    while (!con.isDone)
    {
      yield return null;
    }
    // Success needs an empty error and HTTP OK; missing items or light_bulb end the coroutine with
    // no dialog and no HandlingException.
    if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
    {
      HomeLightBulbResponse res = con.GetResponse();
      if (res.items == null)
      {
        yield break;
      }
      if (res.light_bulb == null)
      {
        yield break;
      }
      // The next lamp time from the response is stored before the reward is shown.
      UserData.GetPlayerData().lampTime = ServerDateTime.ToDateTime(res.light_bulb_on);
      var id = res.light_bulb.data_id;
      ItemResponseData item = res.items[res.light_bulb.data_id];
      if (item != null)
      {
        OpenBonusDialog(StringUtil.ToInt(id), item.name, StringUtil.ToInt(res.light_bulb.data_num));
      }

    }
    else if (BaseSystem.GetException() == null)
    {
      BaseSystem.SetException(new Exception(con.error));
    }
    // Reached after both a handled success and a failed request.
    BaseSystem.HandlingException();
  }
}
