/*
 * Holds the data for one stage entry in the race selection list: ids, an unlock flag, new and
 * clear marks, a title, a display number and three medal flags. RaceSelectionItem reads it once in
 * Init. IsOpenCondition gates every mark and medal there, and the clear mark becomes the complete
 * mark when all three medals are set.
 */
using UnityEngine;

namespace EventMenu.Info
{
	public class RaceSelectionInfo
	{
		private int		areaId;
		private int		stageId;
		private bool	isOpenCondition;
		private bool	isNewMark;
		private bool	isClearMark;
		private string	title;
		/// <summary>
		/// Drawn by RaceSelectionItem as two digit sprites, tens and ones, so 23 shows as 2 and 3.
		/// </summary>
		private int		number;
		private bool	isGold;
		private bool	isSilver;
		private bool	isBronze;
		public int AreaId
		{
			get								{ return areaId; }
			set								{ areaId = value; }
		}

		public int StageId
		{
			get								{ return stageId; }
			set								{ stageId = value; }
		}

		public bool IsOpenCondition
		{
			get								{ return isOpenCondition; }
			set								{ isOpenCondition = value; }
		}

		public bool IsNewMark
		{
			get								{ return isNewMark; }
			set								{ isNewMark = value; }
		}

		public bool IsClearMark
		{
			get								{ return isClearMark; }
			set								{ isClearMark = value; }
		}

		public string Title
		{
			get								{ return title; }
			set								{ title = value; }
		}

		public int Number
		{
			get								{ return number; }
			set								{ number = value; }
		}

		public bool IsGold
		{
			get								{ return isGold; }
			set								{ isGold = value; }
		}

		public bool IsSilver
		{
			get								{ return isSilver; }
			set								{ isSilver = value; }
		}

		public bool IsBronze
		{
			get								{ return isBronze; }
			set								{ isBronze = value; }
		}
	}
}
