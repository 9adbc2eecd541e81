/*
 * Moves a character from one stage of an Area to another, one adjacent pair of stages (a leg) at a
 * time, following a road's waypoints when the leg has one and a straight line otherwise.
 * StartWalking sets up the first leg and enters Move; Update turns elapsed time into rate,
 * measured in legs with each leg taking duration seconds, and advances nowStageIndex and
 * nowPointIndex as rate passes each segment's goalRate. InitRoad measures a road so its segments
 * share the leg's time in proportion to their length, and SetPosition interpolates inside the
 * current segment. After the last leg the character snaps to the end stage, waits waitTime in
 * Wait, then runs endAction.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Quest;

namespace Quest
{
    /// <summary>
    /// キャラクターが歩くアニメーションを制御するクラス。
    /// nowStageIndex, nowPointIndexは再度検索できるかもしれない
    /// </summary>
    public class CharacterWalk : MonoBehaviour
    {
        /// <summary>
        /// 状態
        /// </summary>
        public enum State
        {
            /// <summary>
            /// None is both the initial state and the state after endAction; Update does nothing in
            /// it.
            /// </summary>
            None,   //停止中
            Move,   //移動
            Wait    //待機
        }

        /// <summary>
        /// 歩く時間
        /// </summary>
        [SerializeField]
        private float duration = 0.3f;

        /// <summary>
        /// 画面中央への到着後、待機する時間
        /// </summary>
        [SerializeField]
        private float waitTime = 0.5f;

        /// <summary>
        /// エリア
        /// </summary>
        private Area area = null;

        /// <summary>
        /// スポットからスポットまで歩かせる時
        /// </summary>
        private Stage startStage = null;

        /// <summary>
        /// スポットからスポットまで歩かせる時
        /// </summary>
        private Stage endStage = null;

        /// <summary>
        /// 終わったらやるアクション
        /// </summary>
        private System.Action endAction = null;

        /// <summary>
        /// 歩き始めた時間
        /// </summary>
        private float startTime = 0f;

        /// <summary>
        /// 状態
        /// </summary>
        private State state = State.None;

        /// <summary>
        /// 歩く距離
        /// </summary>
        private float distance = 0f;

        /// <summary>
        /// いくつのスポットを歩くか(ゴール - スタート)
        /// </summary>
        private int allStageNumber = 0;

        /// <summary>
        /// 歩く向き
        /// </summary>
        private int sign = 0;

        /// <summary>
        /// ゴール割合見直し用(そのまま動かないとばけちゃう)
        /// </summary>
        private float startRate = 0f;

        /// <summary>
        /// ゴール割合(allStageNumber単位)
        /// </summary>
        private float goalRate = 0f;

        /// <summary>
        /// スポットのインデックス
        /// </summary>
        private int nowStageIndex = 0;

        /// <summary>
        /// 道のポイントのインデックス
        /// </summary>
        private int nowPointIndex = 0;

        /// <summary>
        /// 道のポイントの最大値
        /// </summary>
        private int maxPointIndex = 0;

        /// <summary>
        /// キャラクター
        /// </summary>
        private SkeletonGraphic skeletonGraphics = null;

        /// <summary>
        /// キャラクターのスケールX
        /// </summary>
        private float characterScaleX = 0f;

        /// <summary>
        /// 歩き始める
        /// </summary>
        /// <param name="area">エリア</param>
        /// <param name="startStage">歩きはじめる(発つ)スポット</param>
        /// <param name="endStage">終点のスポット</param>
        /// <param name="endAction">終わったらやるアクション</param>
        public void StartWalking(Area area, Stage startStage, Stage endStage, System.Action endAction)
        {
            //同じ場所なら終わり
            if (startStage.Number == endStage.Number)
            {
                // Same stage: endAction runs at once and no animation or state change happens.
                if (endAction != null)
                {
                    endAction();
                }
                return;
            }

            //歩く
            skeletonGraphics = GetComponentInChildren<SkeletonGraphic>();
            // The dash loop plays for the whole walk and is replaced by stay on arrival.
            skeletonGraphics.AnimationState.ClearTracks();
            skeletonGraphics.AnimationState.SetAnimation(0, "dash", true);

            // Read from this object's transform; on arrival it is written to the skeleton's x
            // scale.
            characterScaleX = transform.localScale.x;

            //始まり
            this.area = area;
            this.startStage = startStage;
            this.endStage = endStage;
            this.endAction = endAction;

            //初期化
            nowStageIndex = 0;
            // Progress fields are reset so the first leg's startRate begins at 0.
            nowPointIndex = 0;
            maxPointIndex = 0;
            startRate = 0f;
            goalRate = 0f;

            // Example: start 2 and end 5 give allStageNumber 3 and sign 1, so the move lasts 3 ×
            // duration (0.9 s at the default) before the wait.
            int startStageNumber = startStage.Number;
            int endStageNumber = endStage.Number;

            //いくつ歩くか
            allStageNumber = Mathf.Abs(endStageNumber - startStageNumber);

            //進む向き
            sign = startStageNumber < endStageNumber ? 1 : -1;

            // Stage numbers are 1-based and Stages is 0-based, hence the -1; the first leg's goal
            // is the neighbour in the walking direction.
            Stage originStage = area.Stages[startStageNumber - 1];
            Stage goalStage = area.Stages[startStageNumber - 1 + sign];

            //道の取得
            Road road = sign > 0 ? originStage.NextRoad : goalStage.NextRoad;
            // A road is read from the lower-numbered stage's NextRoad, so walking backwards takes
            // it from the goal stage. With no road the whole first leg is one straight segment
            // ending at rate 1.
            if (road == null)
            {
                goalRate = 1f;
            }
            else
            {
                InitRoad(road, originStage, goalStage);
            }

            // Time origin for rate; it does not move during the walk, so a long frame makes the
            // character jump ahead instead of slowing down.
            startTime = Time.time;
            state = State.Move;
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            switch (state)
            {
                case State.Move:

                    // rate counts legs: 0 at the start, 1 after duration seconds, allStageNumber
                    // at the end, however long each leg is on screen.
                    float rate = (Time.time - startTime) / duration;

                    //最大値超えたので
                    if (rate >= allStageNumber)
                    {
                        // Snaps exactly onto the end stage and starts the wait timer.
                        transform.position = area.Stages[endStage.Number - 1].transform.position;

                        skeletonGraphics.AnimationState.SetAnimation(0, "stay", true);

                        Vector3 skeletonScale = skeletonGraphics.transform.localScale;
                        skeletonScale.x = characterScaleX;
                        skeletonGraphics.transform.localScale = skeletonScale;

                        startTime = Time.time;
                        state = State.Wait;
                    }
                    else
                    {
                        int startNumber = startStage.Number;
                        int endNumber = endStage.Number;

                        // Passing goalRate means the current segment is finished; otherwise the
                        // same segment keeps being interpolated.
                        if (rate >= goalRate)
                        {
                            //道次第
                            if (nowPointIndex >= maxPointIndex)
                            {
                                // nowPointIndex runs from 0 to maxPointIndex (origin to first
                                // point, between points, last point to goal); past the last one
                                // the next leg begins. Roadless legs have maxPointIndex 0, so they
                                // always advance here.
                                nowStageIndex++;
                                nowPointIndex = 0;
                            }
                            else
                            {
                                nowPointIndex++;
                            }

                            // Steps through segments and legs until it finds the one containing
                            // rate, so a long frame that skips several segments still lands on the
                            // right one.
                            for (int i = nowStageIndex; i < allStageNumber; ++i)
                            {
                                if (i != nowStageIndex)
                                {
                                    nowPointIndex = 0;
                                }
                                nowStageIndex = i;

                                // Same 1-based indexing as in StartWalking, stepping i legs in the
                                // walking direction.
                                Stage originStage = area.Stages[startNumber - 1 + i * sign];
                                Stage goalStage = area.Stages[startNumber - 1 + (i + 1) * sign];

                                Road road = sign > 0 ? originStage.NextRoad : goalStage.NextRoad;
                                if (road == null)
                                {
                                    // Roadless leg: one segment spanning rate nowStageIndex to
                                    // nowStageIndex + 1.
                                    maxPointIndex = 0;
                                    startRate = goalRate;
                                    goalRate = nowStageIndex + 1;

                                    if (rate < goalRate)
                                    {
                                        SetPosition(rate);
                                        return;
                                    }

                                    continue;
                                }

                                // InitRoad runs only when entering a leg at its first segment; it
                                // sets goalRate for segment 0, which the j == 0 pass below leaves
                                // untouched.
                                if (nowPointIndex == 0)
                                {
                                    InitRoad(road, originStage, goalStage);
                                }

                                Vector2 subVec = Vector2.zero;
                                // j goes up to and including Points.Length, the final segment into
                                // the goal stage.
                                for (int j = nowPointIndex; j <= road.Points.Length; ++j)
                                {
                                    //ゴール割合
                                    nowPointIndex = j;

                                    //ベクトルの差を取る
                                    if (sign > 0)
                                    {
                                        // Only middle segments need a vector here; segment 0 was
                                        // measured by InitRoad and the last segment's end is fixed
                                        // to the leg boundary.
                                        if (j != 0 && j != road.Points.Length)
                                        {
                                            subVec.x = road.Points[j].transform.position.x - road.Points[j - 1].transform.position.x;
                                            subVec.y = road.Points[j].transform.position.y - road.Points[j - 1].transform.position.y;
                                        }
                                    }
                                    else
                                    {
                                        // Walking backwards the points are used from last to
                                        // first: segment j runs from Points[Length - j] to
                                        // Points[Length - j - 1].
                                        int index = road.Points.Length - j;

                                        if (j != 0 && j != road.Points.Length)
                                        {
                                            subVec.x = road.Points[index - 1].transform.position.x - road.Points[index].transform.position.x;
                                            subVec.y = road.Points[index - 1].transform.position.y - road.Points[index].transform.position.y;
                                        }
                                    }

                                    //終着の場所
                                    if (j == road.Points.Length)
                                    {
                                        // The last segment ends exactly on the whole leg number
                                        // instead of a sum of fractions, so small float errors do
                                        // not build up across legs.
                                        startRate = goalRate;
                                        goalRate = nowStageIndex + 1;
                                    }
                                    //始まりの場所
                                    else if (j != 0)
                                    {
                                        startRate = goalRate;
                                        // Example: segment lengths 30, 40 and 30 give distance
                                        // 100, so for a leg starting at rate 0 the goalRates are
                                        // 0.3, 0.7, then 1.
                                        goalRate = subVec.magnitude / distance + startRate;
                                    }

                                    if (rate < goalRate)
                                    {
                                        SetPosition(rate);
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            SetPosition(rate);
                        }
                    }
                    break;
                case State.Wait:

                    //待機終わり
                    if (Time.time - startTime >= waitTime)
                    {
                        // endAction runs after the state is already None, so it may start another
                        // walk.
                        startTime = 0f;
                        state = State.None;

                        if (endAction != null)
                        {
                            endAction();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 道を初期化する
        /// </summary>
        private void InitRoad(Road road, Stage originStage, Stage goalStage)
        {
            //始まりと終着からの距離
            float originDistance = 0f;
            // Sums the lengths of the Points.Length + 1 segments of the leg in walking order and
            // keeps the first segment's length for its goalRate.
            distance = 0f;

            for (int i = 0; i <= road.Points.Length; ++i)
            {
                Vector2 subVec;
                if (sign > 0)
                {
                    //始まり
                    if (i == 0)
                    {
                        subVec.x = road.Points[i].transform.position.x - originStage.transform.position.x;
                        subVec.y = road.Points[i].transform.position.y - originStage.transform.position.y;
                        originDistance = subVec.magnitude;

                        distance += originDistance;
                    }
                    //終点
                    else if (i == road.Points.Length)
                    {
                        subVec.x = goalStage.transform.position.x - road.Points[i - 1].transform.position.x;
                        subVec.y = goalStage.transform.position.y - road.Points[i - 1].transform.position.y;

                        distance += subVec.magnitude;
                    }
                    else
                    {
                        subVec.x = road.Points[i].transform.position.x - road.Points[i - 1].transform.position.x;
                        subVec.y = road.Points[i].transform.position.y - road.Points[i - 1].transform.position.y;

                        distance += subVec.magnitude;
                    }
                }
                else
                {
                    // The backward walk mirrors the forward case with index = Length - i, starting
                    // from the last point.
                    int index = road.Points.Length - i;

                    if (i == 0)
                    {
                        subVec.x = road.Points[index - 1].transform.position.x - originStage.transform.position.x;
                        subVec.y = road.Points[index - 1].transform.position.y - originStage.transform.position.y;
                        originDistance = subVec.magnitude;

                        distance += originDistance;
                    }
                    else if (i == road.Points.Length)
                    {
                        subVec.x = goalStage.transform.position.x - road.Points[index].transform.position.x;
                        subVec.y = goalStage.transform.position.y - road.Points[index].transform.position.y;

                        distance += subVec.magnitude;
                    }
                    else
                    {
                        subVec.x = road.Points[index - 1].transform.position.x - road.Points[index].transform.position.x;
                        subVec.y = road.Points[index - 1].transform.position.y - road.Points[index].transform.position.y;

                        distance += subVec.magnitude;
                    }
                }
            }

            // maxPointIndex is the index of the final segment into the goal stage.
            maxPointIndex = road.Points.Length;

            // The first segment's share starts where the previous leg ended, at its goalRate.
            startRate = goalRate;
            goalRate = originDistance / distance + startRate;
        }

        /// <summary>
        /// 位置設定
        /// </summary>
        private void SetPosition(float rate)
        {
            // Rebuilds the current leg and segment endpoints from nowStageIndex and nowPointIndex,
            // the same way Update chose them.
            int startNumber = startStage.Number;

            Stage originStage = area.Stages[startNumber - 1 + nowStageIndex * sign];
            Stage goalStage = area.Stages[startNumber - 1 + (nowStageIndex + 1) * sign];

            //道の取得
            Road road = sign > 0 ? originStage.NextRoad : goalStage.NextRoad;

            //始点終点の座標
            Vector3 origin = Vector3.zero;
            Vector3 goal = Vector3.zero;

            //道がないなら
            if (road == null)
            {
                origin = originStage.transform.position;
                goal = goalStage.transform.position;
            }
            else
            {
                //道があるなら
                if (sign > 0)
                {
                    if (nowPointIndex == 0)
                    {
                        origin = originStage.transform.position;
                        goal = road.Points[nowPointIndex].transform.position;
                    }
                    else if (nowPointIndex == road.Points.Length)
                    {
                        origin = road.Points[nowPointIndex - 1].transform.position;
                        goal = goalStage.transform.position;
                    }
                    else
                    {
                        origin = road.Points[nowPointIndex - 1].transform.position;
                        goal = road.Points[nowPointIndex].transform.position;
                    }
                }
                else
                {
                    // Mirrors the backward indexing used in Update and InitRoad.
                    int index = maxPointIndex - nowPointIndex;
                    if (nowPointIndex == 0)
                    {
                        origin = originStage.transform.position;
                        goal = road.Points[index - 1].transform.position;
                    }
                    else if (nowPointIndex == road.Points.Length)
                    {
                        origin = road.Points[index].transform.position;
                        goal = goalStage.transform.position;
                    }
                    else
                    {
                        origin = road.Points[index].transform.position;
                        goal = road.Points[index - 1].transform.position;
                    }
                }
            }

            //始点終点の割合
            float subRate = (rate - startRate) / (goalRate - startRate);

            Vector3 skeletonScale = skeletonGraphics.transform.localScale;

            //位置設定
            Vector3 currentPos = transform.position;
            // subRate maps rate into 0..1 within the current segment; for example rate 0.5 in a
            // segment from 0.3 to 0.7 gives 0.5. Only x and y are interpolated; z is kept.
            currentPos.x = Mathf.Lerp(origin.x, goal.x, subRate);
            currentPos.y = Mathf.Lerp(origin.y, goal.y, subRate);
            transform.position = currentPos;

            // Faces right (positive scale) when moving right or straight vertically, and left
            // otherwise.
            skeletonScale.x = origin.x <= goal.x ? Mathf.Abs(skeletonScale.x) : -Mathf.Abs(skeletonScale.x);

            skeletonGraphics.transform.localScale = skeletonScale;
        }
    }
}
