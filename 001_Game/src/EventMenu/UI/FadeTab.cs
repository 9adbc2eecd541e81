/*
 * Switches between tabbed panels behind a fade. A click blocks input through TutorialScreen, plays
 * a button sound and starts a fade-in. Once the fade-in reports back, the clicked entry's panel
 * objects are shown and its button is locked, while every other entry is hidden and unlocked. A
 * fade-out then starts, and its completion lifts the block.
 */
using EventMenu.UI;
using Quest.UI;
using System;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace EventMenu.UI
{
    public class FadeTab : MonoBehaviour
    {
        [SerializeField]
        private Fade fade = null;

        [SerializeField]
        private Info[] infos;

        [SerializeField]
        private AnimationCurve animationCurve = null;

        [SerializeField]
        private float duration = 0.5f;

        public void OnClick(Button activeButton)
        {
            //ボタン連打防止用のイベントブロッカー
            TutorialScreen.Instance.SetBlock(true);

        	Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);

            if (infos == null)
            {
                return;
            }

            // The panel swap runs inside the SetFadeIn callback, and the fade-out is started only
            // from there, so the swap stays hidden behind the fade and both fades run one after
            // the other with the same curve and duration.
            fade.SetFadeIn(animationCurve, duration, () =>
            {
                for (var i = 0; i < infos.Length; i++)
                {
                    // Entries without a button are skipped entirely, so their dialog, canvas and
                    // background keep whatever state they had.
                    if (infos[i].button != null)
                    {
                        if (infos[i].button == activeButton)
                        {
                            infos[i].button.interactable = false;
                            // Every non-null button needs a SwitchingImage component, because the
                            // lookup result is used without a check; the chosen tab's image is set
                            // off and all others on.
                            infos[i].button.GetComponent<SwitchingImage>().SetIsOn(false);
                            if (infos[i].dialog != null)
                            {
                                infos[i].dialog.SetActive(true);
                            }
                            if (infos[i].canvas != null)
                            {
                                infos[i].canvas.enabled = true;
                            }
                            if (infos[i].background != null)
                            {
                                infos[i].background.SetActive(true);
                            }
                        }
                        else
                        {
                            infos[i].button.interactable = true;
                            infos[i].button.GetComponent<SwitchingImage>().SetIsOn(true);
                            if (infos[i].dialog != null)
                            {
                                infos[i].dialog.SetActive(false);
                            }
                            if (infos[i].canvas != null)
                            {
                                infos[i].canvas.enabled = false;
                            }
                            if (infos[i].background != null)
                            {
                                infos[i].background.SetActive(false);
                            }
                        }
                    }
                }

                fade.SetFadeOut(animationCurve, duration, () =>
                {
                    //ボタン連打時用を防止のイベントブロッカーを解く
                    TutorialScreen.Instance.SetBlock(false);
                });
            });
        }

        /// <summary>
        /// One tab: the button that selects it and the objects shown only while it is selected; any
        /// of the three display fields may be left empty.
        /// </summary>
        [Serializable]
        public class Info
        {
            public Button button;
            public GameObject dialog;
            public GameObject background;
            public Canvas canvas;
        }
    }
}
