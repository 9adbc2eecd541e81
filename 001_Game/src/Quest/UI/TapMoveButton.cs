/*
 * Arranges three stacked buttons, first, last and easy. Each Set…Active method brings one button
 * on top and enables only its Button component. Awake records each button's starting local
 * position, and those methods restore or swap positions from these values, so Awake must run
 * first. SetLastActive falls back to SetEasyActive when the last button's object is inactive, and
 * SetEasyActive falls back to SetFirstActive. The visibility setters recount hidden buttons and
 * disable all three Button components when two or more are hidden, while the three coroutines play
 * a press animation and wait out its length.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;

namespace Quest.UI
{
    public class TapMoveButton : MonoBehaviour
    {
        /// <summary>
        /// スタート位置・1つ目
        /// </summary>
        [SerializeField]
        private Button firstButton;

        /// <summary>
        /// スタート位置・最後
        /// </summary>
        [SerializeField]
        private Button lastButton;

        /// <summary>
        /// スタート位置・3つ目
        /// </summary>
        [SerializeField]
        private Button easyButton;

        /// <summary>
        /// スタート状態
        /// </summary>
        private Vector3 startFirstLocalPosition;
        /// <summary>
        /// Start positions recorded in Awake; the Set…Active methods move buttons only between
        /// these points.
        /// </summary>
        private Vector3 startLastLocalPosition;
        private Vector3 startEasyLocalPosition;

        /// <summary>
        /// 2つ以上ボタンがない場合trueのフラグ
        /// </summary>
        private bool isAllButtonDisabled = false;
        /// <summary>
        /// 2つ以上ボタンがない場合trueのフラグを返却する
        /// </summary>
        public bool IsAllButtonDisabled
        {
            get
            {
                return this.isAllButtonDisabled;
            }
        }

        /// <summary>
        /// lastButtonが最終場所に配置され操作可能となる
        /// </summary>
        public bool SetLastActive()
        {
            // Applies only when the last button's object is active. First and last trade start
            // positions, easy returns to its own, and last is moved to the end of the sibling list
            // so it draws above first.
            if (lastButton.gameObject.activeSelf == true)
            {
                firstButton.transform.localPosition = startLastLocalPosition;
                lastButton.transform.localPosition = startFirstLocalPosition;
                easyButton.transform.localPosition = startEasyLocalPosition;
                firstButton.transform.SetAsLastSibling();
                lastButton.transform.SetAsLastSibling();

                // Only the Button components change; the GameObjects stay active.
                firstButton.enabled = false;
                lastButton.enabled = true;
                easyButton.enabled = false;

                return true;
            }
            else
            {
                // Falls back down the chain; false is returned even when the easy button ends up
                // chosen.
                this.SetEasyActive();
            }
            return false;
        }

        /// <summary>
        /// firstButtonが最終場所に配置され操作可能となる
        /// </summary>
        public void SetFirstActive()
        {
            // Every button goes back to its start position and first is drawn on top; this method
            // does not check whether first's object is active.
            firstButton.transform.localPosition = startFirstLocalPosition;
            lastButton.transform.localPosition = startLastLocalPosition;
            easyButton.transform.localPosition = startEasyLocalPosition;
            firstButton.transform.SetAsLastSibling();

            firstButton.enabled = true;
            lastButton.enabled = false;
            easyButton.enabled = false;
        }

        /// <summary>
        /// easyButtonが最終場所に配置され操作可能となる
        /// </summary>
        public bool SetEasyActive()
        {
            if (easyButton.gameObject.activeSelf == true)
            {
                // Positions are reset as in SetFirstActive, and easy is moved last so it draws
                // above first.
                firstButton.transform.localPosition = startFirstLocalPosition;
                lastButton.transform.localPosition = startLastLocalPosition;
                easyButton.transform.localPosition = startEasyLocalPosition;
                firstButton.transform.SetAsLastSibling();
                easyButton.transform.SetAsLastSibling();

                firstButton.enabled = false;
                lastButton.enabled = false;
                easyButton.enabled = true;

                return true;
            }
            else
            {
                this.SetFirstActive();
            }
            return false;
        }

        /// <summary>
        /// firstButtonを押下したときのアニメーション
        /// </summary>
        public IEnumerator firstButtonAnimation()
        {
            // アニメーション始点
            var firstAnimation = firstButton.GetComponent<Animator>();
            // Restarts ButtonPressed from time 0 on layer 0, then waits for the clip length looked
            // up by name, so a caller yielding on this coroutine resumes after the press finishes.
            firstAnimation.Play("ButtonPressed", 0, 0.0f);
            float time = AnimationUtil.GetAnimationLength(firstAnimation.runtimeAnimatorController, "ButtonPressed");
            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// lastButtonを押下したときのアニメーション
        /// </summary>
        public IEnumerator lastButtonAnimation()
        {
            var lastAnimation = lastButton.GetComponent<Animator>();
            // Same as firstButtonAnimation, for the last button.
            lastAnimation.Play("ButtonPressed", 0, 0.0f);
            float time = AnimationUtil.GetAnimationLength(lastAnimation.runtimeAnimatorController, "ButtonPressed");
            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// easyButtonを押下したときのアニメーション
        /// </summary>
        public IEnumerator easyButtonAnimation()
        {
            var easyAnimation = easyButton.GetComponent<Animator>();
            // Same as firstButtonAnimation, for the easy button.
            easyAnimation.Play("ButtonPressed", 0, 0.0f);
            float time = AnimationUtil.GetAnimationLength(easyAnimation.runtimeAnimatorController, "ButtonPressed");
            yield return new WaitForSeconds(time);
        }


        /// <summary>
        /// 最後のボタンの表示非表示設定
        /// </summary>
        /// <param name="value">表示非表示判定</param>
        public void SetLastButtonActive(bool value)
        {
            // Each visibility change recounts the hidden buttons.
            lastButton.gameObject.SetActive(value);
            this.SetButtonEnabled();
        }

        /// <summary>
        /// 1つ目のボタンの表示非表示設定
        /// </summary>
        /// <param name="value">表示非表示判定</param>
        public void SetFirstButtonActive(bool value)
        {
            firstButton.gameObject.SetActive(value);
            this.SetButtonEnabled();
        }

        /// <summary>
        /// 3つ目のボタンの表示非表示設定
        /// </summary>
        /// <param name="value">表示非表示判定</param>
        public void SetEasyButtonActive(bool value)
        {
            easyButton.gameObject.SetActive(value);
            this.SetButtonEnabled();
        }

        /// <summary>
        /// すべてのボタンのenabled判定.
        /// 非表示のボタンが2つ以上の場合、有効化しない
        /// </summary>
        private void SetButtonEnabled()
        {
            // activeCount counts buttons whose object is inactive.
            int activeCount = 0;

            if (!easyButton.gameObject.activeSelf)
            {
                activeCount++;
            }
            if (!firstButton.gameObject.activeSelf)
            {
                activeCount++;
            }
            if (!lastButton.gameObject.activeSelf)
            {
                activeCount++;
            }

            // Two or more hidden, e.g. easy and last both inactive, disables every Button
            // component. With one or none hidden, the flag clears but the components are left as
            // they were.
            if (activeCount >= 2)
            {
                firstButton.enabled = false;
                lastButton.enabled = false;
                easyButton.enabled = false;
                this.isAllButtonDisabled = true;
            }
            else
            {
                this.isAllButtonDisabled = false;
            }
        }

        // Use this for initialization
        void Awake()
        {
            // スタート時のボタン位置確保
            startFirstLocalPosition = this.firstButton.transform.localPosition;
            startLastLocalPosition = this.lastButton.transform.localPosition;
            startEasyLocalPosition = this.easyButton.transform.localPosition;
        }

    }
}
