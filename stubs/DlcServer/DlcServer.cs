// Stand-in for the DLC server, which is not here: a plain HttpListener on 127.0.0.1 (a free port)
// serving the files of the folder it is given, by name: the tables of contents ({revision}_toc.zip)
// and the archives they list. Every file carries an ETag made from its content (an If-None-Match
// that matches is answered 304), a Range request gets the bytes it asks for (206), and a name that
// is not in the folder gets 404. The client finds it through the address its DLC provider is given.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Stubs
{
	public sealed class DlcServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		public string Folder { get; }

		/// <summary>
		/// The base address: a file of the folder is at Url + its name.
		/// </summary>
		public string Url { get; }

		public DlcServer(string folder)
		{
			Folder = folder;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = $"http://127.0.0.1:{port}/";
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Listen);
		}

		public void Dispose()
		{
			listener.Close();
		}

		private async Task Listen()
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
				_ = Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			try
			{
				Answer(context.Request, context.Response);
				context.Response.Close();
			}
			catch (Exception)
			{
				context.Response.Abort();
			}
		}

		private void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			string name = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
			string path = Path.GetFullPath(Path.Combine(Folder, name));
			if (!path.StartsWith(Path.GetFullPath(Folder) + Path.DirectorySeparatorChar) || !File.Exists(path))
			{
				response.StatusCode = 404;
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			string etag = "\"" + Convert.ToHexString(SHA256.HashData(data)) + "\"";
			response.Headers[HttpResponseHeader.ETag] = etag;
			if (request.Headers["If-None-Match"] == etag)
			{
				response.StatusCode = 304;
				return;
			}
			int begin = 0;
			int end = data.Length - 1;
			string range = request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				// bytes=first-last, last included; a last past the end stops at the end.
				var bounds = range.Substring("bytes=".Length).Split('-');
				begin = int.Parse(bounds[0]);
				if (bounds[1].Length > 0)
				{
					end = Math.Min(end, int.Parse(bounds[1]));
				}
				if (begin > end)
				{
					response.StatusCode = 416;
					return;
				}
				response.StatusCode = 206;
				response.Headers[HttpResponseHeader.ContentRange] = $"bytes {begin}-{end}/{data.Length}";
			}
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = end - begin + 1;
			response.OutputStream.Write(data, begin, end - begin + 1);
		}
	}
}
