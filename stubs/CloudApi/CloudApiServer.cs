// Stand-in for the app's cloud REST API (the real service can't be had): a small ASP.NET Core server
// bound to 127.0.0.1 that holds users and their data in memory and computes each answer from what it
// holds. Routes are those BranelinCloudAPI calls; the content it serves comes from seed.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RenneDex.CloudApi
{
    public sealed class CloudApiServer : IAsyncDisposable
    {
        /// <summary>Environment variable naming the port; default <see cref="DefaultPort"/>.</summary>
        public const string PortSetting = "RENNEDEX_API_PORT";
        public const int DefaultPort = 5227;

        private readonly WebApplication _app;

        private CloudApiServer(WebApplication app, ApiStore store, int port)
        {
            _app = app;
            Store = store;
            Port = port;
        }

        public int Port { get; }

        public string BaseAddress => $"http://127.0.0.1:{Port}/";

        /// <summary>What the server holds (users, sessions, progress).</summary>
        public ApiStore Store { get; }

        public static int PortFromSetting() =>
            int.TryParse(Environment.GetEnvironmentVariable(PortSetting), out var port) ? port : DefaultPort;

        /// <summary>Starts the server in-process on 127.0.0.1; port 0 picks a free one.</summary>
        public static async Task<CloudApiServer> StartAsync(int port, string seedPath = null)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
            var app = builder.Build();

            var seed = Seed.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var store = new ApiStore(seed);
            var gate = new SemaphoreSlim(1, 1);
            // One request at a time: the store is plain collections.
            app.Use(async (context, next) =>
            {
                await gate.WaitAsync();
                try { await next(); }
                finally { gate.Release(); }
            });
            new ApiRoutes(store).Map(app);

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            var server = new CloudApiServer(app, store, new Uri(address).Port);
            store.BaseAddress = server.BaseAddress;
            return server;
        }

        public Task StopAsync() => _app.StopAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public static async Task Main(string[] args)
        {
            await using var server = await StartAsync(PortFromSetting());
            Console.WriteLine($"CloudApi stand-in listening on {server.BaseAddress} (Ctrl+C to stop)");
            await server._app.WaitForShutdownAsync();
        }
    }

    /// <summary>Small helpers the route handlers share (Newtonsoft in and out, as the client).</summary>
    internal static class Http
    {
        public static IResult Json(object value, int status = 200) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);

        public static IResult Text(string value, string contentType = "text/plain") =>
            Results.Content(value, contentType, Encoding.UTF8);

        public static async Task<T> Body<T>(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
        }

        public static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query[name].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static int QueryInt(HttpContext context, string name, int fallback = 0) =>
            int.TryParse(Query(context, name), out var value) ? value : fallback;
    }
}
