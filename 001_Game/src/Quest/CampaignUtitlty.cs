/*
 * Looks up area campaigns. GetCampaignIndex returns the first campaign of kind "1" whose
 * target_ids contains the area id as a string, or -1 if there is none. The other methods take that
 * index and return DateTime.MinValue or an empty path when it is negative.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Game.Core.Net;

namespace Quest
{
	public class CampaignUtitlty
	{
		//areaIdからキャンペーン情報を取得する
		public static int GetCampaignIndex( List<CampaignResponse> campaigns, int areaId, bool isStartPeriod )
		{
			for( int i = 0;i < campaigns.Count;i ++ ){
				if( campaigns [i].kind == 1.ToString() ) {
					for( int j = 0;j < campaigns[i].target_ids.Length;j ++ ){
						if( campaigns [i].target_ids [j] == areaId.ToString() ) {
							return i;
						}
					}

				}
			}

			return -1;
		}

		public static DateTime GetCampaignPeriod( List<CampaignResponse> campaigns, int index, bool isStartPeriod ){
			if( index >= 0 )
			{
				// ParseExact throws unless start_on or end_on matches yyyyMMddHHmmss exactly.
				DateTime date = isStartPeriod ? DateTime.ParseExact (campaigns [index].start_on, "yyyyMMddHHmmss", null) : DateTime.ParseExact (campaigns [index].end_on, "yyyyMMddHHmmss", null);
				return date;
			}
			else{
				return DateTime.MinValue;
			}
		}

		public static string GetCampaignImagePath( List<CampaignResponse> campaigns, int index ){
			if (index >= 0) {
				return campaigns [index].image_path;
			} else {
				return string.Empty;
			}
		}

	}
}
