// Stand-in for the metering server's mobile API, which can't be had here: serves
// /EnMPROMobile/API/ (Login, Logout, Navigation/Quicklinks, Data/Matrix, Data) on the address
// given with --urls, from data loaded from seed.json and then kept in memory.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MobileApiServer
{
    public static class Program
    {
        /// <summary>
        /// Property names as declared (the app reads them with Newtonsoft's default naming).
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            ReadCommentHandling = JsonCommentHandling.Skip,
        };

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The server, not yet started, with a fresh store from seed.json. From a test:
        /// Build(new[] { "--urls", "http://127.0.0.1:0" }), StartAsync, then Urls holds the bound
        /// address; the store is the MobileApiStore service (its Unavailable switch makes the
        /// server answer 503, like a stopped server application).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), JsonOptions);
            var store = new MobileApiStore(seed);
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                if (store.Unavailable)
                {
                    context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                    return;
                }

                await next();
            });
            var api = app.MapGroup("/EnMPROMobile/API");

            api.MapPost("/Login", async (HttpRequest request) =>
            {
                var form = await ReadForm(request);
                return Reply(store.Login(form["username"], form["password"], form["language"]));
            });
            api.MapPost("/Logout", async (HttpRequest request) =>
            {
                var form = await ReadForm(request);
                return Reply(store.Logout(form["token"]));
            });
            api.MapGet("/Navigation/Quicklinks", (string token) => Reply(store.QuickLinks(token)));
            api.MapGet("/Data/Matrix", (string token, string nodeId) => Reply(store.Matrix(token, nodeId)));
            api.MapPost("/Data", async (HttpRequest request, string token) =>
            {
                var form = await ReadForm(request);
                return Reply(store.SaveData(token, form.ToDictionary(f => f.Key, f => f.Value.ToString())));
            });

            return app;
        }

        private static async Task<IFormCollection> ReadForm(HttpRequest request)
        {
            return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
        }

        private static IResult Reply(ApiReply reply)
        {
            return Results.Json(reply, JsonOptions);
        }
    }
}
