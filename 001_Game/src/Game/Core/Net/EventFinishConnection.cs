/*
 * Reports a finished event run to the event finish endpoint and parses the reply into an
 * EventFinishResponse. All the work happens in the constructor: scalar counts are always added,
 * the optional unit id and the lists are added only when present, and booleans are flattened to 0
 * or 1.
 */
using Base.Util;
using System.Collections.Generic;

namespace Game.Core.Net
{
	public class EventFinishConnection : BaseTokenConnection
	{
		public EventFinishConnection(string log_id, int rank, float seconds, int max_speed, int num_spin, string use_unit_item_id, List<string> use_item_id, int num_item_hit, int num_boost, List<string> use_skill_id, int num_skill_hit, int num_hit_from_boss, int num_change, int num_stamina_zero, List<int> count_item_id, List<string> treasure_id, bool flg_start_dash, bool flg_knockdown_boss_by_myself, bool flg_knockdown_boss, int num_break_barrier_by_boost, int num_hit_barrier, int num_hit_enemy, int cheat)
		{
			this.url = ServerSettings.API_SERVER + "/v1/event/finish";
			this.form.AddField("log_id", log_id);
			this.form.AddField("rank", rank);
			// The float is sent as its ToString() text, which follows the current culture's number
			// format; 12.5f gives "12.5" where the decimal separator is a period.
			this.form.AddField("seconds", seconds.ToString());
			this.form.AddField("max_speed", max_speed);
			this.form.AddField("num_spin", num_spin);
			// A null or empty unit item id sends no use_unit_item_id field at all rather than an
			// empty one.
			if (!string.IsNullOrEmpty(use_unit_item_id))
			{
				this.form.AddField("use_unit_item_id", use_unit_item_id);
			}
			// Each id is added under the same use_item_id[] key, so a list of "3" and "7" posts
			// two fields; a null or empty list posts none.
			if (use_item_id != null && use_item_id.Count > 0)
			{
				foreach (string current in use_item_id)
				{
					this.form.AddField("use_item_id[]", current);
				}
			}
			this.form.AddField("num_item_hit", num_item_hit);
			this.form.AddField("num_boost", num_boost);
			if (use_skill_id != null && use_skill_id.Count > 0)
			{
				foreach (string current2 in use_skill_id)
				{
					this.form.AddField("use_skill_id[]", current2);
				}
			}
			this.form.AddField("num_skill_hit", num_skill_hit);
			this.form.AddField("num_hit_from_boss", num_hit_from_boss);
			this.form.AddField("num_change", num_change);
			this.form.AddField("num_stamina_zero", num_stamina_zero);
			// count_item_id holds ints and goes the same way, one count_item_id[] field per
			// element, with duplicates sent as separate fields.
			if (count_item_id != null && count_item_id.Count > 0)
			{
				foreach (int current3 in count_item_id)
				{
					this.form.AddField("count_item_id[]", current3);
				}
			}
			if (treasure_id != null && treasure_id.Count > 0)
			{
				foreach (string current4 in treasure_id)
				{
					this.form.AddField("treasure_id[]", current4);
				}
			}
			// true becomes 1 and false becomes 0, since the form carries numbers rather than
			// booleans.
			this.form.AddField("flg_start_dash", (!flg_start_dash) ? 0 : 1);
			this.form.AddField("flg_knockdown_boss_by_myself", (!flg_knockdown_boss_by_myself) ? 0 : 1);
			this.form.AddField("flg_knockdown_boss", (!flg_knockdown_boss) ? 0 : 1);
			this.form.AddField("num_break_barrier_by_boost", num_break_barrier_by_boost);
			this.form.AddField("num_hit_barrier", num_hit_barrier);
			this.form.AddField("num_hit_enemy", num_hit_enemy);
			this.form.AddField("cheat", cheat);
		}

		public EventFinishResponse GetResponse()
		{
			return base.responseObject as EventFinishResponse;
		}

		protected override BaseResponse ToResponse()
		{
			BaseResponse result = JsonUtil.ToObject<EventFinishResponse>(this.response);
			return result;
		}
	}
}
