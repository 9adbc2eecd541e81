/*
 * Shows the icon of the character chosen for training. On the close button or escape it hides
 * itself and cancels the farm scene's selection.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game.Core.Net;
using Base.Ui;
using Game.Util;
using Game.Sound;
using Tutorial;

namespace Farm
{
	// 育成用UI

	public class SelectedCharacter : MonoBehaviour,IEscapeHandler
	{
		[SerializeField] FarmScene farmScene;
        [SerializeField] Image characterImage;

        // Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
		}

		public void SetSelectCharacter(FarmScene.SelectCharacterInfo info)
		{
            // A team selection wins: when teamData is set, the character at teamOrder in that team
            // is shown and characterData is not used.
            if(info.teamData != null)
			{
                SetCharacter(info.teamData.characterList[info.teamOrder]);
            }
            else{
                SetCharacter(info.characterData);
            }
		}

        void SetCharacter(CharacterData data)
        {
            gameObject.SetActive(true);
            characterImage.sprite = FarmScene.GetCharacterIcon(data.GetAppearanceId());
        }

		public void OnClckClose()
        {
            gameObject.SetActive(false);
            farmScene.CanselSelectCharacter();
        }

        public bool OnEscape()
        {
            // Escape acts only on the front home screen with no farm window or sort window open;
            // otherwise it returns false without closing.
            if (!HomeScene.GetInstance().IsActiveAndFront())
            {
                return false; // ホーム画面でなければ無効.
            }

            if (farmScene.isOpen())
                return false;

            if (farmScene.IsSortWindowAcitve())
                return false;

            OnClckClose();
            return true;
        }
	}
}
