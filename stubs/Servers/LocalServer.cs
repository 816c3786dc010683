// Stand-in for the servers the game names (its status server, the trackers' web APIs): a small HTTP server on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
	/// <summary>
	/// Listens on a free port of 127.0.0.1 and answers each request with Handle's (status, body).
	/// </summary>
	public abstract class LocalServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		public string HostAndPort { get; private set; }

		protected LocalServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			HostAndPort = "127.0.0.1:" + port;
			listener.Prefixes.Add("http://" + HostAndPort + "/");
			listener.Start();
			Task.Run(Serve);
		}

		protected abstract (int status, string body) Handle(string method, string path, string query, string body, WebHeaderCollection headers);

		private async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				(int status, string text) = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query.TrimStart('?'), body, (WebHeaderCollection)context.Request.Headers);
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				context.Response.StatusCode = status;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}

	/// <summary>
	/// The game's status server: /alive answers OK while it runs.
	/// </summary>
	public class StatusServer : LocalServer
	{
		protected override (int status, string body) Handle(string method, string path, string query, string body, WebHeaderCollection headers)
		{
			return path == "/alive" ? (200, "OK") : (404, "Not found");
		}
	}
}
