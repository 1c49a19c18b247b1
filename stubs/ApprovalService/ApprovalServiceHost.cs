// Stand-in for the approvals web service. Implements the routes MobileAPIService calls, computed
// from a seed file loaded into memory; state changes live only for the run (the file is never written).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ApprovalService
{
    public static class ApprovalServiceHost
    {
        // Collection name -> name of its id field in the client JSON shapes.
        static readonly (string Kind, string IdKey)[] Kinds =
        {
            ("Furlough", "ID"), ("TravelOrder", "Id"), ("P04Requirement", "ID"), ("P04Internal", "ID"),
        };

        const string BadLogin = "Neplatné přihlašovací jméno nebo heslo.";
        const string BadToken = "Neplatný nebo neznámý token. Přihlaste se prosím znovu.";
        const string NeedCredentials = "Pro přihlášení je nutné zadat přihlašovací jméno a heslo.";

        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions In = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public class AuthRequest { public string Login { get; set; } public string Password { get; set; } }
        public class DecisionRequest { public List<string> Ids { get; set; } public string Reason { get; set; } public bool Decision { get; set; } }

        /// <summary>Builds (does not start) the service. After StartAsync, app.Urls holds the bound address.</summary>
        public static WebApplication Create(string dataPath, string url)
        {
            var seed = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
            var version = seed["AppVersion"]?.DeepClone() ?? new JsonObject();
            var users = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
            foreach (var u in seed["Users"]?.AsArray() ?? new JsonArray())
            {
                var user = u.DeepClone().AsObject();
                foreach (var (kind, _) in Kinds)
                    if (user[kind] is not JsonArray) user[kind] = new JsonArray();
                users[(string)user["Login"]] = user;
            }
            var tokens = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
            var gate = new object();

            // No file watching for appsettings (tests may start many instances).
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = new[] { "--hostBuilder:reloadConfigOnChange=false" },
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            IResult Json(JsonNode node) => Results.Text(node.ToJsonString(Out), "application/json; charset=utf-8");
            IResult Text401(string msg) => Results.Text(msg, "text/plain; charset=utf-8", null, StatusCodes.Status401Unauthorized);
            JsonObject UserOf(string token) => token != null && tokens.TryGetValue(token, out var u) ? u : null;

            app.MapGet("api/service/Auth", () => Json(new JsonObject
            {
                ["Token"] = null, ["FirstName"] = null, ["LastName"] = null, ["SAPId"] = null,
                ["Login"] = null, ["Message"] = NeedCredentials, ["Status"] = false,
            }));

            app.MapPost("api/service/Auth", async (HttpRequest req) =>
            {
                var body = await Read<AuthRequest>(req);
                if (body == null) return Results.Text(NeedCredentials, "text/plain; charset=utf-8", null, 400);
                lock (gate)
                {
                    if (body.Login == null || !users.TryGetValue(body.Login, out var user)
                        || (string)user["Password"] != body.Password)
                        return Text401(BadLogin);
                    var token = Guid.NewGuid().ToString("N");
                    tokens[token] = user;
                    return Json(new JsonObject
                    {
                        ["Token"] = token,
                        ["FirstName"] = (string)user["FirstName"],
                        ["LastName"] = (string)user["LastName"],
                        ["SAPId"] = user["SAPId"]?.ToString(),
                        ["Login"] = (string)user["Login"],
                        ["Message"] = "Přihlášení proběhlo úspěšně.",
                        ["Status"] = true,
                    });
                }
            });

            app.MapGet("api/service/{token}/GetAppVersion", (string token) =>
            {
                lock (gate) return UserOf(token) == null ? Text401(BadToken) : Json(version.DeepClone());
            });

            app.MapGet("api/service/{token}/GetAll", (string token) =>
            {
                lock (gate)
                {
                    var user = UserOf(token);
                    if (user == null) return Text401(BadToken);
                    var all = new JsonObject();
                    foreach (var (kind, _) in Kinds) all[kind] = new JsonObject { ["Items"] = user[kind].DeepClone() };
                    return Json(all);
                }
            });

            foreach (var (kind, idKey) in Kinds)
            {
                app.MapGet($"api/service/{{token}}/Get{kind}", (string token) =>
                {
                    lock (gate)
                    {
                        var user = UserOf(token);
                        return user == null ? Text401(BadToken) : Json(new JsonObject { ["Items"] = user[kind].DeepClone() });
                    }
                });

                app.MapPost($"api/service/{{token}}/Set{kind}", async (string token, HttpRequest req) =>
                {
                    lock (gate) if (UserOf(token) == null) return Text401(BadToken);
                    var body = await Read<DecisionRequest>(req);
                    if (body == null) return Results.Text("Chybný formát požadavku.", "text/plain; charset=utf-8", null, 400);
                    lock (gate)
                    {
                        var user = UserOf(token);
                        if (user == null) return Text401(BadToken);
                        var pending = user[kind].AsArray();
                        var results = new JsonArray();
                        foreach (var id in body.Ids ?? new List<string>())
                        {
                            var item = pending.FirstOrDefault(p => p?[idKey]?.ToString() == id);
                            string message;
                            if (id == null || item == null)
                                message = $"Požadavek {id} nečeká na schválení.";
                            else
                            {
                                pending.Remove(item);
                                message = body.Decision
                                    ? $"Požadavek {id} byl schválen."
                                    : $"Požadavek {id} byl zamítnut, důvod: {(string.IsNullOrWhiteSpace(body.Reason) ? "neuveden" : body.Reason)}";
                            }
                            results.Add(new JsonObject { ["Id"] = id, ["Status"] = id != null && item != null, ["Message"] = message });
                        }
                        return Json(new JsonObject { ["Items"] = results });
                    }
                });
            }

            return app;
        }

        static async Task<T> Read<T>(HttpRequest req) where T : class
        {
            try { return await JsonSerializer.DeserializeAsync<T>(req.Body, In); }
            catch (JsonException) { return null; }
        }
    }
}
