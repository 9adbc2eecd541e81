/*
 * Data for one pick-up character, read by PickUp.
 */
using Farm;
using Game.Core.Net;
using Base.Util;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Security.Cryptography;
using Base.Ui;

namespace Gacha
{
	public class PickUpInfo
	{
		/// <summary>
		/// キャラID
		/// </summary>
		private int dataId = 0;
		/// <summary>
		/// Key passed to CharacterManager.Get to fetch the character object shown on the panel.
		/// </summary>
		public int DataId {
			get {
				return this.dataId;
			}
			set {
				this.dataId = value;
			}
		}

		/// <summary>
		/// キャラマスターデータ
		/// </summary>
		private CharacterMaster character = null;
		/// <summary>
		/// Source of the rarity, stamina and speed maxima, dash, pocket and skill name shown on the
		/// panel.
		/// </summary>
		public CharacterMaster Character {
			get {
				return this.character;
			}
			set {
				this.character = value;
			}
		}

		/// <summary>
		/// 育成キャラ用キャラデータ
		/// </summary>
		private CharacterData characterData = null;
		/// <summary>
		/// Source of the displayed name, attribute and skill.
		/// </summary>
		public CharacterData CharacterData {
			get {
				return this.characterData;
			}
			set {
				this.characterData = value;
			}
		}
	}
}
