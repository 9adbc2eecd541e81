/*
 * Reports a finished quest run: the constructor turns every run statistic into form fields for the
 * quest finish endpoint, and ToResponse parses the reply into QuestFinishResponse. Integers go
 * through the int overload, the float time goes as text, and booleans go as 1 or 0.
 */
using Base;
using Base.Net;
using Base.Util;
using System.Collections.Generic;

namespace Game.Core.Net
{
	public class QuestFinishConnection : BaseTokenConnection
	{
		public QuestFinishConnection (
			string log_id
			, int	rank
			, float	seconds
			, int	max_speed
			, int	num_spin
			, string use_unit_item_id
			, List<string>	use_item_id
			, int	num_item_hit
			, int	num_boost
			, List<string>	use_skill_id
			, int	num_skill_hit
			, int	num_hit_from_boss
			, int 	num_change
			, int	num_stamina_zero
			, List<int>	count_item_id
			, List<string>	treasure_id
			, bool flg_start_dash
			, bool flg_knockdown_boss_by_myself
			, bool flg_knockdown_boss
			, int	num_break_barrier_by_boost
			, int	num_hit_barrier
			, int	num_hit_enemy
			, int	cheat
			) 
		{
			url = ServerSettings.API_SERVER + "/v1/quest/finish";
			form.AddField("log_id", log_id);
			form.AddField("rank", rank);
			// The float is sent as its ToString text, for example 63.5f becomes "63.5" under a
			// culture that uses a dot as the decimal separator.
			form.AddField("seconds", seconds.ToString());				//float
			form.AddField("max_speed", max_speed);
			form.AddField("num_spin", num_spin);
			// use_unit_item_id is left out entirely when it is null or empty.
			if(!string.IsNullOrEmpty(use_unit_item_id)) {
				form.AddField("use_unit_item_id", use_unit_item_id);
			}
			// Lists are sent as repeated keys ending in [], one per element, and a null list sends
			// no key; for example {"4","7"} sends use_item_id[] twice. The skill, count and
			// treasure lists below follow the same rule.
			if(use_item_id != null) {
				foreach(string item_id in use_item_id) {
					form.AddField("use_item_id[]", item_id);
				}
			}
			form.AddField("num_item_hit", num_item_hit);
			form.AddField("num_boost", num_boost);
			if(use_skill_id != null) {
				foreach(string skill_id in use_skill_id) {
					form.AddField("use_skill_id[]", skill_id);
				}
			}
			form.AddField("num_skill_hit", num_skill_hit);
			form.AddField("num_hit_from_boss", num_hit_from_boss);
			form.AddField("num_change", num_change);
			form.AddField("num_stamina_zero", num_stamina_zero);
			if(count_item_id != null) {
				foreach(int c in count_item_id) {
					form.AddField("count_item_id[]", c);
				}
			}
			if(treasure_id != null) {
				foreach(string c in treasure_id) {
					form.AddField("treasure_id[]", c);
				}
			}
			// true becomes 1 and false becomes 0.
			form.AddField("flg_start_dash", flg_start_dash? 1:0);	//bool
			form.AddField("flg_knockdown_boss_by_myself", flg_knockdown_boss_by_myself? 1:0);	//bool
			form.AddField("flg_knockdown_boss", flg_knockdown_boss? 1:0);	//bool
			form.AddField("num_break_barrier_by_boost", num_break_barrier_by_boost);
			form.AddField("num_hit_barrier", num_hit_barrier);
			form.AddField("num_hit_enemy", num_hit_enemy);
			form.AddField("cheat", cheat);
		}
		public QuestFinishResponse GetResponse ()
		{
			return responseObject as QuestFinishResponse;
		}
		protected override BaseResponse ToResponse()
		{	
			return response.ToObject<QuestFinishResponse>();
		}
	}
}
