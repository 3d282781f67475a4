/*
 * Adds a cancellable ReceiveAsync to UdpClient by wrapping the plain receive task with
 * WithCancellation and the given token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using Ixtarex.Util;

namespace Ixtarex
{
    public static class UdpClientUtil
    {
        public static async Task<UdpReceiveResult> ReceiveAsync(this UdpClient udpSocket, CancellationToken ct)
        {
            return await udpSocket.ReceiveAsync().WithCancellation(false, ct);
        }
    }
}
