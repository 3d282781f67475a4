using System;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// The token a long-lived stream (a chat room's listen stream) was opened with has expired.
	/// </summary>
	public class ExpiredTokenException : Exception
	{
		public ExpiredTokenException(string message, Exception innerException = null) : base(message, innerException) { }
	}

	/// <summary>
	/// The session's authorization token behind a long-lived stream has expired.
	/// </summary>
	public class ExpiredAuthTokenException : Exception
	{
		public ExpiredAuthTokenException(string message, Exception innerException = null) : base(message, innerException) { }
	}
}
