/*
 * Shows a course's name and rule. Setup colours the course name using an HTML colour string from
 * DetailParam and sets the rule text. OnEnable finds a child ButtonAnimationController and starts
 * its Active coroutine. Inactive starts the button's Inactive coroutine and waits for that
 * button's reported inactive time, so a caller can yield on it before hiding the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FriendRaceMenu
{
	public class DetailParam
	{
		public int miCourseID;
		public int miStageID;
		public int miRule;
		public int miLvCorrect;
		public int miLvCorrectNum;
		public string mStageName;
		public string mColor;
		public string mRuleText;
		public string mLvCorrectText;

	}
	public class RaceMenuTeamDetailDialog : MonoBehaviour
	{
        [SerializeField]
        private Text            courseName;
        [SerializeField]
        private Text            rule;

		private ButtonAnimationController button;

		// Use this for initialization
		void Start()
		{
		
		}
		
		// Update is called once per frame
		void Update()
		{
		
		}

		void OnEnable()
		{
			// The button is looked up again on each enable, so Inactive depends on OnEnable having
			// run at least once.
			button = GetComponentInChildren<ButtonAnimationController>();
          	StartCoroutine(button.Active());

		}

		public void Setup(DetailParam param)
		{
			Color col = new Color();
			// Accepts strings such as "#RRGGBB" or a colour name. The boolean result is not
			// checked.
			ColorUtility.TryParseHtmlString( param.mColor, out col );
        	courseName.color = col;
			courseName.text = param.mStageName;
			rule.text = param.mRuleText;
		}

		public void OnClickClose()
		{
		}

		public IEnumerator Inactive()
		{
			float inactiveTime;
			// The duration is read before the coroutine starts, so the wait below lasts exactly as
			// long as the button reports for its animation.
			inactiveTime = button.GetInactiveTime();
			StartCoroutine(button.Inactive());

          	yield return new WaitForSeconds(inactiveTime);
		}
	}
}
