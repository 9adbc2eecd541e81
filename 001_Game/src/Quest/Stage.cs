/*
 * Drives one stage marker on the quest map. The owner picks a display state with SetNotClear,
 * SetClear, SetNormal or SetNewMark, which set the marks, the plate and the button's interactivity
 * and tint the stage number. Earned medals are recorded with SetMissionMedal, which also dims the
 * unearned ones. A tap plays the press animation, clears the new markers and asks the quest
 * controller to open the race confirmation for this stage.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Sound;

namespace Quest
{
    public class Stage : MonoBehaviour
    {
        [SerializeField]
        private string stageName;

        [SerializeField]
        private int stageId;

        [SerializeField]
        private GameObject newMark;

        [SerializeField]
        private GameObject clearMark;

        [SerializeField]
        private GameObject completeMark;

        [SerializeField]
        private QuestController questController;

        [SerializeField]
        private Button marker;

        [SerializeField]
        private GameObject plate;

        [SerializeField]
        private Image gold;

        [SerializeField]
        private Image silver;

        [SerializeField]
        private Image copper;

        [SerializeField]
        private Text stageNumber;

        [SerializeField]
        private Road nextRoad;

        [SerializeField]
        private Animator newPointAnime;

        [SerializeField]
        private Animator stageButtonAnim;

        /// <summary>
        /// Caches the stage number's color as set in the scene, captured on the first state change,
        /// so states can darken it and later restore it without the darkening compounding.
        /// </summary>
        private bool isSetInitStageColor = false;
        private Color initStageColor;

        public string StageName
        {
            get
            {
                return stageName;
            }

            set
            {
                stageName = value;
            }
        }

        public int StageId
        {
            get
            {
                return stageId;
            }

            set
            {
                stageId = value;
            }
        }

		private bool canPlay;

		public bool CanPlay {
			get{ 
				return canPlay; 
			}
			set{ 
				canPlay = value;
			}
		}

		private int number;

		public int Number {
			get{ 
				return number; 
			}
			set{ 
				number = value;
			}
		}
        
        public GameObject NewMark
        {
            get
            {
                return newMark;
            }
        }
        
        public void OnClick()
        {
            SoundPlayer.PlaySe( SoundConstants.SE_BUTTON );
            stageButtonAnim.Play("ButtonPressed", 0, 0f);
			newMark.SetActive (false);
            newPointAnime.gameObject.SetActive(false);
            questController.OpenRaceConfimation(this, true);
        }

        /// <summary>
        /// Medal flags, written only by SetMissionMedal and read by GetIsComplete and the Is
        /// properties.
        /// </summary>
        private bool isGold = false;
        private bool isSilver = false;
        private bool isCopper = false;

        public bool IsGold
        {
            get
            {
                return isGold;
            }
        }

        public bool IsSilver
        {
            get
            {
                return isSilver;
            }
        }

        public bool IsCopper
        {
            get
            {
                return isCopper;
            }
        }

        public Road NextRoad
        {
            get
            {
                return nextRoad;
            }
        }

        /// <summary>
        /// True in every state except after SetNotClear, which is the only state method that
        /// disables the marker.
        /// </summary>
        public bool GetIsSelection()
        {
            return (marker.interactable);
        }

        /// <summary>
        /// Locked look: the marker is disabled, all marks and the plate are hidden, and the stage
        /// number is shown at half the brightness of its original color.
        /// </summary>
        public void SetNotClear()
        {
            marker.interactable = false;
            clearMark.SetActive(false);
            completeMark.SetActive(false);
            newMark.SetActive(false);
            plate.SetActive(false);
            SetInitStageColor();
            stageNumber.color = SetDarkness(initStageColor);
            newPointAnime.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the complete mark instead of the clear mark when all three medals are held, so
        /// SetMissionMedal must run first for the right mark to appear. In the tutorial the plate
        /// stays hidden.
        /// </summary>
        public void SetClear(bool isTutorial = false)
        {
            marker.interactable = true;
            if (GetIsComplete())
            {
                completeMark.SetActive(true);
                clearMark.SetActive(false);
            }
            else
            {
                completeMark.SetActive(false);
                clearMark.SetActive(true);
            }
            newMark.SetActive(false);
            plate.SetActive(!isTutorial);
            SetInitStageColor();
            stageNumber.color = initStageColor;
            newPointAnime.gameObject.SetActive(false);
        }

        /// <summary>
        /// Playable but with no marks shown; the original number color is restored, and the medal
        /// state is left unchanged.
        /// </summary>
        public void SetNormal(bool isTutorial = false)
        {
            marker.interactable = true;
            clearMark.SetActive(false);
            completeMark.SetActive(false);
            newMark.SetActive(false);
            plate.SetActive(!isTutorial);
            SetInitStageColor();
            stageNumber.color = initStageColor;
            newPointAnime.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets all three medals to unearned and dims them, then starts the new-point animation.
        /// </summary>
        public void SetNewMark(bool isTutorial = false)
        {
            marker.interactable = true;
            clearMark.SetActive(false);
            completeMark.SetActive(false);
            newMark.SetActive(true);
            plate.SetActive(!isTutorial);
            SetInitStageColor();
            stageNumber.color = initStageColor;
            SetMissionMedal(false, false, false);
            newPointAnime.gameObject.SetActive(true);
            newPointAnime.Play("NewPoint");
        }

        public void SetMissionMedal(bool isGold, bool isSilver, bool isCopper)
        {
            this.isGold = isGold;
            this.isSilver = isSilver;
            this.isCopper = isCopper;

            if (isGold)
            {
                this.gold.color = Color.white;
            }
            else
            {
                this.gold.color = SetDarkness(Color.white);
            }

            if (isSilver)
            {
                this.silver.color = Color.white;
            }
            else
            {
                this.silver.color = SetDarkness(Color.white);
            }

            if (isCopper)
            {
                this.copper.color = Color.white;
            }
            else
            {
                this.copper.color = SetDarkness(Color.white);
            }
        }

        public bool GetIsComplete()
        {
            if (isGold && isSilver && isCopper)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Halves red, green and blue and keeps alpha, so white becomes (0.5, 0.5, 0.5, 1).
        /// </summary>
        private Color SetDarkness(Color color)
        {
            Color setColor = color;
            setColor.r = color.r * 0.5f;
            setColor.g = color.g * 0.5f;
            setColor.b = color.b * 0.5f;
            return setColor;
        }

        /// <summary>
        /// Only the first call records the color, because a later call could read a color already
        /// darkened by SetNotClear.
        /// </summary>
        private void SetInitStageColor()
        {
            if (!isSetInitStageColor)
            {
                initStageColor = stageNumber.color;
                isSetInitStageColor = true;
            }
        }
    }
}
