using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Represents an exception that occurs when the client has a higher game version than the server.
	/// </summary>
	public class ClientGameVersionIsGreaterThanServerGameVersionException : Exception
	{
		/// <summary>
		/// Gets the client game version.
		/// </summary>
		/// <value>The client version.</value>
		public GameVersion ClientVersion { get; private set; }

		/// <summary>
		/// Gets the server game version.
		/// </summary>
		/// <value>The server version.</value>
		public GameVersion ServerVersion { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Ixtarex.Engine.ClientGameVersionIsGreaterThanServerGameVersionException"/> class.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="clientVersion">Client version.</param>
		/// <param name="serverVersion">Server version.</param>
		/// <param name="innerException">Inner exception.</param>
		public ClientGameVersionIsGreaterThanServerGameVersionException(string message, GameVersion clientVersion, GameVersion serverVersion, Exception innerException = null) : base(message, innerException)
		{
			ClientVersion = clientVersion;
			ServerVersion = serverVersion;
		}
	}
}
