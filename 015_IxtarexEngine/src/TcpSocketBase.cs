/*
 * Holds the shared sending and dispatch logic for TCP sockets and leaves the actual I/O to
 * subclasses through _Send, Receive, PollWrite and the connection properties. Outgoing data is
 * framed with a header from MessageReader and appended to the buffers list under a lock on that
 * list. SendBuffers then pushes as much as the subclass accepts and trims what was written. Update
 * must be called repeatedly: it retries pending sends, raises events for each message the reader
 * has assembled and reports a possible disconnection when the socket is not writable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
namespace Ixtarex.Engine
{
	public abstract class TcpSocketBase : ITcpSocket
	{
		/// <summary>
		/// Pending outgoing segments in send order; the list itself is the lock object for every
		/// access, and Close clears it.
		/// </summary>
		protected List<ArraySegment<byte>> buffers = new List<ArraySegment<byte>>();
		protected MessageReader messageReader;

		protected TcpSocketBase()
		{
		}

		#region Events

		public event EventHandler Connected;

		public event EventHandler Disconnected;

		public event EventHandler SendBufferEmpty;

		public event EventHandler DisconnectionDetected;

		public event ItemEventHandler<ArraySegment<byte>> DataReceived;

		public event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;

		public event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;

		#endregion

		#region Properties

		public TransportProtocol TransportProtocol { get { return TransportProtocol.Reliable; } }

		public abstract int Available { get; }

		/// <summary>
		/// Gets the local endpoint (ip + port)
		/// </summary>
		public abstract EndPoint LocalEndPoint { get; }

		/// <summary>
		/// Gets the remote endpoint (ip + port)
		/// </summary>
		public abstract EndPoint RemoteEndPoint { get; }

		public MessageReader MessageReader { get { return messageReader; } }

		/// <summary>
		/// Total pending bytes across all segments; the lock is re-entrant, so SendBuffers can read
		/// this while it already holds the lock.
		/// </summary>
		public int BytesToSend
		{
			get
			{
				lock (buffers)
				{
					return buffers.AggregateCount();
				}
			}
		}

		#endregion

		public virtual void Close()
		{
			buffers.Clear();
		}

		public virtual void Update()
		{
			// Nothing is sent or dispatched while IsConnected is false.
			if (IsConnected)
			{
				lock (buffers)
				{
					try
					{
						if (buffers.Count > 0)
						{
							// copyOnFail is false here, because any segments left over from an
							// earlier Send were already copied there.
							SendBuffers(false);
						}
					}
					catch (Exception e)
					{
						throw;
					}
				}

				foreach (var msg in messageReader.Messages)
				{
					OnDataReceived(msg);
				}

				// A socket that is not writable within PollMicroseconds raises
				// DisconnectionDetected; nothing is closed here, so closing is left to the
				// handlers.
				if (!PollWrite(PollMicroseconds))
				{
					OnDisconnectionDetected();
				}
			}
		}

		public abstract Task CloseAsync(CancellationToken ct);

		#region Sending

		/// <summary>
		/// Header and payload are added under one lock so no other send can slip between them; the
		/// return value is the payload size, not counting the header.
		/// </summary>
		protected int Send(ArraySegment<byte> segment, byte[] header)
		{
			lock (buffers)
			{
				buffers.Add(new ArraySegment<byte>(header));
				buffers.Add(segment);
				SendBuffers();
			}
			return segment.Count;
		}

		protected int Send(List<ArraySegment<byte>> segments, byte[] header)
		{
			lock (buffers)
			{
				buffers.Add(new ArraySegment<byte>(header));
				buffers.AddRange(segments);
				SendBuffers();
			}
			return segments.AggregateCount();
		}

		public virtual int Send(ArraySegment<byte> segment)
		{
			var header = messageReader.CreateMessageHeader(segment.Count, MessageReader.FormattedMessageType.Default);
			return Send(segment, header);
		}

		public virtual int Send(List<ArraySegment<byte>> segments)
		{
			var header = messageReader.CreateMessageHeader(segments.AggregateCount(), MessageReader.FormattedMessageType.Default);
			return Send(segments, header);
		}

		public virtual int SendControlMessage(byte[] buffer)
		{
			var header = messageReader.CreateMessageHeader(buffer.Length, MessageReader.FormattedMessageType.Control);
			return Send(new ArraySegment<byte>(buffer), header);
		}

		/// <summary>
		/// The bytes from CreateAnubisMessage are queued as they are, with no separate header; a
		/// SocketException is logged with the compact JSON and rethrown.
		/// </summary>
		public virtual int SendAnubisMessage(JObject message)
		{
			var data = messageReader.CreateAnubisMessage(message);
			try
			{
				lock (buffers)
				{
					buffers.Add(new ArraySegment<byte>(data));
					SendBuffers();
				}
			}
			catch (SocketException e)
			{
				Log.ErrorWhen(e != null, "Failed to send anubis message " + Util.Json.ToCompactString(message), exception: e);
				throw;
			}
			return data.Length;
		}



		#endregion

		// Sends the buffered data through _Send and returns the number of bytes sent
		private int SendBuffers(bool copyOnFail = true)
		{
			lock (buffers)
			{
				var bytesSend = _Send(buffers);
				if (bytesSend > 0)
				{
					// When everything went out, the list is cleared without walking it.
					if (bytesSend == BytesToSend)
					{
						buffers.Clear();
					}
					else
					{
						var bytesSent = bytesSend;
						while (bytesSent > 0 && buffers.Count > 0)
						{
							var curSegment = buffers[0];
							if (curSegment.Count <= bytesSent)
							{
								bytesSent -= curSegment.Count;
								buffers.RemoveAt(0);
							}
							else
							{
								buffers[0] = new ArraySegment<byte>(curSegment.Array, curSegment.Offset + bytesSent, curSegment.Count - bytesSent);
								bytesSent = 0;
							}
						}
					}
				}

				// SendBufferEmpty fires whenever a call leaves nothing pending.
				if (buffers.Count == 0)
				{
					OnSendBufferEmpty();
				}
				else if (copyOnFail)
				{
					// Copy buffer of send failure
					// NOTE: The underline socket structure is holding reference to ArraySegments in the net pool, we can't release the from the pool until the destruction of the socket.
					// So we need to copy the data from the segments under the socket to let the old buffer under the socket to be released
					for (int i = 0; i < buffers.Count; ++i)
					{
						// ArraySegment.ToArray copies only the segment's range, so each
						// replacement segment starts at offset 0.
						buffers[i] = new ArraySegment<byte>(buffers[i].ToArray());
					}
				}

				return bytesSend;
			}
		}

		protected abstract int _Send(List<ArraySegment<byte>> buffers);

		#region protected functions

		protected virtual void OnDisconnected()
		{
			Disconnected?.Invoke(this, null);
		}

		protected virtual void OnDisconnectionDetected()
		{
			DisconnectionDetected?.Invoke(this, null);
		}

		protected virtual void OnConnected()
		{
			Connected?.Invoke(this, null);
		}

		protected virtual void OnSendBufferEmpty()
		{
			SendBufferEmpty?.Invoke(this, null);
		}

		/// <summary>
		/// Routes by message type: Control and Anubis messages get their own events and are not
		/// also raised as DataReceived.
		/// </summary>
		protected virtual void OnDataReceived(MessageReader.Message message)
		{
			if(message.MessageType == MessageReader.FormattedMessageType.Control)
			{
				ControlMessageReceived?.Invoke(this, new ItemEventArgs<ArraySegment<byte>>(message.Data));
				return;
			}

			if(message.MessageType == MessageReader.FormattedMessageType.Anubis)
			{
				AnubisMessageReceived?.Invoke(this, new ItemEventArgs<ArraySegment<byte>>(message.Data));
				return;
			}

			DataReceived?.Invoke(this, new ItemEventArgs<ArraySegment<byte>>(message.Data));
		}

		#endregion

		public abstract bool PollWrite(int microseconds);

		/// <summary>
		/// Timeout for Update's writability check: 1000 microseconds (1 ms) by default.
		/// </summary>
		public int PollMicroseconds = 1000;
		public abstract bool HasSocket { get; }

		public abstract bool IsConnected { get; }

		public abstract int Receive(byte[] buffer, int offset, int size);

	}
}
