/*
 * Splits bytes read from a TCP socket into messages of two wire forms and builds outgoing data for
 * both. When the first byte is the magic value, the message is framed: a 6-byte header of magic,
 * type and 4-byte body length, followed by the body. Any other first byte starts a
 * newline-terminated message, which is yielded with type Anubis. readBuffer and offset keep partly
 * received bytes between enumerations, so a message split across receives is yielded once its last
 * byte arrives.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	public class MessageReader
	{
		/// <summary>
		/// Upper bound on a message body length: larger declared framed lengths, and newline-delimited
		/// messages that run longer without their newline, are rejected as invalid.
		/// </summary>
		public int MaxMessageSize { get; set; } = 1024 * 1024; // 1M

		public enum FormattedMessageType : byte
		{
			Default = 0,
            Control = 1,
			Anubis = 2
		}

		public struct Message
		{
			public Message( FormattedMessageType messageType, ArraySegment<byte> data )
			{
				MessageType = messageType;
				Data = data;
			}

			public FormattedMessageType MessageType { get; private set; }
			public ArraySegment<byte> Data { get; private set; }
		}

		const byte FormattedMessageMagicNumber = 0xBB;
		const int FormattedMessageMagicNumberOffset = 0;
		const int FormattedMessageMagicNumberSize = 1;

		const int FormattedMessageTypeOffset = 1;
		const int FormattedMessageTypeSize = 1;

		const int FormattedMessageBodyLengthOffset = 2;
		const int FormattedMessageBodyLengthSize = 4;

		const int FormattedHeaderSize = FormattedMessageMagicNumberSize + FormattedMessageTypeSize + FormattedMessageBodyLengthSize;

		byte[] readBuffer = new byte[20];
		int offset = 0;
		ITcpSocket socket = null;

		public MessageReader(ITcpSocket socket)
		{
			this.socket = socket;
		}

		public IEnumerable<Message> Messages
		{
			get
			{
				// The body runs at most once, so each enumeration of Messages does a few receives
				// and yields zero or one message. Callers enumerate again to get the next one.
				for (bool loop = true; loop && socket != null; loop = false)
				{
					lock (readBuffer)
					{
						if (offset == 0)
						{
							// Only readBuffer[0] is needed to choose the wire form. The received
							// count is added to offset, which stays 0 if nothing arrived.
							offset += socket.Receive(readBuffer, 0, 2);
						}

						if (offset > 0)
						{
							if (readBuffer[0] == FormattedMessageMagicNumber)
							{
								if (offset < 6)
								{
									offset += socket.Receive(readBuffer, offset, 6 - offset);
								}
								if (offset >= 6)
								{
									var messageTypeByte = readBuffer[1];
									if (!Enum.IsDefined(typeof(FormattedMessageType), messageTypeByte))
									{
										throw new ControlRequestFailedException("Invalid formatted message: invalid message type.");
									}

									var messageType = (FormattedMessageType)messageTypeByte;
									// The body length is read with BitConverter in the machine's
									// byte order, the same order CreateMessageHeader writes.
									int bodyLength = BitConverter.ToInt32(readBuffer, 2);
									// The last check keeps 6 + bodyLength from overflowing int
									// when MaxMessageSize is raised.
									if (bodyLength < 0 || bodyLength > MaxMessageSize || bodyLength > int.MaxValue - FormattedHeaderSize)
									{
										throw new ControlRequestFailedException("Invalid formatted message: invalid body length");
									}

									// Grows the buffer to hold the header plus the body while
									// keeping the bytes already received; e.g. a 100-byte body
									// needs 106 bytes.
									if (readBuffer.Length < 6 + bodyLength)
									{
										byte[] tempBuffer = new byte[6 + bodyLength];
										Array.Copy(readBuffer, tempBuffer, readBuffer.Length);
										readBuffer = tempBuffer;
									}
									// Requests only the body bytes still missing, since offset - 6
									// of them are already buffered.
									if (bodyLength - (offset - 6) > 0)
									{
										offset += socket.Receive(readBuffer, offset, bodyLength - (offset - 6));
									}

									// remaining is the full framed length. If fewer bytes have
									// arrived, nothing is yielded and offset keeps the partial
									// message for the next enumeration.
									int remaining = bodyLength + 6;
									if (offset >= remaining)
									{
										var result = new ArraySegment<byte>(readBuffer, 6, bodyLength);
										// Bytes past this message belong to the next one. They
										// move to a new array of exactly their size, and offset
										// then counts only them.
										if (remaining < offset)
										{
											var tempBuffer = new byte[offset - remaining];
											Array.Copy(readBuffer, remaining, tempBuffer, 0, offset - remaining);
											readBuffer = tempBuffer;
										}
										offset -= remaining;
										yield return new Message(messageType, result);
									}
								}
							}
							else
							{
								if (readBuffer.Length < offset)
								{
									throw new AnubisRequestFailedException("Invalid anubis message format.");
								}
								offset += socket.Receive(readBuffer, offset, readBuffer.Length - offset);
								// A completely full buffer may hold more data, so the buffer
								// doubles and reads again until a read leaves space, unless its
								// first line already runs past MaxMessageSize without a newline.
								while (offset == readBuffer.Length)
								{
									if (offset > MaxMessageSize && Array.IndexOf(readBuffer, (byte)'\n', 0, MaxMessageSize + 1) < 0)
									{
										throw new AnubisRequestFailedException("Invalid anubis message format.");
									}
									byte[] tempBuffer = new byte[readBuffer.Length * 2];
									Array.Copy(readBuffer, tempBuffer, readBuffer.Length);
									readBuffer = tempBuffer;
									offset += socket.Receive(readBuffer, offset, readBuffer.Length - offset);
								}
								// Finds the first newline among the received bytes. A result of -1
								// means the line is incomplete, and its bytes wait for later
								// receives.
								int y = Array.FindIndex(readBuffer, 0, offset, x => x == (byte)'\n');
								// A newline at index 0 (y == 0) is an empty line, not a message; it is
								// dropped so the bytes after it are read as the next message.
								if (y > 0)
								{
									// The newline stays part of the message. For "ab\n" followed
									// by 7 more bytes, y becomes 3, the message is bytes 0–2, and
									// the 7 bytes move to a new buffer with offset 7.
									y++;
									var result = new ArraySegment<byte>(readBuffer, 0, y);
									if (y < offset)
									{
										var tempBuffer = new byte[offset - y];
										Array.Copy(readBuffer, y, tempBuffer, 0, offset - y);
										readBuffer = tempBuffer;
									}
									offset -= y;
									yield return new Message(FormattedMessageType.Anubis, result);
								}
								else if (y == 0)
								{
									// Shifts the buffered bytes left by one over the newline and
									// decrements offset.
									Array.Copy(readBuffer, 1, readBuffer, 0, --offset);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the 6-byte framed header: the magic byte, the type byte, then messageLength as
		/// four BitConverter bytes. The body is sent after it.
		/// </summary>
		public byte[] CreateMessageHeader(int messageLength, FormattedMessageType type = FormattedMessageType.Default)
		{
			byte[] messageHeader = new byte[FormattedHeaderSize];
			messageHeader[FormattedMessageMagicNumberOffset] = FormattedMessageMagicNumber;
			messageHeader[FormattedMessageTypeOffset] = (byte)type;
			Array.Copy(BitConverter.GetBytes(messageLength), 0, messageHeader, FormattedMessageBodyLengthOffset, FormattedMessageBodyLengthSize);
			return messageHeader;
		}

		/// <summary>
		/// Encodes the object's compact text plus a trailing newline as UTF-8, which is the form
		/// the newline path splits on.
		/// </summary>
		public byte[] CreateAnubisMessage(JObject message)
		{
			return Encoding.UTF8.GetBytes(message.ToCompactString() + "\n");
		}
	}
}
