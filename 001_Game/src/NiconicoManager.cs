/*
 * Links the game UI to the NicoNico live-broadcast service. Setup runs from Start and hides the
 * broadcast icons. When the service is enabled, it also subscribes to the service's publishing and
 * view events and sizes the camera preview to the screen. The menu methods open the portal, the
 * publish view or the publish menu. The publishing events switch the on-air and off-air icons and
 * record the program's end date on start. On stop, they choose the end dialog by comparing that
 * date with server time, while Update pulses the icons' alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;

using Game.Core.Net;
using Replay;

using Base.Util;

public class NiconicoManager : MonoBehaviour
{
    [SerializeField]
    private string LiveDefaultTitle;
    [SerializeField]
    private string LiveDefaultDetail;
    [SerializeField]
    private List<string> LiveDefaultTag = new List<string>();
    [SerializeField]
    private List<string> WatchPickUp = new List<string>();
    [SerializeField]
    private Button NiconicoLiveMenu;
    [SerializeField]
    private NicoNicoLiveEndDialog NiconicoLiveEndDialog;
    [SerializeField]
    private float cameraHeight;
    [SerializeField]
    private float cameraWidth;
    [SerializeField]
    private float cameraPosY;
    [SerializeField]
    private float cameraPosX;
    [SerializeField]
    private Image onAirIcon;
    [SerializeField]
    private Image offAirIcon;
    [SerializeField]
    private float iconAlphaStep = -0.02f;

    private float iconAlpha;

    private DateTime endLiveTime;

    void Start() { Setup(); }

    /// <summary>
    /// Alpha moves by iconAlphaStep each frame, and the step's sign flips at 0 and 1, so at the
    /// default 0.02 one fade takes 50 frames.
    /// </summary>
    void Update()
    {
        iconAlpha += iconAlphaStep;
        if (iconAlpha < 0f)
        {
            iconAlpha = 0f;
            iconAlphaStep *= -1f;
        }
        else if (iconAlpha > 1f)
        {
            iconAlpha = 1f;
            iconAlphaStep *= -1f;
        }

        Color color = onAirIcon.color;
        color.a = iconAlpha;
        onAirIcon.color = color;

        color = offAirIcon.color;
        color.a = iconAlpha;
        offAirIcon.color = color;
    }

    public void Setup()
    {
        iconAlpha = 1f;
        onAirIcon.gameObject.SetActive(false);
        offAirIcon.gameObject.SetActive(false);

        if (NicoNico.SharedInstance.IsEnabled)
        {
            // Preview size and position are authored for 1280×720 and scaled per axis; on
            // 1920×1080, a cameraWidth of 320 becomes 480.
            float baseWidth = 1280f;
            float baseHeight = 720f;
            float scaleX = Screen.width / baseWidth;
            float scaleY = Screen.height / baseHeight;

            NicoNico.SharedInstance.ReadyForPublishing += OnReadyForPublishing;
            NicoNico.SharedInstance.StoppedPublishing += OnStopForPublishing;
            NicoNico.SharedInstance.StartedPublishing += OnStartedForPublishing;
            NicoNico.SharedInstance.PausedPublishing += OnPauseForPublishing;
            NicoNico.SharedInstance.WillOpenView += OnWillOpenView;
            NicoNico.SharedInstance.WillCloseView += OnWillCloseView;
            NicoNico.SharedInstance.ClosedView += OnClosedView;

            NicoNico.SharedInstance.Camera.PreviewWidth = cameraWidth * scaleX;
            NicoNico.SharedInstance.Camera.PreviewHeight = cameraHeight * scaleY;
            NicoNico.SharedInstance.Camera.PreviewPositionX = cameraPosX * scaleX;
            NicoNico.SharedInstance.Camera.PreviewPositionY = cameraPosY * scaleY;
        }

        NiconicoLiveEndDialog.gameObject.SetActive(false);
    }

    public void OpenLiveMenu()
    {
        NicoNico.SharedInstance.ShowPublishMenu();
    }

    public void OpenNiconicoMenu()
    {
        if (ServerSettings.type == ServerSettings.Type.QA1)
        {
            // On the QA1 server, fixed literal strings replace the inspector title, detail and
            // tags, and an empty pick-up list is passed as null.
            List<string> pickUp = WatchPickUp;
            List<string> tags = new List<string>();
            tags.Add("なにか");
            NicoNico.SharedInstance.ShowPortalView(pickUp.Count > 0 ? pickUp : null, "なにか", "なにか", tags);
        }
        else
        {
            List<string> pickUp = WatchPickUp;
            NicoNico.SharedInstance.ShowPortalView(pickUp.Count > 0 ? pickUp : null, LiveDefaultTitle, LiveDefaultDetail, LiveDefaultTag);
        }
    }

    public void OpenNiconicoLiveSettingMenu()
    {
        if (ServerSettings.type == ServerSettings.Type.QA1)
        {
            List<string> tags = new List<string>();
            tags.Add("なにか");
            // When ShowPublishView returns false, the publish menu opens instead.
            if (!NicoNico.SharedInstance.ShowPublishView("なにか", "なにか", tags))
            {
                OpenLiveMenu();
            }
        }
        else
        {
            if (!NicoNico.SharedInstance.ShowPublishView(LiveDefaultTitle, LiveDefaultDetail, LiveDefaultTag))
            {
                OpenLiveMenu();
            }
        }
    }

    public void OnReadyForPublishing(NicoNicoPublisher publisher)
    {
        // Publishing starts as soon as the service reports it is ready.
        publisher.StartPublishing();
    }

    public void OnStopForPublishing()
    {
        NiconicoLiveMenu.gameObject.SetActive(false);

        long now = TimeUtil.GetUnixTime(ServerDateTime.Now);
        long end = TimeUtil.GetUnixTime(endLiveTime);
        // If the end date has been reached, setUp gets 2 for a premium user and 1 otherwise;
        // stopping before the end date gives 0.
        if (end <= now)
        {
            if (NicoNico.SharedInstance.CurrentUser.IsPremium)
            {
                NiconicoLiveEndDialog.setUp(2);
            }
            else
            {
                NiconicoLiveEndDialog.setUp(1);
            }
        }
        else
        {
            NiconicoLiveEndDialog.setUp(0);
        }

        NiconicoLiveEndDialog.gameObject.SetActive(true);
        onAirIcon.gameObject.SetActive(false);
        offAirIcon.gameObject.SetActive(false);
    }

    public void OnStartedForPublishing()
    {
        NiconicoLiveMenu.gameObject.SetActive(true);
        onAirIcon.gameObject.SetActive(true);
        offAirIcon.gameObject.SetActive(false);
        // This end date is what OnStopForPublishing compares against server time.
        endLiveTime = NicoNico.SharedInstance.Publisher.PublishProgram.EndDate;
    }

    public void OnPauseForPublishing()
    {
        onAirIcon.gameObject.SetActive(false);
        offAirIcon.gameObject.SetActive(true);
    }

    private void OnWillOpenView()
    {
        // Game sound is paused while the service's view is open and is resumed as the view starts
        // to close.
        SoundManager.Pause();
    }

    private void OnWillCloseView()
    {
        SoundManager.Resume();
    }

    private void OnClosedView()
    {
        // Time scale is forced back to 1 after the view closes, whatever it was before.
        Time.timeScale = 1f;
    }
}
