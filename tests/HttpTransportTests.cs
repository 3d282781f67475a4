/*
 * Runs the HTTP RPC transport against a real HttpListener on a free loopback port. A call travels
 * as a length-delimited WrappedRequest holding the full method name, the payload bytes and the
 * metadata, with the client token in a header. The reply is a WrappedResponse whose payload is
 * parsed into the typed response. Each test starts ServeOnce before making the call and awaits it
 * afterwards to check what arrived. Failures come back as RpcException: an HTTP error gives
 * Unavailable, a non-Ok body status gives that status with its detail, and no listener gives
 * Internal.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Core.Client;
using Ixtarex.Rpc.Transport.Http.Client;
using Portal.Common;
using Xunit;

namespace Tests
{
    public class HttpTransportTests
    {
        private class Token : IClientAuthentication
        {
            /// <summary>
            /// A fixed token, so the tests can check the exact header value the server receives.
            /// </summary>
            public Task<string> GenerateToken(CancellationToken ct) => Task.FromResult("token-1");
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the listener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Answers one request on 127.0.0.1 with what reply makes of the received request and
        /// token header, and hands back the request.
        /// </summary>
        private static async Task<(WrappedRequest request, string token)> ServeOnce(
            HttpListener listener, Func<WrappedRequest, (int status, WrappedResponse response)> reply)
        {
            var context = await listener.GetContextAsync();
            // The request body is length-delimited, while the response below is written as plain
            // bytes.
            var request = WrappedRequest.Parser.ParseDelimitedFrom(context.Request.InputStream);
            var token = context.Request.Headers[HttpTransport.AuthenticationTokenKey];
            var (status, response) = reply(request);
            // The status is set before anything is written, because the headers go out with the
            // first body bytes.
            context.Response.StatusCode = status;
            if (response != null)
            {
                // A null response leaves the body empty, which the HTTP error test relies on.
                var body = response.ToByteArray();
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
            return (request, token);
        }

        private static HttpListener Listen(out Uri uri)
        {
            // HttpListener requires its prefixes to end in a slash.
            uri = new Uri($"http://127.0.0.1:{FreePort()}/rpc/");
            var listener = new HttpListener();
            listener.Prefixes.Add(uri.ToString());
            listener.Start();
            return listener;
        }

        [Fact]
        public async Task ClientCallTravelsAsWrappedRequestAndReadsTheAnswer()
        {
            using (var listener = Listen(out var uri))
            using (var transport = new HttpTransport(uri, new Token()))
            {
                // ServeOnce is not awaited here, so the listener is already waiting when the
                // client call goes out.
                var served = ServeOnce(listener, request => (200, new WrappedResponse { Payload = new EchoResponse().ToByteString() }));
                var client = new Profiling.ProfilingClient(transport);

                var response = await client.EchoAsync(new EchoRequest(), CancellationToken.None);

                var (request, token) = await served;
                Assert.IsType<EchoResponse>(response);
                // The method travels as the full service path, and the payload is the serialised
                // request.
                Assert.Equal("Portal.Common.Profiling.Echo", request.Method);
                Assert.Equal(new EchoRequest(), EchoRequest.Parser.ParseFrom(request.Payload));
                Assert.Equal("token-1", token);
            }
        }

        [Fact]
        public async Task CallMetadataReachesTheServer()
        {
            using (var listener = Listen(out var uri))
            using (var transport = new HttpTransport(uri, new Token()))
            {
                var served = ServeOnce(listener, request => (200, new WrappedResponse()));
                var options = new CallOptions();
                options.Metadata.SetClientId("client-7");
                // The method descriptor is taken from the service descriptor so the transport can
                // be called directly with custom CallOptions.
                var method = Profiling.ServiceDescriptor.FindMethodByName("TestProfile");

                var result = await transport.InvokeAsync<TestProfileRequest, TestProfileResponse>(
                    new TestProfileRequest { LocalProfile = new LocalProfile() }, new CallContext(method, options, CancellationToken.None));

                var (request, _) = await served;
                Assert.IsType<TestProfileResponse>(result.Message);
                // SetClientId puts the id into the metadata under the client_id key.
                Assert.Equal("client-7", request.Metadata["client_id"]);
                Assert.NotNull(TestProfileRequest.Parser.ParseFrom(request.Payload).LocalProfile);
                // GetClientId returns the given default when no id has been set.
                Assert.Equal("fallback", new CallOptions().Metadata.GetClientId("fallback"));
            }
        }

        [Fact]
        public async Task CancellingTheCallEndsARequestInFlight()
        {
            using (var listener = Listen(out var uri))
            using (var transport = new HttpTransport(uri, new Token()))
            using (var cts = new CancellationTokenSource())
            {
                // The server takes the request and does not answer.
                var received = listener.GetContextAsync();
                var call = new Profiling.ProfilingClient(transport).EchoAsync(new EchoRequest(), cts.Token);
                // Awaiting the received context makes sure the request is in flight before
                // cancellation.
                await received;

                cts.Cancel();
                // The 10-second bound makes a call that ignores cancellation fail the assertion
                // instead of hanging the test.
                Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(10))));
                // ThrowsAny also accepts subclasses such as TaskCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => call);
            }
        }

        [Fact]
        public async Task FailuresBecomeRpcExceptionsWithTheirStatus()
        {
            // Each call builds a new client over a new transport at the given address.
            var client = new Func<Uri, Profiling.ProfilingClient>(uri => new Profiling.ProfilingClient(new HttpTransport(uri, new Token())));

            using (var listener = Listen(out var uri))
            {
                // An HTTP error status.
                var served = ServeOnce(listener, request => (500, null));
                var error = await Assert.ThrowsAsync<RpcException>(() => client(uri).EchoAsync(new EchoRequest(), CancellationToken.None));
                await served;
                Assert.Equal(StatusCode.Unavailable, error.StatusCode);

                // A status other than Ok in the answer.
                served = ServeOnce(listener, request => (200, new WrappedResponse { Status = StatusCode.Unauthenticated, StatusDetail = "expired" }));
                error = await Assert.ThrowsAsync<RpcException>(() => client(uri).EchoAsync(new EchoRequest(), CancellationToken.None));
                await served;
                Assert.Equal(StatusCode.Unauthenticated, error.StatusCode);
                Assert.Equal("expired", error.Message);
            }

            // No server listening.
            var down = new Uri($"http://127.0.0.1:{FreePort()}/rpc/");
            var failure = await Assert.ThrowsAsync<RpcException>(() => client(down).EchoAsync(new EchoRequest(), CancellationToken.None));
            Assert.Equal(StatusCode.Internal, failure.StatusCode);
            Assert.IsAssignableFrom<System.Net.Http.HttpRequestException>(failure.InnerException);
        }
    }
}
