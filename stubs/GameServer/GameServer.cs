// Stand-in for the game's socket server, which is not here: the room controller a client link logs in
// to (newline-ended JSON: "create connection", "login", "connect game") and the game server that then
// talks to it on the same socket in frames (0xBB, type byte, 4-byte length, body): control requests
// are answered (Handshake with this server's client id, Ping, CloseConnection; anything else fails,
// as there is no ENet side here) and game data is sent back as it came. A plain TcpListener on
// 127.0.0.1 with a free port; the client finds it through its own link settings (ServerIp,
// ServerPort).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed class GameServer : IDisposable
	{
		private const byte FrameMagic = 0xBB;
		private const byte DataFrame = 0;
		private const byte ControlFrame = 1;

		private readonly object sync = new object();
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<TcpClient> clients = new List<TcpClient>();
		private readonly List<string> logins = new List<string>();

		public string ClientId { get; }
		public string Host => "127.0.0.1";
		public int Port { get; }

		public GameServer(string clientId = "game-server")
		{
			ClientId = clientId;
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Task.Run(Listen);
		}

		/// <summary>
		/// The credentials the clients logged in with, in order.
		/// </summary>
		public IReadOnlyList<string> Logins
		{
			get { lock (sync) return logins.ToList(); }
		}

		/// <summary>
		/// Drops every client, as a server that goes away does.
		/// </summary>
		public void DisconnectClients()
		{
			lock (sync)
			{
				foreach (var client in clients)
					client.Close();
				clients.Clear();
			}
		}

		public void Dispose()
		{
			listener.Stop();
			DisconnectClients();
		}

		private async Task Listen()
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
				lock (sync)
					clients.Add(client);
				_ = Task.Run(() => Serve(client));
			}
		}

		private async Task Serve(TcpClient client)
		{
			try
			{
				var stream = client.GetStream();
				await SendLine(stream, new JObject { ["action"] = "create connection", ["success"] = true, ["nonce"] = "FakeNonce" });
				var pending = new List<byte>();
				var buffer = new byte[64 * 1024];
				while (true)
				{
					int read = await stream.ReadAsync(buffer, 0, buffer.Length);
					if (read <= 0)
						break;
					pending.AddRange(buffer.Take(read));
					while (await ServeOne(stream, pending))
					{
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				lock (sync)
					clients.Remove(client);
				client.Close();
			}
		}

		/// <summary>
		/// Answers the first whole message in pending and removes it; false when none is whole yet.
		/// </summary>
		private async Task<bool> ServeOne(NetworkStream stream, List<byte> pending)
		{
			if (pending.Count == 0)
				return false;
			if (pending[0] != FrameMagic)
			{
				int end = pending.IndexOf((byte)'\n');
				if (end < 0)
					return false;
				var line = Encoding.UTF8.GetString(pending.Take(end).ToArray());
				pending.RemoveRange(0, end + 1);
				await ServeControllerRequest(stream, JObject.Parse(line));
				return true;
			}
			if (pending.Count < 6)
				return false;
			byte type = pending[1];
			int length = BitConverter.ToInt32(pending.Skip(2).Take(4).ToArray(), 0);
			if (pending.Count < 6 + length)
				return false;
			var body = pending.Skip(6).Take(length).ToArray();
			pending.RemoveRange(0, 6 + length);
			if (type == ControlFrame)
				await ServeControlMessage(stream, JObject.Parse(Encoding.UTF8.GetString(body)));
			else if (type == DataFrame)
				await SendFrame(stream, DataFrame, body);
			return true;
		}

		private async Task ServeControllerRequest(NetworkStream stream, JObject request)
		{
			string action = (string)request["action"];
			var reply = new JObject { ["action"] = action, ["success"] = true };
			switch (action)
			{
				case "login":
					lock (sync)
						logins.Add((string)request["credential"]);
					break;
				case "connect game":
					reply["slot"] = "0000";
					break;
				default:
					reply["success"] = false;
					break;
			}
			await SendLine(stream, reply);
		}

		private async Task ServeControlMessage(NetworkStream stream, JObject message)
		{
			if (!string.Equals((string)message["messageType"], "Request", StringComparison.OrdinalIgnoreCase))
				return;
			string action = (string)message["action"];
			var reply = new JObject
			{
				["messageType"] = "Reply",
				["action"] = action,
				["token"] = message["token"],
				["timestamp"] = DateTime.UtcNow.Ticks,
			};
			switch (action)
			{
				case "Handshake":
					reply["result"] = true;
					reply["ServerClientId"] = ClientId;
					break;
				case "Ping":
				case "CloseConnection":
					reply["result"] = true;
					break;
				default:
					reply["result"] = false;
					break;
			}
			await SendFrame(stream, ControlFrame, Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
			if (action == "CloseConnection")
				stream.Close();
		}

		private static Task SendLine(Stream stream, JObject message)
		{
			var data = Encoding.UTF8.GetBytes(message.ToString(Formatting.None) + "\n");
			return stream.WriteAsync(data, 0, data.Length);
		}

		private static Task SendFrame(Stream stream, byte type, byte[] body)
		{
			var frame = new byte[6 + body.Length];
			frame[0] = FrameMagic;
			frame[1] = type;
			BitConverter.GetBytes(body.Length).CopyTo(frame, 2);
			body.CopyTo(frame, 6);
			return stream.WriteAsync(frame, 0, frame.Length);
		}
	}
}
