/*
 * Message box saying that a named item is short by a given count; closing it also sends a linked
 * GachaResultScene back to the gacha top.
 */
using Base.Ui;
using Farm;
using UnityEngine;
using UnityEngine.UI;
using Gacha;

namespace Gacha
{
	public class ItemShortage : MessageBox
	{
		[SerializeField]
		private Text shortageNumber = null;

		[SerializeField]
		private GachaResultScene gachaResultScene = null;

		public void Open (string itemName, long shortageNumber)
		{
			this.message.text = "「" + itemName + "」が足りません。";
			this.shortageNumber.text = shortageNumber.ToString ();

			// The base message box's Init runs after both texts are set.
			this.Init ();
		}
		/// <summary>
		/// Navigation is requested before the base close and is skipped when no scene is assigned.
		/// </summary>
		public override void OnClickClose()
		{
			if (this.gachaResultScene != null) {
				this.gachaResultScene.OnClickGachaTop ();
			}
			base.OnClickClose ();
		}
	}
}
