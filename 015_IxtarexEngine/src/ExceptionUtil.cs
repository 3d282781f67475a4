/*
 * Reports that no exception can be handled; it returns false for any input.
 */
using System;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public static class ExceptionUtil
	{
		public static bool CanHandleException(Exception exception)
		{
			return false;
		}
	}
}
