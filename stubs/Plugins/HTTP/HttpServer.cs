// Stand-in for the HTTP plug-in's server: listens on 127.0.0.1 (port from the HTTP_SERVER_PORT
// setting, 8080 by default, 0 for any free port), makes a Request for each incoming request, and
// in the frame loop hands it to the active HttpRequestHandler whose path matches (its Dispatch),
// or answers 404. Absolute-form request lines, as a proxy gets them, are answered too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP.Server
{
	public class HttpServer : MonoBehaviour
	{
		public int port;
		TcpListener m_listener;
		readonly ConcurrentQueue<KeyValuePair<Request, ManualResetEventSlim>> m_incoming = new ConcurrentQueue<KeyValuePair<Request, ManualResetEventSlim>>();

		void OnEnable()
		{
			m_listener = new TcpListener(IPAddress.Loopback, int.Parse(Engine.Setting("HTTP_SERVER_PORT", "8080"), CultureInfo.InvariantCulture));
			m_listener.Start();
			port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
			Debug.Log("HTTP server listening on http://127.0.0.1:" + port + "/");
			TcpListener listener = m_listener;
			Task.Run(() => Accept(listener));
		}

		void OnDisable()
		{
			m_listener.Stop();
		}

		async Task Accept(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					Request request;
					while ((request = ReadRequest(stream)) != null)
					{
						var answered = new ManualResetEventSlim();
						m_incoming.Enqueue(new KeyValuePair<Request, ManualResetEventSlim>(request, answered));
						answered.Wait();
						WriteResponse(stream, request);
						if (string.Equals(request.headers.Get("Connection"), "close", StringComparison.OrdinalIgnoreCase))
							return;
					}
				}
				catch (IOException)
				{
				}
			}
		}

		Request ReadRequest(Stream stream)
		{
			string line = ReadLine(stream);
			if (string.IsNullOrEmpty(line))
				return null;
			string[] parts = line.Split(' ');
			string target = parts[1].StartsWith("/") ? "http://127.0.0.1:" + port + parts[1] : parts[1];
			var request = new Request(parts[0], target);
			while (!string.IsNullOrEmpty(line = ReadLine(stream)))
			{
				int colon = line.IndexOf(':');
				request.headers.Set(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
			}
			int length = int.Parse(request.headers.Get("Content-Length") ?? "0", CultureInfo.InvariantCulture);
			request.Bytes = new byte[length];
			for (int read = 0; read < length;)
				read += stream.Read(request.Bytes, read, length - read);
			request.response = new Response();
			return request;
		}

		static string ReadLine(Stream stream)
		{
			var line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != -1 && b != '\n')
			{
				if (b != '\r')
					line.Append((char)b);
			}
			return b == -1 && line.Length == 0 ? null : line.ToString();
		}

		static void WriteResponse(Stream stream, Request request)
		{
			Response response = request.response;
			bool head = request.method.ToUpperInvariant() == "HEAD";
			var text = new StringBuilder();
			text.Append("HTTP/1.1 ").Append(response.status).Append(' ').Append(response.message).Append("\r\n");
			foreach (KeyValuePair<string, string> header in response.headers)
				text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
			text.Append("Content-Length: ").Append(response.Bytes.Length).Append("\r\n\r\n");
			byte[] headBytes = Encoding.ASCII.GetBytes(text.ToString());
			stream.Write(headBytes, 0, headBytes.Length);
			if (!head)
				stream.Write(response.Bytes, 0, response.Bytes.Length);
			stream.Flush();
		}

		/// <summary>
		/// The frame loop's part: each waiting request goes to its handler here, on the main thread.
		/// </summary>
		void Update()
		{
			KeyValuePair<Request, ManualResetEventSlim> item;
			while (m_incoming.TryDequeue(out item))
			{
				Request request = item.Key;
				MonoBehaviour handler = FindHandler(request.uri.AbsolutePath);
				if (handler == null)
				{
					request.response.status = 404;
					request.response.message = "Not Found";
				}
				else
				{
					try
					{
						handler.GetType().GetMethod("Dispatch", new[] { typeof(Request) }).Invoke(handler, new object[] { request });
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
						request.response.status = 500;
						request.response.message = "Internal Server Error";
					}
				}
				item.Value.Set();
			}
		}

		static MonoBehaviour FindHandler(string path)
		{
			foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
			{
				FieldInfo field = behaviour.GetType().GetField("path");
				if (behaviour.enabled && field != null && field.FieldType == typeof(string) && (string)field.GetValue(behaviour) == path
					&& behaviour.GetType().GetMethod("Dispatch", new[] { typeof(Request) }) != null)
					return behaviour;
			}
			return null;
		}
	}
}
