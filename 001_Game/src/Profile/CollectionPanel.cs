/*
 * Builds the profile's collection panel and plays the new-pennant effects. RequestCollection first
 * waits for ProfileContext's response. For another player's profile it uses the collections
 * embedded in that response; for the player's own it fetches them with CollectionConnection. It
 * then sorts the entries, preloads their pennant images, creates the first miFirstLoad buttons and
 * starts the effect queue. Completed but unread entries are shown one at a time through GetEffect,
 * where onClickGetEffect marks the current one read and opens the next. addLoad later creates the
 * remaining buttons and grows the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Core.Net;

namespace Profile
{
    public class CollectionPanel : MonoBehaviour
    {
        [SerializeField]
        private CollectionButton collectionButtonPrefab = null;
        [SerializeField]
        private GridLayoutGroup layoutGroup = null;
        [SerializeField]
        private DetailDialog detailDialog = null;
        [SerializeField]
        private Text getNumText = null;
        [SerializeField]
        private GameObject loadNext=null;
        [SerializeField]
        private GameObject values = null;
        [SerializeField]
        private float defaultHeight;
        [SerializeField]
        private UnityEngine.UI.ScrollRect scrollView;
        [SerializeField]
        private GetEffect getEffect;

        /// <summary>
        /// Number of buttons RequestCollection creates; addLoad creates the rest starting from this
        /// index.
        /// </summary>
        private int miFirstLoad = 3;

        private int miGetNum;
        private AssetLoader loader;

        private Game.Core.Net.CollectionResponse.MemberCollection[] allData;

        /// <summary>
        /// Starts true and is set false when RequestCollection ends, whether by success or failure,
        /// so isGetCollection reports true until then.
        /// </summary>
        bool isLoaded = true;
        public bool isGetCollection()
        {
            if (isLoaded)
            {
                return true;
            }
            if (newGetList.Count > 0)
            {
                return true;
            }
            return false;
        }

        //NEW表示したやつを既読にしていく処理
        private List<GetEffect.NewEffectData> newGetList = new List<GetEffect.NewEffectData>();

        private bool mbConnectNow = false;
        /// <summary>
        /// Index into newGetList of the effect being shown; the queue is finished once it reaches
        /// the list's count.
        /// </summary>
        private int miViewNewGet=0;

        public IEnumerator RequestCollection()
        {
            bool isFriend = false;
            getEffect.gameObject.SetActive(false);
            miGetNum = 0;
            miViewNewGet = 0;
            newGetList.Clear();

            CommonMenuScene.UpdateHomeButton();
            CommonMenuScene.UpdateShopButton();

            while (ProfileContext.GetInstance().response == null)
            {
                yield return null;
            }

            // A profile id different from the logged-in player's means another player's profile,
            // whose collections come with the profile response and get no read handling.
            if(ProfileContext.GetInstance().response.profile.id != UserData.GetPlayerData().id)
            {
                isFriend = true;
            }



            var response = default(Game.Core.Net.CollectionResponse.MemberCollection[]);
            if (isFriend)
            {
                response = ProfileContext.GetInstance().response.member_collections;
            }
            else
            {
                var con = new CollectionConnection();
                // Own profile: polls the connection each frame; on error the panel is left as it
                // was and only isLoaded is cleared.
                con.Connect(true);
                while (!con.isDone)
                {
                    yield return null;
                }
                if (!string.IsNullOrEmpty(con.error))
                {
                    isLoaded = false;
                    yield break;
                }

                response = con.GetResponse().member_collections;
            }

            if (response == null)
            {
                isLoaded = false;
                yield break;
            }

            int num = miFirstLoad;
            int ListNum = response.Length;
            if (ListNum > 1)
            {
                // Orders entries by the numeric value of sort; int.Parse throws if any sort value
                // is not a whole number.
                response = response.OrderBy((n) => { return int.Parse(n.sort); }).ToArray();
            }

            loader = new AssetLoader();
            // Queues every entry's pennant image and loads them in one batch before any button is
            // created, and counts the completed entries for the counter text.
            for (int i = 0; i < ListNum; ++i)
            {
                loader.AddCollectionPennantRequest(response[i].image_path);
                if (int.Parse(response[i].flg_done) == 1)
                {
                    ++miGetNum;
                }
            }
            yield return StartCoroutine(loader.Load());
            if (!isFriend)
            {
                for (int i = 0; i < ListNum; ++i)
                {
                    // Completed but not yet read entries become the effect queue; the flags are
                    // compared as the strings "0" and "1" here.
                    if (response[i].flg_read == "0" && response[i].flg_done == "1")
                    {
                        GetEffect.NewEffectData data = new GetEffect.NewEffectData();
                        data.name = response[i].name;
                        data.imagePath = response[i].image_path;
                        data.collectionID = response[i].collection_id;
                        newGetList.Add(data);
                    }
                }
            }

            if (newGetList.Count > 0)
            {
                CommonMenuScene.UpdateHomeButton();
                CommonMenuScene.UpdateShopButton();
            }


            if (isFriend)
            {
                for (int i = 0; i < ListNum; ++i)
                {
                    // Clearing flg_new on another player's records hides the NEW mark on their
                    // buttons.
                    response[i].flg_new = "0";
                }
            }

            // Creates at most miFirstLoad buttons; e.g. 2 entries create 2, while 10 entries
            // create 3 and leave 7 for addLoad.
            if (num > ListNum)
            {
                num = ListNum;
            }

            // クリア.
            var buttons = new List<CollectionButton>(GetComponentsInChildren<CollectionButton>());
            // Existing buttons are destroyed so that a repeated request doesn't stack a second
            // set.
            buttons.ForEach((c) => { Destroy(c.gameObject); });

            for (int i = 0; i < num; ++i)
            {
                var obj = Utility.CreateGameObject<CollectionButton>(collectionButtonPrefab.gameObject, layoutGroup.transform);
                // Ids are 1-based; OnClickCollection turns them back into indices into allData.
                obj.Setup(i + 1, response[i], OnClickCollection);
            }
            yield return null;

            allData = response;
            getNumText.text =""+miGetNum + "/" + ListNum;

            loadNext.gameObject.SetActive(true);

            Vector2 sizePanel = GetComponent<RectTransform>().sizeDelta ;
            sizePanel.y = defaultHeight;
            // Resets the panel to its collapsed height, which addLoad later grows.
            GetComponent<RectTransform>().sizeDelta = sizePanel;

            mbConnectNow = false;
            isLoaded = false;

            openGetEffect();

            if( ProfileScene.getInstance() != null)
            {
                ProfileScene.getInstance().VisibleReturnButton();
            }
        }

        private void openGetEffect()
        {
            // Does nothing until GetEffect reports the previous animation has ended. Once the
            // queue is used up it is cleared, so it no longer keeps isGetCollection or
            // IsOpenEffect true.
            if (getEffect.getEnd())
            {
                if (newGetList.Count > miViewNewGet)
                {
                    getEffect.Open(newGetList[miViewNewGet]);
                }
                else
                {
                    newGetList.Clear();

                    CommonMenuScene.UpdateHomeButton();
                    CommonMenuScene.UpdateShopButton();

                    getEffect.gameObject.SetActive(false);
                }
            }
        }

        public bool IsOpenEffect()
        {
            return (newGetList.Count > miViewNewGet);
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void onClickGetEffect()
        {
            if (!mbConnectNow)
            {
                mbConnectNow = true;
                StartCoroutine(StartRequestRead());
            }
        }

        public IEnumerator StartRequestRead()
        {
            yield return StartCoroutine(RequestRead());
        }

        public IEnumerator RequestRead()
        {
            // Marks the effect currently shown as read, then after a one-second wait advances to
            // the next one.
            var con = new CollectionReadConnection(newGetList[miViewNewGet].collectionID);
            con.Connect(true);
            while (!con.isDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(con.error))
            {
                // On failure the index is not advanced and mbConnectNow is not cleared, so
                // onClickGetEffect starts no further request.
                BaseSystem.HandlingException();
                yield break;
            }

            yield return new WaitForSeconds(1.0f);

            // 演出開始
            miViewNewGet++;
            openGetEffect();
            mbConnectNow = false;
       }

        public IEnumerator Setup()
        {
            yield return StartCoroutine(RequestCollection());
        }

        public void OnClickCollection(int id)
        {
            // Needs RequestCollection to have stored allData; id is the 1-based value given to the
            // button.
            detailDialog.Open(allData[id - 1]);
        }
        public void OnClickNext()
        {
            StartCoroutine(addLoad());
        }
        public IEnumerator addLoad()
        {
            // loadNext is hidden first, and only RequestCollection shows it again.
            loadNext.gameObject.SetActive(false);

            //途中で枠が伸びるとスクロールがえらいことになるので先にスクロールを停止
            scrollView.vertical = false;
            scrollView.inertia = false;

            int num = allData.Length;
            float pos = scrollView.verticalNormalizedPosition;
            // Creates every entry from miFirstLoad on; with 3 or fewer entries nothing is added.
            for (int i = miFirstLoad; i < num; ++i)
            {
                var obj = Utility.CreateGameObject<CollectionButton>(collectionButtonPrefab.gameObject, layoutGroup.transform);
                obj.Setup(i + 1, this.allData[i], OnClickCollection);
            }
            yield return null;

            Vector2 sizePanel = GetComponent<RectTransform>().sizeDelta;
            Vector2 sizeValues = values.GetComponent<RectTransform>().sizeDelta;

            // Grows the panel by the height of values less half a button's height; e.g. values 900
            // and a 200-high button add 800.
            sizePanel.y += (sizeValues.y - ( collectionButtonPrefab.gameObject.GetComponent<RectTransform>().sizeDelta.y / 2.0f) );
            GetComponent<RectTransform>().sizeDelta = sizePanel;

            yield return null;

            GetComponent<UnityEngine.UI.LayoutElement>().preferredHeight = sizePanel.y;
            scrollView.verticalNormalizedPosition = scrollView.verticalNormalizedPosition + pos;

            scrollView.inertia = true;
            scrollView.vertical = true;

        }
    }
}
