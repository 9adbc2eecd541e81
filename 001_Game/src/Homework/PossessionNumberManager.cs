/*
 * Tracks a held count that is capped at an upper limit set in the Inspector, 40 by default.
 */
using UnityEngine;

namespace Homework {
	public class PossessionNumberManager : MonoBehaviour {
		[SerializeField]
		private int possessionNumber;		//	現在所持数
		[SerializeField]
		private int prossessionUpperLimit = 40;	//	上限

		public int ProssessionUpperLimit {
			get{return prossessionUpperLimit;}
		}

		// 追加した数を返す
		public int AddPossessionNumber(int addPossessionNumber){
			// Returns the amount actually added: with 35 held and a limit of 40, adding 10 stores
			// 40 and returns 5.
			int tmpPossessionNumber = possessionNumber;
			possessionNumber += addPossessionNumber;
			if(possessionNumber >= prossessionUpperLimit){
				possessionNumber = prossessionUpperLimit;
				return prossessionUpperLimit-tmpPossessionNumber;
			}
			return addPossessionNumber;
		}
	}
}
