using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a component method as a remote call: Caller is who may make it, Callee where it
	/// runs. A call made where the method does not run is sent over the network instead.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class RemoteAttribute : Attribute
	{
		[Flags]
		public enum Permission
		{
			None = 0,
			Client = 1,
			/// <summary>
			/// The client that owns the object.
			/// </summary>
			Owner = 2,
			Server = 4,
			ServerSlave = 8,
			Slave = ServerSlave,
			Any = Client | Owner | Server | ServerSlave,
		}

		public Permission Caller { get; private set; }
		public Permission Callee { get; private set; }

		/// <summary>
		/// Sent on the reliable transport; true unless the method says otherwise.
		/// </summary>
		public bool Reliable { get; private set; }

		/// <summary>
		/// A request that fails is tried again.
		/// </summary>
		public bool Guaranteed { get; private set; }

		/// <summary>
		/// Any side calls, the server runs it; with net, the server calls and the clients run it.
		/// </summary>
		public RemoteAttribute(bool net = false)
			: this(net ? Permission.Server : Permission.Any, net ? Permission.Client : Permission.Server)
		{
		}

		/// <summary>
		/// Callers in protocol may call, the server runs it; reliable picks the transport.
		/// </summary>
		public RemoteAttribute(Permission protocol, bool reliable)
			: this(protocol, Permission.Server, !reliable)
		{
		}

		public RemoteAttribute(Permission caller, Permission callee, bool isUnreliable = false, bool guaranteed = false)
		{
			Caller = caller;
			Callee = callee;
			Reliable = !isUnreliable;
			Guaranteed = guaranteed;
		}
	}
}
