// Stand-in for the phone's network route to the cloud API: every request the app sends through Flurl.Http
// goes to the CloudApi stand-in on 127.0.0.1:<port>, whatever scheme and host the code names (so no run
// calls an address the code names); while the phone's network is off (Essentials' Connectivity) each request fails
// as on a phone with no network. Compiled into the phone host and the tests, which hold Flurl.Http
// through the app; not into the server itself. Link it with
//   <Compile Include="../../stubs/CloudApi/Loopback/FlurlLoopback.cs" Link="FlurlLoopback.cs" />
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl.Http.Configuration;

namespace RenneDex.CloudApi
{
    public static class FlurlLoopback
    {
        private static int _port;
        private static int _inFlight;

        /// <summary>How many requests are on their way (the host waits for them before it reads the screen).</summary>
        public static int InFlight => Volatile.Read(ref _inFlight);

        /// <summary>The port requests go to; may change between runs (clients already made follow it).</summary>
        public static int Port => Volatile.Read(ref _port);

        /// <summary>Points Flurl's clients at 127.0.0.1:<paramref name="port"/>.</summary>
        public static void Redirect(int port)
        {
            Volatile.Write(ref _port, port);
            FlurlHttp.Configure(settings => settings.HttpClientFactory = new LoopbackClientFactory());
        }

        private sealed class LoopbackClientFactory : DefaultHttpClientFactory
        {
            public override HttpMessageHandler CreateMessageHandler() =>
                new LoopbackHandler { InnerHandler = base.CreateMessageHandler() };
        }

        private sealed class LoopbackHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    throw new HttpRequestException("Network is unreachable", new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.NetworkUnreachable));
                }
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = Uri.UriSchemeHttp, Host = "127.0.0.1", Port = Port }.Uri;
                Interlocked.Increment(ref _inFlight);
                try
                {
                    return await base.SendAsync(request, cancellationToken);
                }
                finally
                {
                    Interlocked.Decrement(ref _inFlight);
                }
            }
        }
    }
}
