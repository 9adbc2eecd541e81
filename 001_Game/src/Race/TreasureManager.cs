/*
 * Places treasure boxes along the lanes of a single-player race and counts the boxes the local
 * player picks up. Setup destroys earlier boxes and spawns one for each stage treasure entry,
 * recording each box's lane in a dictionary keyed by its GameObject. Hit hides a struck box. For
 * the local player it also raises the race's box count, restarts the pickup animation, adds
 * commentary and records the treasure id. GetActiveTreasureList reports only the boxes not yet
 * hidden.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Race
{
    /// <summary>
    /// Marker component that carries a spawned box's treasure id, so Hit can read the id back from
    /// the GameObject.
    /// </summary>
    public class TreasureBox : MonoBehaviour
    {
        [System.NonSerialized]
        public int id;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }

    public class TreasureManager : MonoBehaviour
    {

        [SerializeField]
        RaceController raceController;

        [SerializeField]
        GameObject TreasureRoot;

        [SerializeField]
        GameObject prefab;

        [SerializeField]
        Transform gameParent;

        [SerializeField]
        UnityEngine.UI.Text numText;

        [SerializeField]
        Spine.Unity.SkeletonGraphic treasureAnimation;

        /// <summary>
        /// Maps each spawned box to its zero-based lane index.
        /// </summary>
        Dictionary<GameObject, int> treasureList = new Dictionary<GameObject, int>();

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Setup()
        {
            // Multiplayer races hide the whole treasure root, so no boxes appear.
            if (UserData.GetRaceData().IsMulti())
            {
                TreasureRoot.SetActive(false);
                return;
            }

            // In non-single races the method returns before clearing, so boxes from an earlier
            // Setup are left in place.
            if (!raceController.IsSingle())
            {
                return;
            }

            // Destroying the old boxes first keeps a repeated Setup from duplicating them.
            foreach (var kvp in treasureList) Destroy(kvp.Key);
            treasureList.Clear();

            SetNum(UserData.GetRaceData().treasureBoxNum);
            var dic = UserData.GetRaceData().stageTreasureMaster;
            var list = dic.Values;
            foreach (var m in list)
            {
                // Master lane numbers start at 1; the index starts at 0 for the gimmickY and
                // gimmickZ arrays.
                var laneIndex = m.laneNum - 1;
                // Each unit of master position adds 1.92 to x, starting at 0.96; for example,
                // position 2 gives 0.96 + 3.84 = 4.8.
                var position = 0.96f + m.position * 1.92f;

                var go = Utility.CreateGameObject(prefab, gameParent);
                var comp = go.AddComponent<TreasureBox>();
                comp.id = m.treasureId;
                Utility.SetLocalPosition(go.transform, position, GameController.gimmickY[laneIndex], GameController.gimmickZ[laneIndex]);
                go.SetActive(true);

                treasureList.Add(go, laneIndex);
            }
        }

        public void SetNum(int num)
        {
            string numNoSymbol = num.ToString();
            // The local variable shadows the field, so the assignment below goes through
            // this.numText; for example, 3 becomes "×3".
            string numText = "×" + numNoSymbol;
            this.numText.text = numText;
        }

        public void Hit(GameObject go, bool isMine)
        {
            // The box disappears whoever hits it, but only the local player's hit is counted.
            go.SetActive(false);

            if (!isMine) return;

            SetAnimationState(true);
            Add();
            raceController.AddCommentary(CommentaryMaster.Condition.GET_TREASURE, null, CommentaryMaster.RaceType.ALL);
            // The treasure id is stored as a string in the race stats.
            UserData.GetRaceData().stat.treasureIds.Add(go.GetComponent<TreasureBox>().id.ToString());
        }

        private void Add()
        {
            UserData.GetRaceData().treasureBoxNum++;
            SetNum(UserData.GetRaceData().treasureBoxNum);
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RACE_TREASURE_COUNT);
        }

        public void SetAnimationState(bool isPlay)
        {
            // Restarts the "normal" clip on track 1 at time 0, and freeze decides whether it
            // advances or holds that first frame.
            treasureAnimation.AnimationState.SetAnimation(1, "normal", false);
            var state = treasureAnimation.AnimationState.GetCurrent(1);
            state.TrackTime = 0f;
            treasureAnimation.freeze = !isPlay;
        }

        public Dictionary<GameObject, int> GetActiveTreasureList()
        {
            // A new dictionary is built, so callers can change the result without touching
            // treasureList.
            var dic = new Dictionary<GameObject, int>();
            foreach (var info in treasureList)
            {
                // Boxes hidden by Hit are left out because they are inactive.
                if (info.Key.activeInHierarchy) dic.Add(info.Key, info.Value);
            }

            return dic;
        }
    }
}
