using System.IO;
using Google.Protobuf;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// Framing of messages on a stream: each message is preceded by its length as a varint.
    /// </summary>
    public static class Protocol
    {
        public static void WriteMessage(Stream stream, IMessage message)
        {
            message.WriteDelimitedTo(stream);
        }
    }
}
