// Stand-in for Unity's WWW download: a GET through HttpClient and the standard HTTP_PROXY setting,
// with progress, error ("404 Not Found", or the failure's message), bytes and isDone; usable as a
// yield instruction.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Fetches the URL on a background task; progress advances only when the length is known, then
	/// bytes or error is set and isDone ends the coroutine wait.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		volatile bool m_done;
		volatile float m_progress;

		public string error { get; private set; }
		public byte[] bytes { get; private set; }

		public WWW(string url)
		{
			Task.Run(async () =>
			{
				try
				{
					await Download(url);
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				m_done = true;
			});
		}

		async Task Download(string url)
		{
			using (HttpClient client = Engine.NewHttpClient())
			using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
			{
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return;
				}
				long total = response.Content.Headers.ContentLength ?? 0;
				var received = new MemoryStream();
				using (Stream body = await response.Content.ReadAsStreamAsync())
				{
					var buffer = new byte[81920];
					int read;
					while ((read = await body.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						received.Write(buffer, 0, read);
						if (total > 0)
							m_progress = (float)received.Length / total;
					}
				}
				bytes = received.ToArray();
				m_progress = 1f;
			}
		}

		public bool isDone
		{
			get { return m_done; }
		}

		public float progress
		{
			get { return m_progress; }
		}

		public override bool keepWaiting
		{
			get { return !m_done; }
		}
	}
}
