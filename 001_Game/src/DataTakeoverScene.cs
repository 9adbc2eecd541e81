using UnityEngine;
using DataTakeover;

/// <summary>
/// A menu scene. Awake starts the takeover controller with a callback that returns to the previous
/// scene, and the ticker message is removed on activation. GetIsOnAcitvate reports whether this
/// scene is the active one, which the takeover screens' escape handlers check.
/// </summary>
public class DataTakeoverScene : BaseMenuScene
{
    [SerializeField]
    private DataTakeoverController dataTakeoverController;

    private void Awake()
    {
        dataTakeoverController.Run(() =>
        {
            GoBackScene(false);
        });
    }

    public override void OnActivate()
    {
        base.OnActivate();
        TickerController.RemoveTickerMessage();
    }

    public bool GetIsOnAcitvate()
    {
        return SceneController.GetActiveBaseScene() == this ? true : false;
    }
}
