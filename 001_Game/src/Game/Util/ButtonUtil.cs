/*
 * Triggers a UI button from code, as a tap would, and returns whether anything was triggered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.Util {
    public static class ButtonUtil {
        /// <summary>
        /// UI.Button を実行
        /// </summary>
        public static bool Click(Button button) {
            if (button == null) return false;
            if (!SingleEventSystem.IsTappable(button)) return false;

            // Buttons with listeners set in the inspector go through ButtonAnimationController
            // when it is present, otherwise onClick is invoked; failing that, an EventTrigger
            // receives down, up and click in that order.
            if (button.onClick.GetPersistentEventCount() > 0) {
                ButtonAnimationController action = button.GetComponent<ButtonAnimationController>();
                if (action != null) {
                    action.OnPointerClick(null);
                } else {
                    button.onClick.Invoke();
                }
                return true;
            }

            EventTrigger eventTrigger = button.GetComponent<EventTrigger>();
            if (eventTrigger != null) {
                eventTrigger.OnPointerDown(null);eventTrigger.OnPointerUp(null);eventTrigger.OnPointerClick(null);
                return true;
            }
            return false;
        }
    }
}
