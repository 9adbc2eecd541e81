/*
 * Gacha character pools split into rea3, rea4 and rea5 arrays.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class GachaCharactersData
	{
		public GachaReaData[] rea3;

		public GachaReaData[] rea4;

		public GachaReaData[] rea5;
	}
}
