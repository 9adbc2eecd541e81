using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DebugTests {
  /// <summary>The five save-slot toggles, each with its label, that the DebugBoot scene file holds.</summary>
  static void HoldSlots(Scene s, LoadSceneMode m) {
    var scene = s.GetRootGameObjects().SelectMany(g => g.GetComponents<DebugBootScene>()).FirstOrDefault();
    if (scene == null) return;
    var list = new List<Toggle>();
    for (int i = 0; i < 5; i++) {
      var t = new GameObject("slot" + i).AddComponent<Toggle>();
      new GameObject("label").AddComponent<Text>().transform.SetParent(t.transform);
      t.transform.SetParent(scene.transform);
      int slot = i;
      t.onValueChanged.AddListener(on => scene.OnValueChangedSlot(slot));
      list.Add(t);
    }
    typeof(DebugBootScene).GetField("saveSlotToggleList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(scene, list);
  }

  [Fact]
  public void DebugBootOffersServersAndSlotsAndStartsTheVersionCheck() {
    SceneManager.sceneLoaded += HoldSlots;
    try {
      using (var run = new GameRun()) {
        Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
        run.activated.Clear();
        SceneController.ChangeScene("DebugBoot");
        Assert.True(run.RunUntilScene("DebugBoot"));
        Engine.Run(0.1f);
        var screen = UnityPlayer.Screen();
        // Slot 0 holds the save the version check wrote, labelled with its server; the others are empty.
        Assert.Equal(4, screen.Split('\n').Count(l => l.Contains("--- 空 ---")));
        Assert.Contains("[", screen.Split('\n').First(l => l.Contains("label:")));
        var boot = Object.FindObjectOfType<DebugBootScene>();
        var dropdown = (Dropdown)typeof(DebugBootScene).GetField("serverTypeDropdown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(boot);
        Assert.Equal(3, dropdown.options.Count);

        boot.OnValueChangeButton(false);
        boot.OnClickStart();
        Assert.True(Engine.RunUntil(() => run.activated.Contains(Constants.SCENE_VERSION_CHECK), 600));
        Assert.False(DebugScene.enabledDebugButton);
        Assert.False(SaveData.GetInstance().enabledDebguButton);
        DebugScene.enabledDebugButton = true;
      }
    } finally {
      SceneManager.sceneLoaded -= HoldSlots;
    }
  }

  [Fact]
  public void TheDebugSettingsRaiseTheStepThroughTheServer() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      SceneController.ChangeScene("Debug");
      Assert.True(run.RunUntilScene("Debug"));
      Object.FindObjectOfType<DebugInfoButton>().OnClick();
      var setting = Object.FindObjectOfType<CommonSetting>();
      Assert.True(setting.gameObject.activeInHierarchy);
      int start = UserData.GetPlayerData().step;
      setting.OnClickForcedSetStepButton();
      // Each step is posted to /v1/member/step and the server's answer sets the player's step.
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step >= start + 10, 3600));
    }
  }
}
