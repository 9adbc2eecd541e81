/*
 * Shows a player's name plate in multiplayer races and plays the slipstream fire effect beside it.
 * Init sizes the background to the name, shifts the fire effect to match and colours arena teams.
 * SetSlipStreamEffect then drives a Spine start, loop and end sequence, chaining the animations
 * through AnimationState.Complete handlers that remove themselves once they fire.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

namespace Race
{
    /// <summary>
    /// PlayerNameTag
    /// </summary>
    public class PlayerNameTag : MonoBehaviour
    {
        /// <summary> 名前の背景 </summary>
        [SerializeField]
        private Image nameBg;
        /// <summary> プレイヤー名 </summary>
        [SerializeField]
        private Text nameText;
        /// <summary> 赤チームの色 </summary>
        [SerializeField]
        private Color redTeamColor;
        /// <summary> 青チームの色 </summary>
        [SerializeField]
        private Color blueTeamColor;
        [SerializeField]
        private SkeletonGraphic fireEffect;
        [SerializeField]
        private SkeletonDataAsset redFire;
        [SerializeField]
        private SkeletonDataAsset blueFire;

        private RaceData raceData;

        /// <summary>
        /// 背景の横幅の最大値.
        /// </summary>
        private const float bgWidthMax = 2.5f;

        /// <summary>
        /// 背景の横幅のマージン(プレイヤー名の横の長さを基準に足す).
        /// </summary>
        private const float bgWidthMargin = 0.9f;

        /// <summary>
        /// Whether a slipstream is currently shown; the start completion handler reads it to decide
        /// whether to loop.
        /// </summary>
        private bool isSlipStream;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="playerName">プレイヤー名</param>
        /// <param name="playerId">プレイヤーID</param>
        public void Init(string playerName, int playerId)
        {
            raceData = UserData.GetRaceData();
            nameText.text = playerName;
            bool isMulti = raceData.IsMulti();
            // Outside multiplayer the name plate is hidden, and Init stops right after hiding the
            // fire effect.
            nameBg.gameObject.SetActive(isMulti);
            nameText.gameObject.SetActive(isMulti);

            if (fireEffect != null)
            {
                fireEffect.gameObject.SetActive(false);
            }

            if (!isMulti) return;

            // Background width is the name's preferred width divided by 100, plus the margin,
            // capped at 2.5; a preferred width of 120 gives 2.1. The fire effect then moves right
            // by half the unused width, (2.5 - 2.1) / 2 = 0.2.
            float size = (nameText.preferredWidth / 100) + bgWidthMargin;
            nameBg.rectTransform.sizeDelta = new Vector2(Mathf.Min(bgWidthMax, size), nameBg.rectTransform.sizeDelta.y);
            if (fireEffect != null)
            {
                Utility.SetLocalPositionX(fireEffect.transform,
                    fireEffect.transform.localPosition.x + (bgWidthMax - nameBg.rectTransform.sizeDelta.x) / 2);
            }

            // アリーナはプレイヤー名の色を変えます
            if (raceData.IsArena())
            {
                // In arena races, player ids up to 2 get the red team colour and higher ids get
                // blue.
                nameBg.color = playerId <= 2 ? redTeamColor : blueTeamColor;
                nameText.color = Color.white;
            }
            isSlipStream = false;
        }

        public void SetSlipStreamEffect(SlipStreamEffect.State state)
        {
            //既に何もしない状態と
            //これから何もしない状態なら
            //なにもしない
            if (!isSlipStream && state == SlipStreamEffect.State.NONE) return;

            //効果エフェクトのステートを変更
            isSlipStream = (state != SlipStreamEffect.State.NONE);

            //エフェクトを表示
            fireEffect.gameObject.SetActive(true);

            //効果終了したら
            if (!isSlipStream)
            {
                //終了アニメーション開始し
                fireEffect.AnimationState.SetAnimation(0, "end", false);
                // Swapping the handlers stops a pending start completion from switching to the
                // loop once the end animation has begun.
                fireEffect.AnimationState.Complete -= OnCompleteStartAnimation;
                fireEffect.AnimationState.Complete += OnCompleteEndAnimation;
                return;
            }
            //そうでなければチームに応じてエフェクトを変える
            SkeletonDataAsset fireAsset = (state == SlipStreamEffect.State.RED) ? redFire : blueFire;
            // The skeleton is rebuilt only when the team asset changes.
            if (fireEffect.skeletonDataAsset != fireAsset)
            {
                fireEffect.skeletonDataAsset = fireAsset;
                fireEffect.Initialize(true);
            }
            //スタートアニメーション開始
            fireEffect.AnimationState.SetAnimation(0, "start", false);
            // The start completion handler switches to the looping animation. The end handler is
            // removed so that a late end completion cannot hide the effect.
            fireEffect.AnimationState.Complete += OnCompleteStartAnimation;
            fireEffect.AnimationState.Complete -= OnCompleteEndAnimation;
        }

        private void OnCompleteStartAnimation(Spine.TrackEntry trackEntry)
        {
            fireEffect.AnimationState.Complete -= OnCompleteStartAnimation;
            // The handler unsubscribes first, then loops only if the slipstream is still on.
            if (!isSlipStream) return;
            fireEffect.AnimationState.SetAnimation(0, "roop", true);
            return;
        }

        private void OnCompleteEndAnimation(Spine.TrackEntry trackEntry)
        {
            fireEffect.AnimationState.Complete -= OnCompleteEndAnimation;
            //表示非表示
            fireEffect.gameObject.SetActive(false);
            return;
        }
    }
}
