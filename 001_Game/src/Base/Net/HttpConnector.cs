/*
 * Runs HTTP POSTs as coroutines on one scene object. Post starts a routine that sends the
 * connection's WWWForm and polls once a frame until the request finishes, fails or passes 30
 * seconds. It then writes the outcome back into the connection and calls its OnResponse.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Base.Net
{
	public class HttpConnector : MonoBehaviour
	{
		/// <summary>
		/// Stored as the connection's responseCode when a request is aborted after TIMOUT_SECONDS.
		/// </summary>
		public static readonly long TIMOUT_CODE = 10000L;
		private static readonly float TIMOUT_SECONDS = 30f;

		private static HttpConnector instance;

		/// <summary>
		/// Only the first instance to wake becomes the static target for Post; later instances are
		/// never used.
		/// </summary>
		private void Awake()
		{
			if (instance != null)
			{
				return;
			}
			instance = this;
		}

		private void Start()
		{
		}

		private void Update()
		{
		}

		/// <summary>
		/// Needs an HttpConnector in the scene whose Awake has already run.
		/// </summary>
		public static void Post(HttpConnection connection)
		{
			instance.StartCoroutine(instance.PostRoutine(connection));
		}

		private IEnumerator PostRoutine(HttpConnection connection)
		{
			connection.isDone = false;
			connection.error = String.Empty;

			using (var www = UnityWebRequest.Post(connection.url, connection.wwwForm))
			{
				var isTimeOut = false;
				var now = Time.realtimeSinceStartup;
				www.Send();
				while (!www.isDone && !www.isError)
				{
					// For example, a request sent at realtime 5s is aborted on the first frame
					// after 35s.
					if (Time.realtimeSinceStartup - now > TIMOUT_SECONDS)
					{
						www.Abort();
						isTimeOut = true;
					}
					yield return null;
				}
				var responseCode = isTimeOut ? TIMOUT_CODE : www.responseCode;
				// For 200, 400 and 401 the body is kept, so callers can read the server's error
				// payloads.
				if (responseCode == HttpStatus.OK || responseCode == HttpStatus.BAD_REQUEST || responseCode == 401L)
				{
					connection.response = www.downloadHandler.text;
				}
				else if (www.isError)
				{
					connection.error = www.error;
				}
				else
				{
					// Here error holds the numeric status as text, such as "500".
					connection.error = www.responseCode.ToString();
				}
				connection.responseCode = responseCode;
				connection.isDone = true;
				connection.OnResponse();
			}
			yield return null;
		}
	}
}
