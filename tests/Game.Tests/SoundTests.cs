using System;
using Game;
using Game.Core.Net;
using Game.Sound;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SoundTests {
  static AudioSource Bgm { get { return SoundManager.GetInstance().GetComponents<AudioSource>()[0]; } }

  /// <summary>A start with the boot scene's SoundManager and a BGM playing.</summary>
  static GameRun Booted() {
    var run = new GameRun();
    var clip = Placeholders.Blank<AudioClip>("bgm");
    clip.length = 10;
    SoundManager.PlayBgm(clip);
    return run;
  }

  /// <summary>Loads the sound bundle through the game's loader, as the first loads of Home, Quest or Gacha do.</summary>
  static void LoadSoundBundle() {
    var loader = new AssetLoader();
    loader.AddSoundRequest();
    bool done = false;
    SoundManager.GetInstance().StartCoroutine(Then(loader.Load(), () => done = true));
    Assert.True(Engine.RunUntil(() => done, 600));
  }

  static void DropSave() {
    typeof(SaveData).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
  }

  static System.Collections.IEnumerator Then(System.Collections.IEnumerator e, Action a) { yield return e; a(); }

  static T Field<T>(object o, string name) {
    return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
  }

  [Fact]
  public void TheTitleBgmPlaysTheOptionsSetAndKeepTheVolumesAndTheNextSceneChangesTheBgm() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      Assert.True(Engine.RunUntil(() => Bgm.isPlaying, 600));
      Assert.Equal("bgm", Bgm.clip.name);
      Assert.True(Bgm.loop);
      // The saved volume, applied at start: a new install's 100.
      Assert.Equal(1f, Bgm.volume);

      UnityPlayer.ChangeScene("Option");
      Assert.True(run.RunUntilScene("Option"));
      var option = UnityEngine.Object.FindObjectOfType<Option.OptionScene>();
      Slider bgm = Field<Slider>(option, "bgmSlider"), se = Field<Slider>(option, "seSlider");
      bgm.maxValue = se.maxValue = 100;  // the range the scene's sliders hold
      bgm.value = 40;
      option.onValueChangeBgm();
      se.value = 20;
      option.onValueChangeSe();
      Assert.Equal(0.4f, Bgm.volume, 3);
      Assert.Equal("bgm", Bgm.clip.name);
      Assert.Equal(40, SaveData.GetInstance().bgmVolume);
      Assert.Equal(20, SaveData.GetInstance().seVolume);
      var se1 = SoundManager.PlaySe(Placeholders.Blank<AudioClip>("se"));
      Assert.Equal(0.2f, se1.volume, 3);

      LoadSoundBundle();
      Assert.Equal("SE_Common_BtmCancel01", SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL).clip.name);
      // A name the bundle lacks plays nothing.
      Assert.False(SoundPlayer.PlaySe("ダイアル").isPlaying);
      UnityPlayer.ChangeScene(Constants.SCENE_GACHA_MOVIE);
      Assert.True(run.RunUntilScene(Constants.SCENE_GACHA_MOVIE));
      Assert.Equal("BGM_Gacha", Bgm.clip.name);
      Assert.True(Bgm.isPlaying);
      // Leaving the options saved the volumes: a fresh load of the save file finds them.
      DropSave();
      Assert.Equal(40, SaveData.Load().bgmVolume);
    }
  }

  [Fact]
  public void AnSeIsSkippedBeforeTheSoundBundleAndAnIdPastTheListThrows() {
    using (Booted()) {
      // Before the sound bundle is loaded an SE is skipped.
      Assert.Null(SoundPlayer.PlaySe(SoundConstants.SE_BUTTON));
      Assert.Throws<IndexOutOfRangeException>(() => SoundPlayer.PlaySe(SoundConstants.SE_NAMES.Length));
      Assert.Throws<IndexOutOfRangeException>(() => SoundPlayer.PlayBgm(SoundConstants.BGM_NAMES.Length));
    }
  }

  [Fact]
  public void TheSameBgmKeepsPlayingAndSeSourcesRunOutAtEight() {
    using (Booted()) {
      var title = Bgm.clip;
      title.length = 10;
      Engine.Run(1);
      Bgm.pitch = 2;
      SoundManager.PlayBgm(title);
      // Neither restarted nor reset.
      Assert.Equal(2, Bgm.pitch);
      Assert.True(Bgm.time > 0.5f);

      var clip = Placeholders.Blank<AudioClip>("se");
      clip.length = 1;
      var loop = SoundManager.PlaySe(clip, true);
      for (int i = 1; i < 8; i++) Assert.NotNull(SoundManager.PlaySe(clip));
      Assert.Null(SoundManager.PlaySe(clip));
      Engine.Run(1.5f);
      // The looping source is still busy; the others ended with their clip.
      Assert.True(loop.isPlaying);
      Assert.NotSame(loop, SoundManager.PlaySe(clip));
      SoundManager.StopSe(loop);
      Assert.Null(loop.clip);
    }
  }

  [Fact]
  public void FadesEndAtTheVolumeTheyStartedFromAndStopBgmCancelsThem() {
    using (Booted()) {
      var sm = SoundManager.GetInstance();
      // Each 0.02 s wait lasts two 1/60 s frames, so a 1 s fade takes about 1.7 s.
      sm.PlayBgmFadeOut(1f);
      Engine.Run(0.5f);
      Assert.InRange(Bgm.volume, 0.01f, 0.74f);
      Engine.Run(1.5f);
      Assert.Null(Bgm.clip);
      Assert.Equal(0.75f, sm.GetBgmVolume());

      var clip = Placeholders.Blank<AudioClip>("next");
      sm.playBgmFadeIn(clip, 1f, 1f);
      Engine.Run(0.5f);
      Assert.Null(Bgm.clip);
      Engine.Run(1f);
      Assert.Same(clip, Bgm.clip);
      Assert.InRange(Bgm.volume, 0.01f, 0.74f);
      Engine.Run(2f);
      Assert.Equal(0.75f, Bgm.volume);

      sm.PlayBgmFadeOut(1f);
      Engine.Run(0.5f);
      float mid = Bgm.volume;
      SoundManager.StopBgm();
      Engine.Run(1f);
      Assert.Equal(mid, sm.GetBgmVolume());
    }
  }

  [Fact]
  public void AFadeInStartedRightAfterAFadeOutPlaysItsTrack() {
    using (Booted()) {
      var sm = SoundManager.GetInstance();
      var clip = Placeholders.Blank<AudioClip>("next");
      // As at a race's goal: the fade-out ends before the fade-in's start wait does.
      sm.PlayBgmFadeOut();
      sm.playBgmFadeIn(clip);
      Engine.Run(4f);
      Assert.Same(clip, Bgm.clip);
      Assert.True(Bgm.isPlaying);
    }
  }

  [Fact]
  public void AForcedPauseOutlastsAnAppResume() {
    using (Booted()) {
      Engine.ApplicationPause(true);
      Assert.False(Bgm.isPlaying);
      Assert.True(Bgm.mute);
      Engine.ApplicationPause(false);
      Assert.True(Bgm.isPlaying);
      Assert.False(Bgm.mute);

      SoundManager.Pause();
      Engine.ApplicationPause(true);
      Engine.ApplicationPause(false);
      Assert.False(Bgm.isPlaying);
      SoundManager.Resume();
      Assert.True(Bgm.isPlaying);
    }
  }
}
