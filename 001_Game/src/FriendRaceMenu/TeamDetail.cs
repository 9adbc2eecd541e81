using UnityEngine;
using Quest;

namespace FriendRaceMenu
{
    /// <summary>
    /// Shows the team confirmation dialog with a fixed cost of 1000. A null second argument is
    /// passed to SetDialog.
    /// </summary>
    public class TeamDetail : MonoBehaviour
    {

        /// <summary>
        /// スタミナ判定ダイアログ
        /// </summary>
        [SerializeField]
        private RaceRunCheck raceRunCheck;

        /// <summary>
        /// ユニットが足りない場合等のダイアログ
        /// </summary>
        [SerializeField]
        private TeamConfirmation teamConfirmation;

        private TeamConfirmation.Info teamConfirmationInfo = new TeamConfirmation.Info();

        /// <summary>
        /// 初期化
        /// </summary>
        public void setUp()
        {
            teamConfirmationInfo.costNumber = 1000;

            teamConfirmation.SetDialog(teamConfirmationInfo, null);       // チーム説明表示(必要キャラ数不足の為)
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
