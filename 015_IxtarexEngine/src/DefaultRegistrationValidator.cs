/*
 * Decides registration by device token alone: a non-null system registers only while its token is
 * null or empty, and unregisters only once it has one.
 */
using System;

namespace Ixtarex.Engine
{
	// Default validator. Permissive.
	public class DefaultRegistrationValidator : IRegistrationValidator
	{
		public static readonly DefaultRegistrationValidator Default = new DefaultRegistrationValidator();

		public virtual bool ShouldRegister(INotificationSystem system)
		{
			return system != null && String.IsNullOrEmpty(system.DeviceToken);
		}

		public virtual bool ShouldUnregister(INotificationSystem system)
		{
			return system != null && !String.IsNullOrEmpty(system.DeviceToken);
		}

	}
}
