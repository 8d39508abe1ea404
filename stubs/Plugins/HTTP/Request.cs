// Stand-in for the Unity HTTP plug-in's client (namespace HTTP): requests go through HttpClient,
// and through the proxy that the standard HTTP_PROXY setting names, read at each send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	/// <summary>
	/// Header names are case-insensitive; Set replaces the value a name had.
	/// </summary>
	public class Headers : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string Get(string name)
		{
			string value;
			return m_values.TryGetValue(name, out value) ? value : null;
		}

		public void Set(string name, string value)
		{
			m_values[name] = value;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return m_values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class Response
	{
		public int status;
		public string message;
		public Headers headers = new Headers();
		public byte[] Bytes = new byte[0];

		public string Text
		{
			get { return Encoding.UTF8.GetString(Bytes); }
			set { Bytes = Encoding.UTF8.GetBytes(value); }
		}
	}

	/// <summary>
	/// `yield return request.Send()` waits in a coroutine until the response or the exception is
	/// there; Send(callback) calls back on the thread that received it.
	/// </summary>
	public class Request : CustomYieldInstruction
	{
		public string method;
		public Uri uri;
		public Headers headers = new Headers();
		public byte[] Bytes;
		public Response response;
		public Exception exception;
		volatile bool m_done;

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = new Uri(uri);
		}

		public bool isDone
		{
			get { return m_done; }
		}

		public override bool keepWaiting
		{
			get { return !m_done; }
		}

		public string Text
		{
			get { return Bytes == null ? null : Encoding.UTF8.GetString(Bytes); }
			set { Bytes = Encoding.UTF8.GetBytes(value); }
		}

		public Request Send()
		{
			Send(null);
			return this;
		}

		public void Send(Action<Request> onDone)
		{
			Task.Run(async () =>
			{
				try
				{
					await Exchange();
				}
				catch (Exception e)
				{
					exception = e;
				}
				m_done = true;
				if (onDone != null)
					onDone(this);
			});
		}

		async Task Exchange()
		{
			using (HttpClient client = Engine.NewHttpClient())
			using (var message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), uri))
			{
				if (Bytes != null)
					message.Content = new ByteArrayContent(Bytes);
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				using (HttpResponseMessage answer = await client.SendAsync(message))
				{
					var received = new Response { status = (int)answer.StatusCode, message = answer.ReasonPhrase };
					foreach (var header in answer.Headers)
						received.headers.Set(header.Key, string.Join(", ", header.Value));
					foreach (var header in answer.Content.Headers)
						received.headers.Set(header.Key, string.Join(", ", header.Value));
					received.Bytes = await answer.Content.ReadAsByteArrayAsync();
					response = received;
				}
			}
		}
	}

	public static class JsonSerializer
	{
		public static string Encode(object value)
		{
			return StandIns.JsonValues.Write(value);
		}
	}
}
