/*
 * Rule picker showing one Text per entry of ruleText in a looping snap scroll. Setup spawns the
 * texts, refreshes the scroll and centres entry 0 one frame later, and the selection is read by
 * wrapping the centre ID modulo the rule count.
 */
using UnityEngine;
using System.Collections;

namespace FriendRaceMenu
{
	public class RuleBoard : MonoBehaviour {

		[SerializeField]
		private GameObject contents;
		
		[SerializeField]
		private UnityEngine.UI.Text prefab;

		[SerializeField]
		private ScrollSnapAndLoop scrollPanel;
		
		[SerializeField]
		private string[] ruleText;

		private float lastChangeTime;

		/// <summary>
		/// With 3 rules a centre ID of 4 selects rule 1; an empty ruleText makes the modulo throw
		/// DivideByZeroException.
		/// </summary>
		public int getCenterIndex()
		{
			return scrollPanel.getCenterID() % ruleText.Length;
		}

		public string getSelectText()
		{
			return ruleText[ getCenterIndex() ];
		}

		void Start () {
		}

		void Update () {
		}

		public void Setup()
		{
			StartCoroutine(AddText());
		}

		/// <summary>
		/// Only active children are destroyed, inactive ones are kept, and then the scroll panel is
		/// reset.
		/// </summary>
		public void Dispose()
		{
			foreach( RectTransform n in contents.transform )
			{
				if ( !n.gameObject.activeSelf )
				{
					continue;
				}

				Destroy( n.gameObject );
			}
			scrollPanel.Init();
		}
		
		public IEnumerator AddText()
		{
			for( int i = 0; i < ruleText.Length; ++i )
			{
				var n = Utility.CreateGameObject<UnityEngine.UI.Text>(prefab.gameObject,contents.transform);
				n.text = ruleText[i];
			}
			scrollPanel.Refresh( false );
			yield return null;
			scrollPanel.SetCenter( 0 );
		}

		public void ClickNext()
		{
			scrollPanel.Move(1);
		}

		public void ClickPrev()
		{
			scrollPanel.Move( -1 );
		}
	}
}
