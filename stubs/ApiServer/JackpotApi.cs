// Stand-in for the jackpot web API: answers the calls that the display makes from a JSON data file,
// read on each request and written back on each change. Images are a blank PNG.
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class JackpotApi
{
    private static readonly object FileLock = new object();

    public static void Main(string[] args)
    {
        var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
        var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? "data.json";
        var mac = args.SkipWhile(a => a != "--mac").Skip(1).FirstOrDefault();
        Create(data, url, mac).Run();
    }

    /// <summary>
    /// The data file is made from seed.json when it is missing; the terminal gets the given MAC, or
    /// this machine's.
    /// </summary>
    public static WebApplication Create(string dataFile, string url, string mac = null)
    {
        if (!File.Exists(dataFile))
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            seed["terminales"][0]["Mac"] = mac ?? MachineMac();
            File.WriteAllText(dataFile, seed.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        JsonNode Read() { lock (FileLock) return JsonNode.Parse(File.ReadAllText(dataFile)); }
        void Write(JsonNode root)
        {
            lock (FileLock)
            {
                File.WriteAllText(dataFile + ".tmp", root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(dataFile + ".tmp", dataFile, true);
            }
        }
        JsonNode Find(JsonNode root, string list, string key, string value) =>
            root[list].AsArray().FirstOrDefault(item => item[key]?.ToString() == value);
        IResult Json(JsonNode node) => node == null ? Results.NotFound() : Results.Content(node.ToJsonString(), "application/json");

        var api = app.MapGroup("/api");
        api.MapGet("/terminales/mac/{mac}", (string mac) =>
        {
            var terminal = Find(Read(), "terminales", "Mac", mac);
            return terminal == null ? Results.NotFound() : Json(new JsonArray(terminal.DeepClone()));
        });
        api.MapPatch("/terminales/restart/{id}", async (string id, HttpRequest request) =>
        {
            var restart = (await JsonNode.ParseAsync(request.Body))?["Restart"]?.GetValue<bool>() ?? false;
            return Change(root =>
            {
                var terminal = Find(root, "terminales", "IdTerminal", id);
                if (terminal == null) return Results.NotFound();
                terminal["Restart"] = restart;
                return Json(terminal);
            });
        });
        api.MapPost("/terminales/status", (string terminal, int status) => Change(root =>
        {
            var found = Find(root, "terminales", "IdTerminal", terminal);
            if (found == null) return Results.NotFound();
            found["Status"] = status;
            root["estados"].AsArray().Add(new JsonObject { ["IdTerminal"] = terminal, ["Status"] = status, ["Fecha"] = DateTime.UtcNow.ToString("o") });
            return Results.Ok();
        }));
        api.MapGet("/terminales/links/{id}", (int id) =>
        {
            var links = Read()["links"].AsArray()
                .Where(l => l["Terminales"].AsArray().Any(t => t.GetValue<int>() == id))
                .Select(l => (JsonNode)new JsonObject { ["LinkId"] = l["id_Link"].GetValue<int>() });
            return Json(new JsonArray(links.ToArray()));
        });
        api.MapGet("/links/{id}", (string id) => Json(Find(Read(), "links", "id_Link", id)));
        api.MapGet("/modulos/jackpot/{id}", (string id) =>
        {
            var terminal = Find(Read(), "terminales", "IdTerminal", id);
            return terminal == null ? Results.NotFound() : Results.Content(terminal["ModuloJackpot"]?.GetValue<bool>() == true ? "true" : "false", "application/json");
        });
        api.MapGet("/bancas/{id}", (string id) => Json(Find(Read(), "bancas", "id_banca", id)));
        api.MapGet("/jackpots/pagados/consorcio/{id}", (int id) =>
        {
            var payed = Read()["jackpotsPagados"].AsArray()
                .Where(j => j["id_Consorcio"].GetValue<int>() == id)
                .OrderByDescending(j => j["FechaPago"].ToString())
                .Take(5)
                .Select(j => j.DeepClone());
            return Json(new JsonArray(payed.ToArray()));
        });
        api.MapPost("/jackpots/pagados", (JsonObject jackpot) => Append("jackpotsPagados", jackpot));
        api.MapPost("/logs/jackpot", (JsonObject log) => Append("logs", log));
        api.MapGet("/mqtt/credenciales/{slotId}", (string slotId) =>
        {
            var root = Read();
            if (Find(root, "terminales", "Mac", slotId) == null) return Json(new JsonObject { ["Autorizado"] = false });
            root["mqtt"]["clientId"] = slotId;
            return Json(root["mqtt"]);
        });
        api.MapGet("/anuncios/terminal/{id}", (string id, HttpRequest request) =>
        {
            var terminal = Find(Read(), "terminales", "IdTerminal", id);
            if (terminal == null) return Results.NotFound();
            var image = terminal["ImagenAnuncio"]?.ToString() ?? "";
            var link = image.StartsWith("/") ? $"{request.Scheme}://{request.Host}{image}" : image;
            return Json(new JsonObject { ["ImagenAnuncio"] = link });
        });
        app.MapGet("/images/{**path}", () => Results.File(Path.Combine(AppContext.BaseDirectory, "blank.png"), "image/png"));

        IResult Append(string list, JsonObject item) => Change(root =>
        {
            root[list].AsArray().Add(item);
            return Results.Ok();
        });

        // Reads, changes and writes the data as one step, so that concurrent notices are all kept.
        IResult Change(Func<JsonNode, IResult> change)
        {
            lock (FileLock)
            {
                var root = Read();
                var result = change(root);
                Write(root);
                return result;
            }
        }

        return app;
    }

    private static string MachineMac()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().ToString())
            .FirstOrDefault() ?? "";
    }
}
