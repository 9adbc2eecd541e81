using System;
using System.Collections.Generic;
using NicoNicoMiniJSON;

/// <summary>
/// Publisher of a niconico live program, with the data the SDK's publishing callbacks carry as
/// JSON.
/// </summary>
public abstract class NicoNicoPublisher
{
	/// <summary>
	/// The program that is ready for publishing. This property is read-only.
	/// </summary>
	public abstract Program PublishProgram { get; }

	/// <summary>
	/// Start publishing the <see cref="PublishProgram"/>.
	/// </summary>
	public abstract void StartPublishing();

	// A payload that is not a JSON object reads as an empty one, so every value keeps its default.
	private static Dictionary<string, object> Parse(string json)
	{
		return Json.Deserialize(json) as Dictionary<string, object> ?? new Dictionary<string, object>();
	}

	private static string StringOf(Dictionary<string, object> dictionary, string key)
	{
		object value;
		return dictionary.TryGetValue(key, out value) ? value as string : null;
	}

	private static long LongOf(Dictionary<string, object> dictionary, string key)
	{
		object value;
		return dictionary.TryGetValue(key, out value) && value != null ? Convert.ToInt64(value) : 0;
	}

	public class Program
	{
		/// <summary>
		/// Scheduled end, in device local time (end_time is unix seconds).
		/// </summary>
		public DateTime EndDate;
		public Statistics ProgramStatistics;

		public Program(string json)
		{
			this.EndDate = DateTimeOffset.FromUnixTimeSeconds(LongOf(Parse(json), "end_time")).LocalDateTime;
		}

		public class Statistics
		{
			public Statistics(string json)
			{
			}
		}
	}

	public class Comment
	{
		public string UserId;
		public string Text;

		public Comment(string json)
		{
			var dictionary = Parse(json);
			this.UserId = StringOf(dictionary, "user_id");
			this.Text = StringOf(dictionary, "text");
		}
	}

	public class BroadcasterComment
	{
		public string Text;

		public BroadcasterComment(string json)
		{
			this.Text = StringOf(Parse(json), "text");
		}
	}

	public class BackStagePassComment
	{
		public string Text;

		public BackStagePassComment(string json)
		{
			this.Text = StringOf(Parse(json), "text");
		}
	}
}
