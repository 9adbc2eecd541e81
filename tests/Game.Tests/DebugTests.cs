using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DebugTests {
  [Fact]
  public void DebugBootOffersServersAndSlotsAndStartsTheVersionCheck() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      run.activated.Clear();
      UnityPlayer.ChangeScene("DebugBoot");
      Assert.True(run.RunUntilScene("DebugBoot"));
      Engine.Run(0.1f);
      var screen = UnityPlayer.Screen();
      // Slot 0 holds the save the version check wrote, labelled with its server; the others are empty.
      Assert.Equal(4, screen.Split('\n').Count(l => l.Contains("--- 空 ---")));
      Assert.Contains("Text \"[", screen.Split('\n').First(l => l.Contains("saveSlotToggleList0")));
      var boot = Object.FindObjectOfType<DebugBootScene>();
      var dropdown = (Dropdown)typeof(DebugBootScene).GetField("serverTypeDropdown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(boot);
      Assert.Equal(3, dropdown.options.Count);

      // A slot acts only while its toggle is on: slot 1's handler with its toggle off keeps slot 0; slot 2 tapped on (its
      // toggle telling the scene its index) is loaded, turns slot 0 off (one group) and is started.
      var slots = (System.Collections.Generic.List<Toggle>)typeof(DebugBootScene).GetField("saveSlotToggleList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(boot);
      System.Func<int> loaded = () => (int)typeof(SaveData).GetField("loadedSlot", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
      Assert.True(slots[0].isOn);
      boot.OnValueChangedSlot(1);
      Assert.Equal(0, loaded());
      slots[2].isOn = true;
      Assert.Equal(2, loaded());
      Assert.False(slots[0].isOn);
      boot.OnValueChangeButton(false);
      boot.OnClickStart();
      Assert.Equal(2, loaded());
      Assert.True(Engine.RunUntil(() => run.activated.Contains(Constants.SCENE_VERSION_CHECK), 600));
      Assert.False(DebugScene.enabledDebugButton);
      Assert.False(SaveData.GetInstance().enabledDebguButton);
      DebugScene.enabledDebugButton = true;
    }
  }

  [Fact]
  public void TheDebugSceneOverARaceRaisesTheStepAndClearsTheStagesThroughTheServer() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      UnityPlayer.ChangeScene(Constants.SCENE_RACE);
      Assert.True(run.RunUntilScene(Constants.SCENE_RACE));
      // Opened over the race as the editor opens it: no line of the game changes to the debug scene.
      SceneController.ChangeScene(Constants.SCENE_DEBUG);
      Assert.True(run.RunUntilScene(Constants.SCENE_DEBUG));
      // The race stays loaded under the debug scene, as its settings read it.
      Assert.True(SceneManager.GetSceneByName(Constants.SCENE_RACE).isLoaded);
      Object.FindObjectOfType<DebugInfoButton>().OnClick();
      var setting = Object.FindObjectOfType<CommonSetting>();
      int start = UserData.GetPlayerData().step;
      setting.OnClickForcedSetStepButton();
      // Each step is posted to /v1/member/step and the server's answer sets the player's step.
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step >= start + 10, 3600));
      Engine.Run(30);
      // The race settings show the player AI's levels, whole numbers from 0 (off) to the highest the AI parameters hold; a
      // level dragged is shown and kept on closing, the others as they were.
      setting.OnClickRaceSetting();
      var race = Object.FindObjectOfType<DebugRaceSetting>();
      var sliders = ShopTests.Field<Slider[]>(race, "sliders");
      Assert.Equal(MasterData.GetInstance().enemyAiParamMaster.Keys.Max(int.Parse), sliders[0].maxValue);
      Assert.All(ShopTests.Field<Text[]>(race, "valueTexts"), t => Assert.Equal("3", t.text));
      sliders[1].value = 1.8f;
      Assert.Equal("2", ShopTests.Field<Text[]>(race, "valueTexts")[1].text);
      race.OnClickBack();
      var ai = MasterData.GetInstance().partnerAiMaster[PartnerAiMaster.ID_PLAYER_AI];
      Assert.Equal(new[] { 3, 2, 3 }, new[] { ai.aiChangeLane, ai.aiSkill, ai.aiStartDash });
      setting.OnClickOpenStages();
      Engine.Run(30);
      var area = new Game.Core.Net.QuestAreaConnection(102001);
      area.Connect();
      Assert.True(Engine.RunUntil(() => area.isDone, 600));
      Assert.All(area.GetResponse().stages, st => Assert.Equal("1", st.flg_clear));
    }
  }

  [Fact]
  public void TheLogViewShowsTheLogOnEachVisitAndLetsGoOfItWhenTheDebugSceneCloses() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      for (int visit = 0; visit < 2; visit++) {
        UnityPlayer.ChangeScene(Constants.SCENE_DEBUG);
        Assert.True(run.RunUntilScene(Constants.SCENE_DEBUG));
        Debug.Log("visit " + visit);
        Assert.Contains("<color=white>visit " + visit + "</color>", UnityPlayer.Screen());
        // With the window closed from the settings, an error still goes to it and pops up its message.
        Object.FindObjectOfType<DebugInfoButton>().OnClick();
        Object.FindObjectOfType<CommonSetting>().OnValueChangeLogView(false);
        Debug.LogError("error " + visit);
        Assert.Contains("Text \"error " + visit + "\"", UnityPlayer.Screen());
        // Leaving it: the service-end notice, closed, goes back to the title with the debug scene unloaded.
        Object.FindObjectOfType<DebugScene>().ChangeScene(Constants.SCENE_TITLE);
        Engine.Run(1);
        Object.FindObjectOfType<Game.Core.Ui.SystemErrorDialog>().OnClickClose();
        Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
        Assert.False(SceneManager.GetSceneByName(Constants.SCENE_DEBUG).isLoaded);
        // The closed scene's view no longer takes the log.
        Debug.Log("after visit " + visit);
      }
    }
  }
}
