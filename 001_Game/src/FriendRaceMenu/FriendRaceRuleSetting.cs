/*
 * Rule setting panel for a friend race: a course is picked on a looping snap carousel and a rule
 * on a RuleBoard, and getRule packs the centred choices into a DetailParam. SetUp builds one
 * FieldData per course from the parent menu's server response, indexed 0 to n-1 in dictionary
 * order, fills the carousel nodes around the centre and shows the first course's name and colour.
 * A callback given to the carousel keeps the name label in step with its glow index. Enabling the
 * panel turns on the parent's blur and opens the help screen; disabling turns the blur off.
 */
using System.Collections.Generic;
using EventMenu;
using EventMenu.UI;
using Game.Core.Data;
using Game.Sound;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

namespace FriendRaceMenu {
	public class FriendRaceRuleSetting : MonoBehaviour
	{
		private enum MODE
		{
			MAIN_MENU,
		}

		#region UI Event

		[SerializeField]
		private FriendRaceMenu parent;

        [SerializeField]
        private Text LvCorrectText;

        [SerializeField]
        private Text RaceTypeText;

        [SerializeField]
        private int[] LvCorrectNum;

		[SerializeField]
		private ScrollRectSnap scrollController;
		[SerializeField]
		private RuleBoard ruleScrollController;

		[SerializeField]
		private Text fieldNameText;
		
		/// <summary>
		/// Tint for element icons whose bit is clear in the centred course's element mask.
		/// </summary>
		[SerializeField]
		private Color darkness = new Color( 0.5f, 0.5f, 0.5f, 1.0f );

		//"属性除外"
		[SerializeField]
		private Image[] elementIcons;

		[SerializeField]
		private FieldData paramObjectBase;

		private int miFieldElementNum;

		[SerializeField]
		private GameObject elementParent;

		private int activeListNumber;

		/// <summary>
		/// mRenderList maps carousel node index to its FieldData; mAllList maps course order index
		/// to the FieldData built for that course.
		/// </summary>
		private Dictionary< int, FieldData > mRenderList = new Dictionary<int, FieldData>();
		private Dictionary< int, FieldData > mAllList = new Dictionary<int, FieldData>();

		/// <summary>
		/// Processing in the MAIN_Start.
		/// </summary>

		public void SetUp()
		{
			elementParent.SetActive(false);

			activeListNumber = 0;
			
			mRenderList.Clear();
			mAllList.Clear();

			Dictionary<string, Game.Core.Net.FriendRaceResponse.CourseData> data = parent.getFriendRaceResponse().course;

			// The course count is passed to CreateNode as both counts and later wraps neighbour
			// indexes in CreateItem.
			maxPageNumber = data.Count;

			RectTransform[] items = this.scrollController.CreateNode(
					this.maxPageNumber, this.maxPageNumber, 
					(index,item)=> {
				    FieldData fieldData = item.GetComponent<FieldData>();
                    fieldData.Setup( mAllList[index%mAllList.Count].getData());
                    return;
                },
				(item) =>
				{
					// Refreshes the name label text and colour from the course under the
					// carousel's glow index.
					FieldDataParam bgdata = mAllList[this.scrollController.GetGlowIndex()].getData();
					
					fieldNameText.text = bgdata.mstName;
					fieldNameText.color = bgdata.col;
                    return;
                },
                0,
                0.0f
            );
			
			scrollController.setViewPageIcon(false);

			// Expects CreateNode to return at least maxNodeNumber (5) items.
			for ( int i = 0; i < maxNodeNumber ; ++i)
			{
				mRenderList.Add ( i, items[i].GetComponent<FieldData>() );
			}
			
			#region List generation process
			int cnt = 0;

			// Course keys and stage_id are read with int.Parse, which throws FormatException on
			// non-numeric text.
			foreach( string key in data.Keys )
			{
				FieldData obj = Utility.CreateGameObject( paramObjectBase.gameObject, null ).GetComponent< FieldData >();

				FieldDataParam param = new FieldDataParam();
				param.iID        = int.Parse( key );
				param.mstName    = data[ key ].name;
				param.image      = parent.courseThumbnail( key );
				// colString keeps the raw colour text for DetailParam, while col holds the parsed
				// Color used by the name label.
				param.colString  = data[ key ].color;
				param.miStageID  = int.Parse( data[ key ].stage_id );
				
				ColorUtility.TryParseHtmlString( data[ key ].color, out param.col );
				param.miElements = 0;
				
				obj.Setup( param );
				
				mAllList.Add(cnt, obj);
				cnt++;

				#endregion
			}

			#region offset calculation

			// Node (i + n/2 + 1) % n gets course (i - n/2 + count) % count; with 5 nodes and 3
			// courses, i=0 puts course 1 on node 3 and i=2 puts course 0 on node 0.
			for (int i = 0; i < items.Length; ++i)
			{
				FieldData imageData = null;
				int index;
				imageData = items[ ( i + items.Length / 2 + 1 ) % items.Length ].GetComponent<FieldData>();
				index = ( i - items.Length / 2 + mAllList.Count ) % mAllList.Count;
				imageData.Setup( mAllList[index].getData() );
			}
			#endregion
			
			// Needs at least one course; an empty response makes mAllList[0] throw
			// KeyNotFoundException.
			FieldDataParam bgData = mAllList[0].getData();
			fieldNameText.text = bgData.mstName;
			fieldNameText.color = bgData.col;
			ruleScrollController.Setup();

			SoundPlayer.PlaySe( SoundConstants.SE_POPUP01 );
		}
		
		/// <summary>
		/// Create_Processing items.
		/// </summary>
		private void CreateItem()
		{
			if( mRenderList.Count == 0            )
				return;
			
			SetActiveImageTime();

			if( activeListNumber <= 0 )
				return;
			
			// With 5 nodes this is 2, the centre node's index.
			int quarter = ( maxNodeNumber - 1 ) / 2;
			RectTransform[] items = scrollController.Items;
			int nodeNumber = scrollController.CurrentNodeNumber;
			int index;
			
			// Both loops leave index equal to nodeNumber modulo the course count, kept
			// non-negative: node 4 with 3 courses steps -1→0,1,2,0,1 giving 1; node -2 steps 0→2,1
			// giving 1.
			if( 0 <= nodeNumber )
			{
				index = -1;
				
				for( int i = 0 ; i <= nodeNumber ; i++ )
					index = (int) Mathf.Repeat(  index + 1 , mAllList.Count );
			}
			else
			{
				index = 0;
				
				for( int i = 0 ; i < -nodeNumber ; i++ )
					index = (int) Mathf.Repeat(  index - 1 , mAllList.Count );
			}
			
			int offset;
			

			offset = -1;
			
			// Nodes left of centre receive index-1, index-2 and so on, walking outward; the loop
			// below gives the centre index and the nodes to its right index+1 upward.
			for( int i = quarter - 1 ; 0 <= i ; i-- )
			{
				FieldData imageData = items[ i ].GetComponent<FieldData>();
				
				SetItem( imageData, (int)Mathf.Repeat( index + offset, mAllList.Count ) );
				
				offset--;
			}
			
			offset = 0;
			
			for( int i = quarter ; i < maxNodeNumber ; i++ )
			{
				FieldData imageData = items[ i ].GetComponent<FieldData>();
				SetItem( imageData, (int)Mathf.Repeat( index + offset, mAllList.Count ) );
				offset++;
			}
			
			
			
			int num = scrollController.GetGlowIndex();
			
			FieldDataParam bgData = mAllList[num].getData();
			items = scrollController.Items;
			
			fieldNameText.text = bgData.mstName;
			fieldNameText.color = bgData.col;
			
			// Node slots next to the centre, wrapped within the node count.
			int prev_left = (int)Mathf.Repeat( ( quarter - 1 ), maxNodeNumber );
			int prev_right= (int)Mathf.Repeat( ( quarter + 1 ), maxNodeNumber );
			
			// Neighbour courses of the glowing course, wrapped within the course count, so the
			// first course's left neighbour is the last one.
			int prev_left_num = (int)Mathf.Repeat( ( num - 1 ), maxPageNumber );
			int prev_right_num= (int)Mathf.Repeat( ( num + 1 ), maxPageNumber );
			
			items[prev_left].GetComponent<FieldData>().thumbnail.sprite  = mAllList[prev_left_num].thumbnail.sprite;
			items[quarter].GetComponent<FieldData>().thumbnail.sprite    = mAllList[num].thumbnail.sprite;
			items[prev_right].GetComponent<FieldData>().thumbnail.sprite = mAllList[prev_right_num].thumbnail.sprite;
			int tempField = bgData.miElements;
			
			// Bit i of the mask lights icon i white, otherwise darkness; a mask of 5 (binary 101)
			// lights icons 0 and 2.
			for ( int i = 0;i < miFieldElementNum;++i)
			{
				int temp = 1 << i;
				Color imageColor = elementIcons[i].color;
				if ( (tempField & temp) != 0 )
				{
					imageColor = Color.white;
				}
				else
				{
					imageColor = darkness;
				}
				elementIcons[i].color = imageColor;
			}
		}
		
		/// <summary>
		/// Sets the item.
		/// </summary>
		/// <param name="imageData">Image data.</param>
		/// <param name="itemIndex">Item index.</param>
		private void SetItem( FieldData imageData, int itemIndex )
		{
			mRenderList[itemIndex] = imageData;
			MoveSelection( mRenderList[itemIndex] );
			
			Vector3 pos = mRenderList[itemIndex].transform.position;
			pos.z = 1.0f;
			
			mRenderList[itemIndex].transform.position = pos;
		}
		
		/// <summary>
		/// Set the image to operate
		/// </summary>
		private void SetActiveImageTime()
		{
			int refinementNodeNumber = scrollController.GetGlowIndex();
			
			int perHorizontal = 0;
			int activeNodeNumber = 0;
			for (int i = 0;i < mAllList.Count;++i)
			{
				perHorizontal++;
				if ( perHorizontal > refinementNodeNumber )
				{
					activeNodeNumber = i;
					break;
				}
			}

			perHorizontal = 0;
			int refinementNodeNumberA = 0;
			for (int i = 0;i < mAllList.Count;++i)
			{
				perHorizontal++;
				if ( perHorizontal > refinementNodeNumber )
				{
					refinementNodeNumberA = i;
					break;
				}
			}
			
			if ( activeNodeNumber < refinementNodeNumberA)
			{
				int range = refinementNodeNumberA - activeNodeNumber;
				scrollController.AddHorizontalIndex(range);
			}
			
			
			activeListNumber = 0;
			
			for (int i = 0;i < mAllList.Count;++i)
			{
				activeListNumber++;
			}
			
			scrollController.SetNumber(activeListNumber);
			
		}

		/// <summary>
		/// Item Centering process
		/// </summary>
		/// <param name="imageData">Image data.</param>
		private void MoveSelection( FieldData imageData )
		{
		}
		#endregion


		private int maxPageNumber = 10;
		private int maxNodeNumber = 5;

		/// <summary>
		/// MonoBehaviour method
		/// </summary>

		void Start()
		{
		}

		#region photon setting

		/// <summary>
		/// Plays the child button's enter animation, enables the carousel and turns on the parent's
		/// blur. The parent is flagged as in help when this help page has not been saved, so its
		/// deactivate and activate around the help screen keep the blur, and then help is opened.
		/// </summary>
		void OnEnable()
		{
			button = GetComponentInChildren<ButtonAnimationController>();
			if(button != null)
			{
				this.StartCoroutine(button.Active());
			}

			scrollController.SetEnable();
			FriendRaceMenu.GetInstance().SetActiveBlur( true );

			Tutorial.HelpScreen helpScreen = Tutorial.HelpScreen.Instance;
			FriendRaceMenu.GetInstance().isHelp = !( helpScreen.GetIsSaved(Tutorial.HelpScreen.Timing.FriendRaceMenu) );
			helpScreen.Open( Tutorial.HelpScreen.Timing.FriendRaceMenu, null, true );
		}

		private ButtonAnimationController button;

		private float inactiveTime;

		/// <summary>
		/// Waits for the button's inactive time; with no button it waits the last stored
		/// inactiveTime, which starts at 0.
		/// </summary>
		public System.Collections.IEnumerator InactiveAnim()
		{
			// ボタンアニメーション再生
			if ( button != null )
			{
				inactiveTime = button.GetInactiveTime();
				this.StartCoroutine(button.Inactive());
			}

			yield return new WaitForSeconds( inactiveTime );
		}

		void OnDisable()
		{
			FriendRaceMenu.GetInstance().SetActiveBlur( false );
			scrollController.SetDisable();
		}

        public void OnClickLvCorrectArrow( int dir )
        {
        }

        /// <summary>
        /// dir 1 moves to the next rule; any other value moves to the previous one.
        /// </summary>
        public void OnClickRaceTypeArrow(int dir)
        {
            if (dir == 1)
            {
                ruleScrollController.ClickNext();
            }
            else
            {
                ruleScrollController.ClickPrev();
            }
        }

        public void OnClickArrowL()
        {
		}
		
		public void OnClickArrowR()
		{
		}

		/// <summary>
		/// Reads the course under the glow index and the RuleBoard's centred rule. Level correction
		/// is fixed at 0 with the first LvCorrectNum entry, so that array must not be empty.
		/// </summary>
		public DetailParam getRule()
		{
			DetailParam param = new DetailParam();

			int num = scrollController.GetGlowIndex();
			
			FieldDataParam bgData = mAllList[num].getData();
			param.miStageID = bgData.miStageID;
			param.miCourseID = bgData.iID;
			param.miLvCorrect = 0;
			param.miRule = ruleScrollController.getCenterIndex();
			param.miLvCorrectNum = LvCorrectNum[0]; 
			param.mStageName = bgData.mstName;
			param.mColor = bgData.colString;
			param.mRuleText = ruleScrollController.getSelectText();
			param.mLvCorrectText = "補正無し"; 
			return param;
		}

        /// <summary>
        /// Stage arrows delegate directly to the carousel's own next and previous buttons.
        /// </summary>
        public void OnClickNextStage()
        {
            this.scrollController.OnClickNextButton();
        }

        public void OnClickPrevStage()
        {
            this.scrollController.OnClickPrevButton();
        }

        #endregion

    }
}
