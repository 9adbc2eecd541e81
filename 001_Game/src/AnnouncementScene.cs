/*
 * Announcement screen where the OK button and the escape key both record a tutorial step and then
 * move to the home scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Base;
using Base.Ui;
using Game;
using Game.Core;
using Game.Core.Net;
using Game.Core.Data;
using Game.Util;

public class AnnouncementScene : BaseGameScene, IEscapeHandler {

    [SerializeField]
    private Announcement.BannerController bannerController;

    public void OnClickOk() {
        Tutorial.TutorialScreen.Instance.AddStep(null, true);
        ChangeScene(Constants.SCENE_HOME, false, false);
    }
    public bool OnEscape() {
        OnClickOk();
        return true;
    }
}
