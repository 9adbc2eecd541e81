/*
 * Describes one HTTP POST and collects its result. Callers set url and add fields to form, then
 * call Connect, which copies the fields into a fresh WWWForm and hands itself to HttpConnector.
 * When the request ends, HttpConnector fills in isDone, error, response and responseCode, and then
 * calls OnResponse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Base.Net
{
	public class HttpConnection
	{
		/// <summary>
		/// Keeps fields in the order they were added, and AddField allows the same key more than
		/// once.
		/// </summary>
		public class Form : List<KeyValuePair<string, string>>
		{
			public void AddField(string fieldName, string value)
			{
				Add(new KeyValuePair<string, string>(fieldName, value));
			}

			public void AddField(string fieldName, int i)
			{
				Add(new KeyValuePair<string, string>(fieldName, i.ToString()));
			}

			/// <summary>
			/// Removes the first field with this key and appends the new value, so the field moves
			/// to the end of the list.
			/// </summary>
			public void SetField(string fieldName, string value)
			{
				var found = Find((KeyValuePair<string, string> kv) => kv.Key == fieldName);
				Remove(found);
				AddField(fieldName, value);
			}
		}

		public string url;
		public WWWForm wwwForm;
		public Form form;

		public bool isDone;
		public string error;
		public string response;
		public long responseCode;

		public HttpConnection()
		{
			form = new Form();
		}

		public virtual void Connect(bool isLoading = true)
		{
			SetForm();
			HttpConnector.Post(this);
		}

		/// <summary>
		/// The WWWForm is rebuilt on every Connect, so edits to form between calls are sent.
		/// </summary>
		private void SetForm()
		{
			wwwForm = new WWWForm();
			foreach (var kv in form)
			{
				wwwForm.AddField(kv.Key, kv.Value);
			}
		}

		/// <summary>
		/// Subclasses override this; it runs after the result fields are set and isDone is true.
		/// </summary>
		public virtual void OnResponse()
		{
		}
	}
}
