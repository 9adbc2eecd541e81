/*
 * Stages and animates the selected team's characters as they move between an island and a ship on
 * the race menu. Setup records the ship's start x, finds the ship slots, then spawns each team
 * member under a characterParents entry. Each member is placed either on the offshore ship or to
 * the left of its island spot. FromHome runs the characters onto the island, FromRace sails the
 * ship in and jumps them ashore, and TakeShip jumps them aboard and sails away. While they cross,
 * charactersRoot is moved between islandParent and shipParent and rescaled.
 */
using Game;
using Game.Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RaceMenu
{
    public class IslandCharacterController : MonoBehaviour
    {
        /// <summary>
        /// RunTo and FromHome take START_MOVE_DISTANCE / RUN_SPEED seconds: 850 / 2000 = 0.425 s.
        /// </summary>
        private static readonly float RUN_SPEED = 2000f;
        private static readonly float START_MOVE_DISTANCE = 850f;

        private static readonly Vector3 ISLAND_SCALE = new Vector3(1.1f, 1.1f, 1f);
        private static readonly Vector3 SHIP_SCALE = new Vector3(0.8f, 0.8f, 1f);

        private static readonly string JUMP_CLIP_NAME = "IslandCharacterJump";

        private static readonly float SHIP_MOVE_DISTANCE = 1600f;

        private static readonly float SHIP_MOVE_TIME = 0.5f;

        [SerializeField] private List<Transform> islandPositions;

        /// <summary>
        /// Filled by SetupShip with the ship's Position1 to Position3 children, and indexed by
        /// character slot in SetupPosition and TakeShip.
        /// </summary>
        private List<Transform> shipPositions = new List<Transform>();

        [SerializeField] private List<Transform> characterParents;

        [SerializeField] private Transform charactersRoot;

        [SerializeField] private Transform islandParent;

        private Transform shipParent;

        private Transform ship;

        [SerializeField] private RuntimeAnimatorController animationController;

        private RaceMenuScene raceMenuScene;

        private float jumpTime;

        /// <summary>
        /// The ship's x at Setup time. MoveShip sails back to this value on return and to this
        /// value plus SHIP_MOVE_DISTANCE when leaving.
        /// </summary>
        private float shipStartX;

        // Use this for initialization
        private void Start()
        {
            raceMenuScene = GetComponent<RaceMenuScene>();
            jumpTime = Base.Util.AnimationUtil.GetAnimationLength(animationController, JUMP_CLIP_NAME);
        }

        // Update is called once per frame
        private void Update()
        {
        }

        public void Setup(bool isFromRace, Transform ship)
        {
            this.ship = ship;
            // SetupShip must come first, because SetupCharacters reads shipParent and, through
            // SetupPosition, shipPositions.
            SetupShip(isFromRace);
            SetupCharacters(isFromRace);
        }

        private void SetupCharacters(bool isFromRace)
        {
            foreach (var cp in characterParents)
            {
                foreach (var c in cp.GetComponentsInChildren<Farm.DetailCharacter>())
                {
                    // Removes the characters from an earlier Setup, so each slot holds only the
                    // newly spawned one.
                    UnityEngine.Object.Destroy(c.gameObject);
                }
            }
            var team = PlayerData.GetSelectTeamData();
            var lst = team.characterList;
            SetCharacterRootParent(isFromRace ? shipParent : islandParent);
            charactersRoot.localScale = isFromRace ? SHIP_SCALE : ISLAND_SCALE;
            // Needs characterParents to be at least as long as the team's character list; member i
            // goes to slot i.
            for (var i = 0; i < lst.Count; i++)
            {
                var cdata = lst[i];
                var parent = characterParents[i];
                var obj = Utility.CreateGameObject(raceMenuScene.GetUiCharacterPrefab(cdata.GetAppearanceId()),
                    parent);
                obj.AddComponent<Farm.DetailCharacter>();
                // Each spawned character gets its own Animator with the shared controller, which
                // Jump then drives by clip name.
                obj.AddComponent<Animator>().runtimeAnimatorController = animationController;
                SetupPosition(i, isFromRace);
            }
        }

        private void SetupShip(bool isFromRace)
        {
            shipStartX = ship.position.x;
            // Coming from a race, the ship is first placed SHIP_MOVE_DISTANCE (1600) right of its
            // start, so FromRace can sail it back in to shipStartX.
            ship.transform.SetPosition(shipStartX + (isFromRace ? SHIP_MOVE_DISTANCE : 0));
            shipParent = ship.transform.Find("ShipPosition");
            for (var i = 0; i < 3; i++)
            {
                shipPositions.Add(shipParent.transform.Find("Position" + (i + 1)));
            }
        }

        private void SetupPosition(int index, bool isFromRace)
        {
            var tr = characterParents[index].transform;
            if (isFromRace)
            {
                var pos = shipPositions[index].position;
                tr.SetPosition(pos.x, pos.y);
            }
            else
            {
                var pos2 = islandPositions[index].position;
                // From home, each character starts 850 units left of its island spot, which is the
                // distance RunTo covers.
                tr.SetPosition(pos2.x - START_MOVE_DISTANCE, pos2.y);
            }
            // Characters on the ship face left (negative x scale); characters starting from home
            // face right.
            SetDirection(tr, isFromRace);
        }

        public IEnumerator FromHome()
        {
            var time = START_MOVE_DISTANCE / RUN_SPEED;
            SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);
            for (var i = 0; i < 3; i++)
            {
                // The three runs start in parallel, and this method waits out their shared
                // duration rather than waiting on each coroutine.
                StartCoroutine(RunTo(characterParents[i], islandPositions[i].localPosition));
            }
            yield return new WaitForSeconds(time);
        }

        public IEnumerator FromRace()
        {
            yield return StartCoroutine(GetOffShip());
            yield return new WaitForSeconds(0.3f);
            foreach (var t in characterParents)
            {
                // Called without isLeft, SetDirection makes the x scale positive, so the
                // characters face right again once ashore.
                SetDirection(t);
            }
        }

        private IEnumerator RunTo(Transform t, Vector3 to)
        {
            var c = t.GetComponentInChildren<Farm.DetailCharacter>();
            if (c == null) yield break;
            c.SetAnimation(global::Character.AnimationType.DASH);
            var v0 = t.localPosition;
            var time = START_MOVE_DISTANCE / RUN_SPEED;
            var t0 = Time.timeSinceLevelLoad;
            // dt is the elapsed time as a fraction of the run, so 0.2125 s in gives dt = 0.5,
            // halfway. The loop exits once dt passes 1, and the line after it snaps the character
            // to the target.
            for (var dt = 0f; dt <= 1f; dt = (Time.timeSinceLevelLoad - t0) / time)
            {
                var v = Vector3.Lerp(v0, to, dt);
                t.SetLocalPosition(v.x, v.y);
                yield return null;
            }
            t.SetLocalPosition(to.x, to.y);
            c.SetAnimation(global::Character.AnimationType.STAY);
        }

        private void SetDirection(Transform t, bool isLeft = false)
        {
            t.SetLocalScaleX(Mathf.Abs(t.localScale.x) * (isLeft ? -1 : 1));
        }

        public IEnumerator TakeShip()
        {
            for (var i = 0; i < 3; i++)
            {
                StartCoroutine(Jump(characterParents[i]));
                StartCoroutine(MoveToShip(characterParents[i], shipPositions[i].position, jumpTime));
            }
            // Jump and move run together for jumpTime, and the ship departs only after that wait.
            yield return new WaitForSeconds(jumpTime);
            yield return StartCoroutine(MoveShip(shipStartX + SHIP_MOVE_DISTANCE));
        }

        public IEnumerator GetOffShip()
        {
            yield return StartCoroutine(MoveShip(shipStartX));
            for (var i = 0; i < 3; i++)
            {
                // Reverse jumps play the same clip backwards while MoveFromShip carries each
                // character to its island spot.
                StartCoroutine(Jump(characterParents[i], true));
                StartCoroutine(MoveFromShip(characterParents[i], islandPositions[i].position, jumpTime));
            }
            yield return new WaitForSeconds(jumpTime);
        }

        private IEnumerator Jump(Transform t, bool isReverse = false)
        {
            var c = t.GetComponentInChildren<Farm.DetailCharacter>();
            if (c == null) yield break;
            SoundPlayer.PlaySe(SoundConstants.SE_RACE_LAST_JUMP);
            c.SetAnimation(global::Character.AnimationType.SKILL);
            c.SetActiveShadow(false);
            var animator = c.GetComponent<Animator>();
            // A Speed of -1 combined with a start time of 1 plays the jump clip from its end back
            // to its start.
            animator.SetFloat("Speed", isReverse ? -1 : 1);
            animator.Play(JUMP_CLIP_NAME, 0, isReverse ? 1 : 0);
            yield return new WaitForSeconds(jumpTime);
            c.SetAnimation(global::Character.AnimationType.STAY);
        }

        private IEnumerator MoveToShip(Transform t, Vector3 to, float time)
        {
            var v0 = t.position;
            var t0 = Time.timeSinceLevelLoad;
            for (var dt = 0f; dt <= 1f; dt = (Time.timeSinceLevelLoad - t0) / time)
            {
                // Past the halfway point the root moves under shipParent; SetCharacterRootParent
                // ignores the repeat calls on later frames.
                if (dt > 0.5f)
                {
                    SetCharacterRootParent(shipParent);
                }
                // The scale shrinks from 1.1 to 0.8, so at dt = 0.5 it is 0.95. Each running move
                // coroutine writes this same root scale.
                charactersRoot.localScale = Vector3.Lerp(ISLAND_SCALE, SHIP_SCALE, dt);
                var v = Vector3.Lerp(v0, to, dt);
                t.SetPosition(v.x, v.y);
                yield return null;
            }
            t.SetPosition(to.x, to.y);
        }

        private IEnumerator MoveFromShip(Transform t, Vector3 to, float time)
        {
            var v0 = t.position;
            var t0 = Time.timeSinceLevelLoad;
            for (var dt = 0f; dt <= 1f; dt = (Time.timeSinceLevelLoad - t0) / time)
            {
                if (dt > 0.5f)
                {
                    SetCharacterRootParent(islandParent);
                }
                charactersRoot.localScale = Vector3.Lerp(SHIP_SCALE, ISLAND_SCALE, dt);
                var v = Vector3.Lerp(v0, to, dt);
                t.SetPosition(v.x, v.y);
                yield return null;
            }
            t.SetPosition(to.x, to.y);
        }

        private void SetCharacterRootParent(Transform p)
        {
            // Returning early keeps the root from snapping back to the parent's origin on every
            // frame while it is already attached.
            if (charactersRoot.parent == p)
            {
                return;
            }
            charactersRoot.SetParent(p);
            charactersRoot.localPosition = Vector3.zero;
        }

        private IEnumerator MoveShip(float to)
        {
            var t0 = Time.timeSinceLevelLoad;
            var x0 = ship.position.x;
            // The sound plays through the whole 0.5 s move and is stopped when the ship arrives.
            var source = SoundPlayer.PlaySe(SoundConstants.SE_GIMMICK_04, true);
            for (var dt = 0f; dt <= 1f; dt = (Time.timeSinceLevelLoad - t0) / SHIP_MOVE_TIME)
            {
                ship.SetPosition(Mathf.Lerp(x0, to, dt));
                yield return null;
            }
            SoundManager.StopSe(source);
            // Snaps the ship exactly to the target, because the last lerp frame may stop short of
            // dt = 1.
            ship.SetPosition(to);
        }
    }
}
