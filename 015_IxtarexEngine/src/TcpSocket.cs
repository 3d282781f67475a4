/*
 * Implements the TcpSocketBase contract on top of a managed System.Net.Sockets.Socket kept in
 * non-blocking mode. ConnectAsync resolves the host, creates the socket and bridges
 * BeginConnect/EndConnect to a task; cancellation works by closing the socket, which makes the
 * pending callback fail. Receive polls with Select and drains what is available into the caller's
 * buffer, and _Send hands the whole pending segment list to Socket.Send. Close and CloseAsync shut
 * down both directions, swallow errors, clear the socket and raise Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Collections;
namespace Ixtarex.Engine
{
	public class TcpSocket : TcpSocketBase, IDisposable
	{
		#region Propeties

		public override EndPoint LocalEndPoint { get { return Socket?.LocalEndPoint; } }

		public override EndPoint RemoteEndPoint { get { return Socket?.RemoteEndPoint; } }

		public override bool HasSocket { get { return Socket != null; } }

		public override bool IsConnected
		{
			get
			{
				return Socket?.Connected ?? false;
			}
		}

		#endregion

		private Socket socket;

		public TcpSocket(Socket socket = null)
		{
			Socket = socket;

			messageReader = new MessageReader(this);
		}

		/// <summary>
		/// Socket is set to null before the disconnect is awaited, so other calls already see no
		/// socket; every error, cancellation included, is swallowed, and Disconnected is raised
		/// regardless.
		/// </summary>
		public override async Task CloseAsync(CancellationToken ct)
		{
			if (Socket != null)
			{
				try
				{
					Socket.Shutdown(SocketShutdown.Both);
				}
				catch (Exception e)
				{
				}

				try
				{
					var s = Socket;
					Socket = null;

					await DisconnectAsyncImpl(s, ct);
					ct.ThrowIfCancellationRequested();
				}
				catch (OperationCanceledException e)
				{
				}
				catch (Exception e)
				{
				}

				Socket = null;
				OnDisconnected();
			}
		}

		/// <summary>
		/// Adapts the Begin/End disconnect pattern to a task; passing true to BeginDisconnect
		/// allows the socket to be reused afterwards.
		/// </summary>
		private async Task DisconnectAsyncImpl(Socket socket, CancellationToken ct)
		{
			var tcs = new TaskCompletionSource<ResultWithException>();
			IAsyncResult iar = null;
			iar = socket?.BeginDisconnect(true, c =>
			{
				try
				{
					socket?.EndDisconnect(iar);
					tcs.TrySetResult(true);
				}
				catch (Exception e)
				{
					tcs.TrySetResult(e);
				}
			}, null);

			// Cancelling closes the socket, which makes EndDisconnect throw; the task then
			// completes with that exception, which is rethrown.
			using (ct.Register(() =>
				{
					socket?.Close();
				}))
			{
				var result = await tcs.Task;
				if (!result)
				{
					throw result.Exception;
				}
			}
		}

		public override void Close()
		{
			base.Close();

			if (Socket != null)
			{
				try
				{
					try
					{
						Socket.Shutdown(SocketShutdown.Both);
					}
					catch (Exception e)
					{
					}

					try
					{
						// Close(1) gives queued data up to one second to be sent before the socket
						// is released.
						Socket.Close(1);
					}
					catch (OperationCanceledException e)
					{
					}
					catch (Exception e)
					{
					}
				}
				catch (ObjectDisposedException e)
				{
				}

				Socket = null;
				OnDisconnected();
			}
		}

		private async Task ConnectAsyncImpl(IPAddress host, int port, CancellationToken ct)
		{
			var tcs = new TaskCompletionSource<ResultWithException>();
			// The callback reads the Socket property rather than a captured local, so it works on
			// whichever socket is current when it runs.
			Socket?.BeginConnect(host, port, c =>
			{
				try
				{
					Socket?.EndConnect(c);
					tcs.TrySetResult(true);
				}
				catch (Exception e)
				{
					tcs.TrySetResult(e);
				}
			}, null);

			using (ct.Register(() =>
				{
					Socket?.Close();
				}))
			{
				var result = await tcs.Task;
				if (!result)
				{
					throw result.Exception;
				}
			}
		}

		public virtual async Task ConnectAsync(string host, int port, CancellationToken ct)
		{
			// Only the first resolved address is tried; an empty result makes First throw
			// InvalidOperationException.
			var hostIP = (await Dns.GetHostAddressesAsync(host)).First();
			ct.ThrowIfCancellationRequested();

			// Assigning through the Socket property applies non-blocking mode and the buffer sizes
			// before the connect starts.
			Socket = new Socket(hostIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			await ConnectAsyncImpl(hostIP, port, ct);
			ct.ThrowIfCancellationRequested();
			OnConnected();
		}

		public override int Available
		{
			get
			{
				try
				{
					// A SocketException is reported as 0 bytes available rather than passed to the
					// caller.
					return Socket?.Available ?? 0;
				}
				catch (SocketException e)
				{
					return 0;
				}
			}
		}

		public override bool PollWrite(int microseconds)
		{
			try
			{
				return Socket?.Poll(microseconds, SelectMode.SelectWrite) ?? false;
			}
			catch (SocketException e)
			{
				return false;
			}
		}

		public override int Receive(byte[] buffer, int offset, int bufferSize)
		{
			if (Socket == null)
				return 0;

			// A socket that no longer reports itself connected is closed here, which raises
			// Disconnected.
			if (!Socket.Connected)
			{
				Close();
				return 0;
			}

			var poll = new List<Socket> { Socket };
			// A zero-timeout Select polls for readability. Select removes sockets that are not
			// readable from the list, so an empty list means nothing is pending.
			Socket.Select(poll, null, null, 0);
			if (poll.Count == 0)
				return 0;
			// Readable but with nothing available means the peer has shut down its side, so the
			// connection is closed.
			if (socket.Available == 0)
			{
				// Disconnected
				Close();
				return 0;
			}

			var bytesReceived = 0;
			// Reads until the socket has nothing left or the buffer is full. Example: with
			// bufferSize 1024 and 1500 bytes pending, 1024 bytes are read and 476 remain for the
			// next call.
			while ((Socket?.Available ?? 0) > 0)
			{
				if (bytesReceived >= bufferSize)
					break;

				try
				{
					var amountReceived = Socket.Receive(buffer, offset + bytesReceived, bufferSize - bytesReceived, SocketFlags.None);
					if (amountReceived == 0)
						break;
					bytesReceived += amountReceived;
				}
				catch (SocketException se)
				{
					// The socket is going to close, lets deal with the error
					if (!ProcessReceiveException(se))
						throw;
				}
			}
			return bytesReceived;
		}

		/// <summary>
		/// Returns true for codes treated as transient, letting the read loop go on; false makes
		/// Receive rethrow.
		/// </summary>
		private bool ProcessReceiveException(SocketException e)
		{
			if (e.SocketErrorCode == SocketError.WouldBlock)
				return true;

			if (e.SocketErrorCode == SocketError.TryAgain ||
				e.SocketErrorCode == SocketError.IOPending ||
				e.SocketErrorCode == SocketError.NoBufferSpaceAvailable ||
				e.SocketErrorCode == SocketError.TimedOut
				)
			{
				return true;
			}

			// We don't know this exception so we pass it forward...
			return false;
		}

		protected override int _Send(List<ArraySegment<byte>> buffers)
		{
			var bytesSent = 0;

			try
			{
				if (buffers.AggregateCount() > 0 && Socket != null)
				{
					// On a non-blocking socket Send may write only part of the list; the count is
					// returned so SendBuffers can trim what went out.
					bytesSent = Socket.Send(buffers);
				}
			}
			catch (SocketException se)
			{
				// The socket is going to close, lets deal with the error
				if (!processSendException(se))
					throw;
			}

			return bytesSent;
		}

		/// <summary>
		/// Same transient set as receive; true means report the bytes sent so far (0 here) and
		/// retry later.
		/// </summary>
		private bool processSendException(SocketException e)
		{
			if (e.SocketErrorCode == SocketError.TryAgain ||
				e.SocketErrorCode == SocketError.IOPending ||
				e.SocketErrorCode == SocketError.NoBufferSpaceAvailable ||
				e.SocketErrorCode == SocketError.TimedOut)
			{
				return true;
			}

			else if (e.SocketErrorCode == SocketError.WouldBlock)
				return true;
			return false;
		}

		protected Socket Socket
		{
			get
			{
				return socket;
			}
			set
			{
				socket = value;
				if (socket != null)
				{
					// Every assigned socket is switched to non-blocking mode, so sends and
					// receives return or throw WouldBlock instead of waiting; both kernel buffers
					// are set to 128 KiB (131072 bytes).
					socket.Blocking = false;
					socket.SendBufferSize = 128 * 1024;
					socket.ReceiveBufferSize = 128 * 1024;
				}
			}
		}


		/// <summary>
		/// Disposes the socket without raising Disconnected.
		/// </summary>
		public void Dispose()
		{
			Socket?.Dispose();
			Socket = null;
		}
	}
}
