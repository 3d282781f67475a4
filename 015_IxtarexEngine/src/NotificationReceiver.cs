/*
 * Keeps the old static entry points working by forwarding Instance and InstancePtr to
 * NativeNotificationSystem; it holds no state of its own.
 */
using System;
using MonoTouch;

namespace Ixtarex.Engine
{
	[Obsolete("Use NativeNotificationSystem instead.")]
	public class NotificationReceiver 
	{
		#region Public properties

		[Obsolete("Use NativeNotificationSystem.Instance instead.")]
		public static NativeNotificationSystem Instance { get { return NativeNotificationSystem.Instance; } }

		[Obsolete("Use NativeNotificationSystem.InstancePtr instead.")]
		public static IntPtr InstancePtr { get { return NativeNotificationSystem.InstancePtr; } }
		#endregion
	}
}
