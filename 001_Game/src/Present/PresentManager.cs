/*
 * Holds the kind codes that other classes compare with server data_kind strings, and two inspector
 * limits: the length of each dialog's gift array and a possession cap. AddPossessionNumber keeps a
 * running count clamped at that cap.
 */
using UnityEngine;

namespace Present
{
	public class PresentManager : MonoBehaviour
	{
		#region Const Field
		public const string PRESENT_KIND_ITEM = "1";
		public const string PRESENT_KIND_CHARACTER = "2";
		#endregion
		#region Serialize Field

		[SerializeField]
		private int prossessionUpperLimit = 40;

		[SerializeField]
		private int displayMaximumNumber = 30;

		#endregion
		#region Properties
		public int ProssessionUpperLimit
		{
			get { return prossessionUpperLimit; }
		}

		public int DisplayMaximumNumber
		{
			get { return displayMaximumNumber; }
		}

		#endregion

		/// <summary>
		/// Starts at 0 and changes only through AddPossessionNumber.
		/// </summary>
		private int possessionNumber;

		/// <summary>
		/// Returns how many were actually added; e.g. count 35, limit 40 and add 10 give count 40
		/// and return 5. Reaching the limit exactly returns the full amount.
		/// </summary>
		public int AddPossessionNumber(int addPossessionNumber)
		{
			int number = possessionNumber;
			possessionNumber += addPossessionNumber;

			if(possessionNumber >= prossessionUpperLimit)
			{
				possessionNumber = prossessionUpperLimit;
				return prossessionUpperLimit - number;
			}

			return addPossessionNumber;
		}
	}
}
