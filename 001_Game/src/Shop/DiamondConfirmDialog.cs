/*
 * Message box showing the player's paid and free diamond totals, which are filled in right after
 * it opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	public class DiamondConfirmDialog : MessageBox
	{
		/// <summary>
		/// 有償Z.
		/// </summary>
		[SerializeField] private Text chargeDiamond;

		/// <summary>
		/// 無償Z.
		/// </summary>
		[SerializeField] private Text freeDiamond;

		void Start () 
		{
		
		}
		
		void Update ()
		{
		
		}

		public override void Open(System.Action<int> onClose = null)
		{
			base.Open(onClose);

			// Thousands separators with no decimals, e.g. 12345 becomes "12,345".
			chargeDiamond.text = System.String.Format("{0:#,0}", UserData.GetPlayerData().chargeDiamond);
			freeDiamond.text = System.String.Format("{0:#,0}", UserData.GetPlayerData().freeDiamond);
		}
	}
}//namespace Shop
