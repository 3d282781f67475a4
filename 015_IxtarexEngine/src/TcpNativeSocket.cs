/*
 * Wraps a socket handle that lives in the nativeengine library and adapts it to the TcpSocketBase
 * send/receive contract. The constructor has the native side build an object around an integer
 * socket handle and keeps the returned pointer in self. Every native call fetches that pointer
 * through INativeReference.Self, which throws once the handle is destroyed. Query methods pass the
 * address of a stack-local struct for the native code to fill in. Receive and _Send turn native
 * byte counts and error codes into returned counts or a SocketException, and Close/CloseAsync
 * raise Disconnected only when the native close reports success.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
namespace Ixtarex.Engine
{
	public class TcpNativeSocket : TcpSocketBase, IDisposable, INativeReference
	{
		#region Native extensions

		#region Destruct

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TcpNativeSocket_Destruct(IntPtr self);

		#endregion

		#region Construct

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TcpNativeSocket_Construct(int socket);

		#endregion

		#region Properties

		/// <summary>
		/// Sequential layout keeps IP before Port in declaration order so the native side can write
		/// the fields directly; IP is widened to long when handed to the IPEndPoint constructor.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SocketAddress
		{
			public uint IP;
			public ushort Port;
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool TcpNativeSocket_CloseSocket(IntPtr self);

		/// <summary>
		/// Filled by TcpNativeSocket_SendData: Size is the number of bytes written, or negative
		/// with LastError holding a SocketError code.
		/// </summary>
		public struct SendDataInfo
		{
			public int Size;
			public int LastError;
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TcpNativeSocket_SendData(IntPtr self, IntPtr data, int offset, int size, IntPtr ret);

		/// <summary>
		/// Filled by TcpNativeSocket_ReceiveData: Data points at native memory holding Size bytes;
		/// Size 0 means the peer closed, and a negative Size means LastError holds the error code.
		/// </summary>
		public struct ReceiveDataInfo
		{
			public int Size;
			public int LastError;
			public IntPtr Data;
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TcpNativeSocket_ReceiveData(IntPtr self, int size, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int TcpNativeSocket_GetAvailable(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool TcpNativeSocket_GetPollWrite(IntPtr self, int microseconds);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool TcpNativeSocket_GetHasSocket(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TcpNativeSocket_GetLocalEndPoint(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TcpNativeSocket_GetRemoteEndPoint(IntPtr self, IntPtr ret);

		#endregion

		#endregion

		private enum ConnectionState
		{
			Disconnected,
			Connected
		}

		#region Properties

		public override bool IsConnected
		{
			get
			{
				// Once PollWrite(0) reports the socket writable, the state latches to Connected;
				// it returns to Disconnected only when a close call gets true from CloseSocket.
				if (State == ConnectionState.Disconnected && PollWrite(0))
					State = ConnectionState.Connected;
				return State == ConnectionState.Connected;
			}
		}

		public override EndPoint LocalEndPoint
		{
			get
			{
				var address = GetLocalEndPoint();
				return new IPEndPoint(address.IP, address.Port);
			}
		}

		public override EndPoint RemoteEndPoint
		{
			get
			{
				var address = GetRemoteEndPoint();
				return new IPEndPoint(address.IP, address.Port);
			}
		}

		public int DisconnectErrorSocketAfterMs { get; set; } = 5000;

		public override int Available
		{
			get { return GetAvailable(); }
		}

		public override bool PollWrite(int microseconds)
		{
			return GetPollWrite(microseconds);
		}

		public override bool HasSocket
		{
			get { return GetHasSocket(); }
		}

		#endregion

		/// <summary>
		/// When false, CloseHandle leaves the native object alone, and InitSelf has already
		/// suppressed finalization.
		/// </summary>
		private bool autoDestroy = true;
		private ConnectionState State;
		/// <summary>
		/// Time of the first receive error in a run of errors; it is reset to default after any
		/// successful read.
		/// </summary>
		private DateTime errorTime;

		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;

		/// <summary>
		/// Builds the native object first (ConstructNative is virtual, so a subclass can replace
		/// it) and then attaches a MessageReader to this socket.
		/// </summary>
		public TcpNativeSocket(int socket)
		{
			ConstructNative(socket);
			messageReader = new MessageReader(this);
		}

		public override int Receive(byte[] buffer, int offset, int bufferSize)
		{
			var info = ReceiveData(bufferSize);
			// Example: ReceiveData(4096) with 300 bytes pending copies 300 bytes into buffer
			// starting at offset and returns 300.
			if (info.Size > 0)
			{
				Marshal.Copy(info.Data, buffer, offset, info.Size);
				errorTime = default(DateTime);
				return info.Size;
			}

			// A zero-length read is how the native side reports that the peer closed, so the
			// socket is closed and 0 is returned.
			if (info.Size == 0)
			{
				// Disconnected
				Close();
				return 0;
			}

			var socketError = (SocketError)info.LastError;
			if (errorTime == default(DateTime))
				errorTime = DateTime.Now;
			else
			{
				var ms = (DateTime.Now - errorTime).TotalMilliseconds;
				var limit = DisconnectErrorSocketAfterMs;
			}

			// Transient conditions count as no data yet and return 0, so the caller can retry on
			// its next poll; any other code is raised as a SocketException.
			switch (socketError)
			{
				case SocketError.WouldBlock:
					return 0;
				case SocketError.IOPending:
					return 0;
				case SocketError.NoBufferSpaceAvailable:
					return 0;
				case SocketError.TryAgain:
					return 0;
				default:
					throw new SocketException(socketError.ToInt());
			}
		}

		public override Task CloseAsync(CancellationToken ct)
		{
			if (CloseSocket())
			{
				State = ConnectionState.Disconnected;
				OnDisconnected();
			}
			return Task.FromResult(true);
		}

		public override void Close()
		{
			base.Close();

			// base.Close clears pending send buffers first; the Disconnected state and event
			// follow only if the native close reports success.
			if (CloseSocket())
			{
				State = ConnectionState.Disconnected;
				OnDisconnected();
			}
		}

		private int _Send(byte[] bytes, int offset, int count)
		{
			// Pinning stops the GC from moving the array while native code reads it. The pointer
			// is the start of the array, and offset is applied on the native side. The pin is
			// released right after the call.
			var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			var dataPointer = handle.AddrOfPinnedObject();

			var info = SendData(dataPointer, offset, count);

			handle.Free();

			// For IOPending, NoBufferSpaceAvailable and TryAgain the negative Size is returned
			// unchanged, while WouldBlock maps to 0; the list overload treats both results as a
			// signal to stop for now.
			if (info.Size < 0)
			{
				var socketError = (SocketError)info.LastError;
				switch (socketError)
				{
					case SocketError.IOPending:
						break;
					case SocketError.NoBufferSpaceAvailable:
						break;
					case SocketError.TryAgain:
						break;
					case SocketError.WouldBlock:
						return 0;
					default:
						throw new SocketException(socketError.ToInt());
				}
			}
			return info.Size;
		}

		/// <summary>
		/// Sends the segments in order and stops at the first one that is not fully written,
		/// returning the total so SendBuffers can trim. Example: segments of 4 and 10 bytes where
		/// the second call writes 6 bytes return 10.
		/// </summary>
		protected override int _Send(System.Collections.Generic.List<System.ArraySegment<byte>> buffers)
		{
			var bytesSent = 0;

			foreach (var cur in buffers)
			{
				var count = _Send(cur.Array, cur.Offset, cur.Count);
				if (count <= 0)
					break; //Send data next time
				else if (count != cur.Count)
				{
					bytesSent += count;
					break; //Send more data next time
				}
				bytesSent += count;
			} //foreach (buffers)

			return bytesSent;
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// self is zero after CloseHandle, so any native call made after disposal throws
				// ObjectDisposedException instead of passing a zero pointer.
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		protected event Action Disposing;

		private void CloseHandle()
		{
			// Destroys the native object at most once, and only when this instance owns it.
			if (self != IntPtr.Zero && autoDestroy)
			{
				TcpNativeSocket_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// The disposed flag turns repeated calls into no-ops; the Disposing event is raised only
		/// on explicit disposal, while the native handle is released either way.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// release managed resources
					if (Disposing != null)
						Disposing();
				}
				// release unmanaged resources

				CloseHandle();

				disposed = true;
			}
		}

		/// <summary>
		/// The finalizer only prints a warning; native cleanup happens through Dispose.
		/// </summary>
		~TcpNativeSocket()
		{
			Console.WriteLine("WARNING: Object of type TcpNativeSocket was not disposed");
		}

		protected virtual void ConstructNative(int socket)
		{
			InitSelf(TcpNativeSocket_Construct(socket), true);
		}

		public bool CloseSocket()
		{
			return TcpNativeSocket_CloseSocket(((INativeReference)this).Self);
		}

		/// <summary>
		/// result lives on the stack, so its address stays valid for the synchronous native call
		/// that fills it; ReceiveData and both endpoint getters use the same pattern.
		/// </summary>
		public unsafe SendDataInfo SendData(IntPtr data, int offset, int size)
		{
			IntPtr self = ((INativeReference)this).Self;
			SendDataInfo result = new SendDataInfo();
			IntPtr ret = new IntPtr((void*)&result);
			TcpNativeSocket_SendData(self, data, offset, size, ret);
			return result;
		}

		public unsafe ReceiveDataInfo ReceiveData(int size)
		{
			IntPtr self = ((INativeReference)this).Self;
			ReceiveDataInfo result = new ReceiveDataInfo();
			IntPtr ret = new IntPtr((void*)&result);
			TcpNativeSocket_ReceiveData(self, size, ret);
			return result;
		}

		public int GetAvailable()
		{
			return TcpNativeSocket_GetAvailable(((INativeReference)this).Self);
		}

		public bool GetPollWrite(int microseconds)
		{
			return TcpNativeSocket_GetPollWrite(((INativeReference)this).Self, microseconds);
		}

		public bool GetHasSocket()
		{
			return TcpNativeSocket_GetHasSocket(((INativeReference)this).Self);
		}

		public unsafe SocketAddress GetLocalEndPoint()
		{
			IntPtr self = ((INativeReference)this).Self;
			SocketAddress result = new SocketAddress();
			IntPtr ret = new IntPtr((void*)&result);
			TcpNativeSocket_GetLocalEndPoint(self, ret);
			return result;
		}

		public unsafe SocketAddress GetRemoteEndPoint()
		{
			IntPtr self = ((INativeReference)this).Self;
			SocketAddress result = new SocketAddress();
			IntPtr ret = new IntPtr((void*)&result);
			TcpNativeSocket_GetRemoteEndPoint(self, ret);
			return result;
		}
	}
}
