/*
 * Turns screen-wide pointer events from ScreenEventSystem into race input: vertical drags change
 * lane, and presses and releases are passed to the game controller. Listeners are added in Awake
 * and removed in OnDestroy. Any point that lands on a UI element is ignored, so buttons do not
 * also steer. The RaceScene is read from the root of this object's hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Base.Ui;


namespace Race.Ui
{
public class TouchArea : MonoBehaviour
{
    private RaceScene gameScene;



    private ScreenEventSystem screenEventSystem;

    void Awake()
    {
        this.gameScene  = transform.root.GetComponent<RaceScene>();
        screenEventSystem = ScreenEventSystem.GetInstance();
        screenEventSystem.onBeginDrag.AddListener(OnBeginDrag);
        screenEventSystem.onPointerDown.AddListener(OnPointerDown);
        screenEventSystem.onPointerUp.AddListener(OnPointerUp);
    }
    void OnDestroy(){
        screenEventSystem.onBeginDrag.RemoveListener(OnBeginDrag);
        screenEventSystem.onPointerDown.RemoveListener(OnPointerDown);
        screenEventSystem.onPointerUp.RemoveListener(OnPointerUp);
    }

    private void OnBeginDrag(ScreenEventSystem.PointerEventData eventData)
    {
        // While GetCanStart is true, a drag passes only during the tutorial flick animation.
        // Otherwise it is dropped when the isTouchLaneChange save setting is on or when it starts
        // over UI.
        if (this.gameScene.RaceScenario.GetCanStart())
        {
            if (Tutorial.TutorialScreen.Instance.GetIsFlickAnimation() == false)
            {   return;
            }
        }
        else
        {
            if (SaveData.GetInstance().isTouchLaneChange)
            {   return;
            }
            if (IsHitUi(eventData.position))
            {   return;
            }
        }
        
        // A drag with no vertical movement gives no direction. Otherwise only the sign of delta.y
        // counts: a positive value passes 1 and a negative value passes -1.
        if (Mathf.Approximately(eventData.delta.y, 0))
        {   return;
        }

        var dir = eventData.delta.y > 0 ? 1 : -1;
        this.gameScene.gameController.ChangeLane(dir, true);
    }



    private void OnPointerDown(ScreenEventSystem.PointerEventData eventData)
    {
        if (IsHitUi(eventData.position))
        {   return;
        }
        this.gameScene.gameController.OnPointerDown(eventData.position);
    }



    private void OnPointerUp(ScreenEventSystem.PointerEventData eventData)
    {
        if (IsHitUi(eventData.position))
        {   return;
        }
        this.gameScene.gameController.OnPointerUp(eventData.position);
    }



    /// <summary>
    /// Raycasts the position through the shared EventSystem and returns true when any hit object
    /// has a UIBehaviour component, which covers uGUI elements. No hits gives false.
    /// </summary>
    public static bool IsHitUi(Vector3 position)
    {
        var eventSystem = SingleEventSystem.GetInstance();
        PointerEventData pointerEventData = new PointerEventData(eventSystem);
        pointerEventData.position = position;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        eventSystem.RaycastAll(pointerEventData, raycastResults);

        foreach (var v in raycastResults)
        {
            if (v.gameObject.GetComponent<UIBehaviour>() != null)
            {   
                return true;   
            }
        }
        return false;
    }
}
}
