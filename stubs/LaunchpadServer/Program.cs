// Stand-in for the Launchpad API server (not to be had here): an ASP.NET Core minimal API on loopback that answers
// every api/v1 call of the app's Code/Http.cs, computing each answer from data/ (read-only) and the request.
// What the app sends (uploads, flights, closed missions) is kept in memory.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Launchpad.Server
{
    public static class LaunchpadServerHost
    {
        /// <summary>
        /// Starts the server on url (port 0: a free port, read it back from app.Urls) with its data from dataDir
        /// (default: the data folder beside the assembly). The LaunchpadServer is in app.Services.
        /// </summary>
        public static WebApplication Start(string url, string dataDir = null)
        {
            var server = new LaunchpadServer(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"));
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(server);
            var app = builder.Build();
            app.MapPost("/api/v1/{call}", async (string call, HttpRequest request) =>
            {
                using (var reader = new StreamReader(request.Body))
                {
                    return server.Handle(call, await reader.ReadToEndAsync());
                }
            });
            app.Start();
            return app;
        }

        /// <summary>
        /// dotnet run --project stubs/LaunchpadServer -- [--urls http://127.0.0.1:5080] [--data DIR]
        /// </summary>
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            string data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls") url = args[++i];
                else if (args[i] == "--data") data = args[++i];
            }
            var app = Start(url, data);
            Console.WriteLine("Launchpad server stand-in listening on " + string.Join(", ", app.Urls) + " (Ctrl+C stops it)");
            app.WaitForShutdown();
        }
    }
}
