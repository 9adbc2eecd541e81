using System.Linq;
using Gacha;
using Game;
using Game.Core.Net;
using UnityEngine;
using Xunit;

/// <summary>Jobs 27 to 30: gacha list, rates and contents, draw, draw movie, result and pick-up result.</summary>
[Collection("Shop and gacha")]
public class GachaTests {
  static readonly string[] NORMAL_POOL = { "130101", "130201", "140101", "150101" };

  static GachaTopItemInfo[] Infos() { return ShopTests.Field<GachaTopItemInfo[]>(GachaScene.GetInstance(), "gachaTopItemInfos"); }
  static GachaTop Top() { return ShopTests.Field<GachaTop>(GachaScene.GetInstance(), "gachaTop"); }

  /// <summary>Presses the draw button of that gacha and kind and answers yes.</summary>
  static void Draw(int gacha, int buttonKind) {
    var info = Infos().First(i => i.Id == gacha).ExecutionButtonInfos.First(b => b != null && b.ButtonKind == buttonKind);
    UserData.GetGachaData().gachaDrawResponse = null;
    info.OnCkickButton(info);
    Engine.Run(1f);
    ShopTests.Field<GachaExecutionConfirmation>(Top(), "gachaExecutionConfirmation").OnClickYes();
    Engine.RunUntil(() => UserData.GetGachaData().gachaDrawResponse != null, 480);
    Engine.Run(1f);
  }

  [Fact]
  public void TheTopListsTheGachasAndTheContentsShowTheRarityRates() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      Assert.Equal(new[] { "ノーマルガチャ", "チケットガチャ" }, Infos().Select(i => i.ExecutionButtonInfos[0].Name));
      Assert.Equal(new[] { 150101, 140101 }, Infos()[0].PickUpInfos.Select(p => p.DataId));
      Assert.Equal(new[] { "gacha_banner_1", "gacha_banner_2" }, Infos().Select(i => i.BannerSprite?.name));
      // Centred, a gacha's pick-up views turn after 10 s; the ticket gacha, without pick-ups, turns none.
      foreach (var item in Object.FindObjectsOfType<GachaTopItem>()) if (ShopTests.Field<GachaTopItemInfo>(item, "gachaTopItemInfo").Id == 2) item.SetActivePickUp(true);
      var errors = new System.Collections.Generic.List<string>();
      Application.LogCallback onLog = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
      Debug.unityLogger.logEnabled = true;
      Application.logMessageReceived += onLog;
      try { Engine.Run(12f); } finally { Application.logMessageReceived -= onLog; }
      Assert.Empty(errors);
      Infos()[0].OnClickGachaContents(Infos()[0]);
      Engine.Run(2f);
      Assert.True(ShopTests.Field<GachaContents>(Top(), "gachaContents").gameObject.activeSelf);
      var screen = UnityPlayer.Screen();
      Assert.Contains("rea5Ratio: Text \"･･･5%\"", screen);
      Assert.Contains("rea3Ratio: Text \"･･･80%\"", screen);
    }
  }

  [Fact]
  public void DrawsSpendTheButtonCostAndAddTheDrawnCharactersAndShortagesOpenTheirDialogs() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      var player = UserData.GetPlayerData();
      int characters = player.characterList.Count;
      // The collection shares one member: a ten draw (90) first, then single draws (10) while the diamonds last.
      // A character the member owns already is answered as souls (flg_convert) and not added again.
      long diamond = player.diamond;
      Draw(1, 2);
      var results = UserData.GetGachaData().gachaDrawResponse.results;
      Assert.Equal(diamond - 90, player.diamond);
      Assert.Equal(10, results.Length);
      Assert.All(results, r => Assert.Contains(r.character_id, NORMAL_POOL));
      Assert.Equal(Constants.SCENE_GACHA, run.ActiveScene);
      for (; player.diamond >= 10; results = UserData.GetGachaData().gachaDrawResponse.results) {
        Assert.Equal(characters += results.Count(r => r.flg_convert == "0"), player.characterList.Count);
        diamond = player.diamond;
        Draw(1, 1);
        Assert.Equal(diamond - 10, player.diamond);
        Assert.Single(UserData.GetGachaData().gachaDrawResponse.results);
      }
      characters += results.Count(r => r.flg_convert == "0");
      var drawn = player.characterList.Select(c => c.characterId.ToString()).Where(NORMAL_POOL.Contains).ToList();
      Assert.Equal(drawn.Distinct().Count(), drawn.Count);

      Draw(1, 1);
      Assert.Null(UserData.GetGachaData().gachaDrawResponse);
      Assert.True(ShopTests.Field<DiamondShortage>(Top(), "diamondShortage").gameObject.activeSelf);
      Assert.Equal(characters, player.characterList.Count);
      Draw(2, 4);
      Assert.True(ShopTests.Field<ItemShortage>(Top(), "itemShortage").gameObject.activeSelf);
      // The result's draw button, with the diamonds short, opens the diamond shortage as the top does.
      Drawn("150101").id = 1;
      UnityPlayer.ChangeScene("GachaResult");
      Assert.True(run.RunUntilScene("GachaResult"));
      var result = UnityPlayer.Find(typeof(GachaResult.GachaResultController));
      Assert.True(Engine.RunUntil(() => ShopTests.Field<ExecutionButtonInfo[]>(result, "executionButtonInfos") != null, 60 * 30));
      var again = ShopTests.Field<ExecutionButtonInfo[]>(result, "executionButtonInfos").First(b => b != null && b.ButtonKind == 1);
      again.OnCkickButton(again);
      Engine.Run(1f);
      ShopTests.Field<GachaExecutionConfirmation>(result, "gachaExecutionConfirmation").OnClickYes();
      Engine.Run(2f);
      Assert.True(ShopTests.Field<DiamondShortage>(result, "diamondShortage").gameObject.activeSelf);
    }
  }

  [Fact]
  public void TheMoviePickupAndResultScenesShowTheDrawJustMadeAndTheReviewAnswerIsKept() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      Draw(1, 1);
      Assert.NotNull(UserData.GetGachaData().gachaDrawResponse);
      UnityPlayer.ChangeScene(Constants.SCENE_GACHA_MOVIE);
      Assert.True(run.RunUntilScene(Constants.SCENE_GACHA_MOVIE));
      // The movie waits after its intro; a tap plays the flight and the hit to their end.
      var movie = UnityPlayer.Find(typeof(GachaMovie.GachaMovieController));
      Engine.Run(2f);
      Assert.False(ShopTests.Field<bool>(movie, "isEnd"));
      Input.PressKey(KeyCode.Mouse0);
      Assert.True(Engine.RunUntil(() => ShopTests.Field<bool>(movie, "isEnd"), 60));
      UnityPlayer.ChangeScene("GachaResult");
      Assert.True(run.RunUntilScene("GachaResult"));
      Engine.Run(3f);

      SaveData.GetInstance().reviewFlag = false;
      UnityPlayer.ChangeScene(Constants.SCENE_GACHA);
      Assert.True(run.RunUntilScene(Constants.SCENE_GACHA));
      var review = ShopTests.Field<AppReviewDialog>(Top(), "appReviewDialog");
      review.OnDoNotEvaluateClick();
      Assert.True(SaveData.GetInstance().reviewFlag);
      Assert.False(review.Open());
    }
  }

  /// <summary>A draw of those results ("id" new, "id!" converted) over the list's pick-up characters, as the draw leaves it; no diamonds spent.</summary>
  static GachaData Drawn(params string[] ids) {
    var list = new GachaListConnection();
    list.Connect(false);
    Engine.RunUntil(() => list.isDone, 600);
    var gacha = UserData.GetGachaData();
    var all = list.GetResponse().characters;
    gacha.gachaDrawResponse = new GachaDrawResponse { characters = ids.Select(i => i.TrimEnd('!')).Distinct().ToDictionary(i => i, i => all[i]),
      results = ids.Select(i => new GachaResultData { kind = "2", character_id = i.TrimEnd('!'), flg_convert = i.EndsWith("!") ? "1" : "0" }).ToArray() };
    gacha.emissionsCount = 0;
    gacha.pickupCharacterLoader = null;
    return gacha;
  }

  [Fact]
  public void ThePickupShowsEachNewCharacterInTurnAndAConvertedOneEndsIt() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      var gacha = Drawn("150101", "140101", "150101!", "140101");
      UnityPlayer.ChangeScene("GachaResultPickup");
      Assert.True(run.RunUntilScene("GachaResultPickup"));
      Engine.Run(1f);
      var pickup = (GachaResultPickup.GachaResultPickupController)UnityPlayer.Find(typeof(GachaResultPickup.GachaResultPickupController));
      var name = ShopTests.Field<UnityEngine.UI.Text>(pickup, "characterName");
      Assert.Equal("ホウオウ", name.text);
      foreach (var shown in new[] { "ハヤブサ", "ハヤブサ" }) {
        // A tap shows the character's profile (its detail); the next tap moves to the next character.
        foreach (var tap in new[] { 1, 2 }) { Input.PressKey(KeyCode.Mouse0); Engine.Frame(); }
        Assert.Equal(shown, name.text);
      }
      Assert.Equal(2, gacha.emissionsCount);
      Assert.True(ShopTests.Field<bool>(pickup, "isEnd"));
    }
  }

  [Fact]
  public void APickupOpenedWithoutADrawEndsOnATap() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      UserData.GetGachaData().gachaDrawResponse = null;
      UnityPlayer.ChangeScene("GachaResultPickup");
      Assert.True(run.RunUntilScene("GachaResultPickup"));
      Engine.Run(1f);
      Input.PressKey(KeyCode.Mouse0);
      Engine.Frame();
      Assert.True(ShopTests.Field<bool>(UnityPlayer.Find(typeof(GachaResultPickup.GachaResultPickupController)), "isEnd"));
    }
  }

  [Fact]
  public void TheBackKeyOnThePickupSkipsToTheResult() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      var gacha = Drawn("150101", "140101");
      UnityPlayer.ChangeScene("GachaResultPickup");
      Assert.True(run.RunUntilScene("GachaResultPickup"));
      Engine.Run(4f);
      // The back key clicks the skip button, under the rarity-5 confetti (3 s in): every result counts as shown and the pick-up ends for the result.
      Input.PressKey(KeyCode.Escape);
      Engine.Frame();
      Assert.Equal(2, gacha.emissionsCount);
      Assert.True(ShopTests.Field<bool>(UnityPlayer.Find(typeof(GachaResultPickup.GachaResultPickupController)), "isEnd"));
    }
  }

  [Fact]
  public void TheMovieShowsATreasureBoxForAnItemDrawnAfterACharacter() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      var gacha = Drawn("140101", "140101");
      // The second result is an item; the draw's best is the rarity-4 character before it.
      gacha.gachaDrawResponse.results[1] = new GachaResultData { kind = "1", item_id = "300101", data_num = "1", flg_convert = "0" };
      gacha.gachaDrawResponse.items = new System.Collections.Generic.Dictionary<string, ItemResponseData> { ["300101"] = new ItemResponseData() };
      gacha.cannonPath = "gacha_cannon_2";
      UnityPlayer.ChangeScene(Constants.SCENE_GACHA_MOVIE);
      Assert.True(run.RunUntilScene(Constants.SCENE_GACHA_MOVIE));
      Engine.Run(2f);
      var movie = UnityPlayer.Find(typeof(GachaMovie.GachaMovieController));
      var eggs = ShopTests.Field<UnityEngine.UI.Image[]>(movie, "eggs");
      Assert.Equal(ShopTests.Field<Sprite>(movie, "rea4Egg"), eggs[0].sprite);
      Assert.Equal(ShopTests.Field<Sprite>(movie, "treasureBox"), eggs[1].sprite);
      Assert.False(eggs[2].gameObject.activeSelf);
    }
  }

  [Fact]
  public void TheReviewIsAskedOnceAfterARarity5DrawOutsideTheTutorialAndOnlyEvaluateOrNeverAreKept() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      var gacha = Drawn("150101");
      var review = ShopTests.Field<AppReviewDialog>(Top(), "appReviewDialog");
      var player = UserData.GetPlayerData();
      int step = player.step;
      gacha.reviewDialogFlag = true;
      player.step = 28;
      Assert.False(review.Open());
      Drawn("140101");
      player.step = 29;
      Assert.False(review.Open());
      Drawn("150101");
      player.step = 29;
      foreach (var answer in new System.Action[] { review.OnNextTimeClick, review.OnEvaluateClick, review.OnDoNotEvaluateClick }) {
        SaveData.GetInstance().reviewFlag = false;
        gacha.reviewDialogFlag = true;
        Assert.True(review.Open());
        Assert.False(review.Open());
        Application.openedUrls.Clear();
        answer();
        Assert.Equal(answer != review.OnNextTimeClick, SaveData.GetInstance().reviewFlag);
        Assert.Equal(answer == review.OnEvaluateClick, Application.openedUrls.Count == 1);
      }
      player.step = step;
    }
  }

  [Fact]
  public void TheResultShowsTheDuplicatesAsTheSoulsTheyBecame() {
    {
      var run = ShopTests.Open(Constants.SCENE_GACHA);
      var gacha = Drawn("150101", "150101!", "140101");
      gacha.gachaDrawResponse.soul_convert = "1";
      // Every result revealed, as the pick-up leaves it: the result opens them all and converts on a tap.
      gacha.emissionsCount = 3;
      UnityPlayer.ChangeScene("GachaResult");
      Assert.True(run.RunUntilScene("GachaResult"));
      Engine.Run(1f);
      Input.PressKey(KeyCode.Mouse0);
      Engine.Frame();
      var icons = ShopTests.Field<GachaResult.EmissionsIcon[]>(UnityPlayer.Find(typeof(GachaResult.GachaResultController)), "emissionIcons");
      Assert.Equal(new[] { false, true, false }, icons.Take(3).Select(i => i.GetSoul().gameObject.activeSelf));
      Assert.Equal(1, icons[1].GetSoul().SoulConversionNumber);
      // The cleaner counts the souls as the duplicate's soul flies in.
      var counter = ShopTests.Field<UnityEngine.UI.Text>(ShopTests.Field<GachaResult.SoulConversion>(UnityPlayer.Find(typeof(GachaResult.GachaResultController)), "soulChange"), "text");
      Engine.Run(3f);
      Assert.Equal("×1", counter.text);
    }
  }

  [Fact]
  public void APresentsReceiptShowsItsTextUnlessItsCharacterBecameSouls() {
    {
      ShopTests.Open("Present");
      var box = (Present.Dialog.PresentDialog)UnityPlayer.Find(typeof(Present.Dialog.PresentDialog));
      var receipt = ShopTests.Field<Present.Dialog.IndividualReceiptDialog>(box, "individualReceiptDialog");
      // The coins come as they are; the new companion is one the member has, so it becomes souls.
      foreach (var title in new[] { "ログインボーナス", "新しい仲間" }) {
        ShopTests.Field<RectTransform[]>(box, "items").Select(r => r.GetComponent<Present.Item.PresentItem>())
          .First(r => r.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == title)).OnClickGetButton();
        Engine.Run(2f);
        var message = ShopTests.Field<UnityEngine.UI.Text>(receipt, "message");
        Assert.Equal("プレゼントをもらいました。", message.text);
        Assert.Equal(title == "ログインボーナス", message.gameObject.activeSelf);
        Assert.Equal(title != "ログインボーナス", ShopTests.Field<UnityEngine.UI.Text>(receipt, "textPiyoSoul").gameObject.activeSelf);
      }
    }
  }
}
