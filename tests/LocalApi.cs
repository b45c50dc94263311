using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// The web API on this machine while in use: GAME_API_BASE points at a local listener that answers
/// each path with its reply (404 for others) and notes each request, "path?query" and, for a POST,
/// " " and its form.
/// </summary>
public sealed class LocalApi : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string previousBase = Environment.GetEnvironmentVariable("GAME_API_BASE");
	public readonly Dictionary<string, string> Replies;
	public readonly List<string> Asked = new List<string>();

	public LocalApi(Dictionary<string, string> replies)
	{
		Replies = replies;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Environment.SetEnvironmentVariable("GAME_API_BASE", "http://127.0.0.1:" + port);
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				string posted = new StreamReader(context.Request.InputStream).ReadToEnd();
				lock (Asked) { Asked.Add(context.Request.Url.PathAndQuery + (posted.Length > 0 ? " " + posted : "")); }
				string body;
				lock (Replies) { Replies.TryGetValue(context.Request.Url.AbsolutePath, out body); }
				context.Response.StatusCode = body != null ? 200 : 404;
				byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
	}

	/// <summary>The forms posted to a path, field by field.</summary>
	public List<Dictionary<string, string>> Forms(string path)
	{
		lock (Asked)
		{
			return Asked.Where(a => a.StartsWith(path + " ")).Select(a => a.Substring(path.Length + 1).Split('&')
				.Select(f => f.Split(new[] { '=' }, 2))
				.ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]))).ToList();
		}
	}

	public void Dispose()
	{
		listener.Close();
		Environment.SetEnvironmentVariable("GAME_API_BASE", previousBase);
	}
}
