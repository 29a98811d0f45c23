// Stand-in for LuckySuperStar's game server (not rebuilt): the endpoints that Web calls, on 127.0.0.1,
// with users, draws and tickets loaded from a JSON data file and kept in memory.
// Start: GameServer PORT DATAFILE
using System.Text.Json.Nodes;

public static class GameServer
{
    public static WebApplication Start(string url, string dataFile)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile));
        var tokens = new Dictionary<string, JsonNode>();
        var app = WebApplication.Create(["--Logging:LogLevel:Default=Warning"]);
        app.Urls.Add(url);
        JsonNode User(HttpRequest r) => tokens.GetValueOrDefault(r.Headers.Authorization.ToString().Replace("Bearer ", ""));
        JsonArray Tickets(JsonNode user) => user["tickets"].AsArray();

        var api = app.MapGroup("/api");
        api.MapPost("/login", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var user = data["users"].AsArray().FirstOrDefault(u => (string)u["username"] == form["username"] && (string)u["password"] == form["password"]);
            if (user == null) return Results.Json(new JsonObject { ["error"] = true, ["message"] = "Invalid username or password." });
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return Results.Json(new JsonObject { ["error"] = false, ["token"] = token });
        });
        api.MapGet("/result", (HttpRequest r, string date) =>
            User(r) == null ? Results.Unauthorized() : Results.Json(new JsonObject { ["error"] = false, ["data"] = data["draws"][date]?.DeepClone() ?? new JsonArray() }));
        api.MapGet("/gameHistory", (HttpRequest r, string from, string to) =>
        {
            var user = User(r);
            if (user == null) return Results.Unauthorized();
            var tickets = Tickets(user).Where(t => string.CompareOrdinal((string)t["date"], from) >= 0 && string.CompareOrdinal((string)t["date"], to) <= 0);
            return Results.Json(new JsonObject { ["error"] = false, ["data"] = new JsonArray(tickets.Select(t => t.DeepClone()).ToArray()) });
        });
        api.MapPost("/claim", async (HttpRequest r) =>
        {
            var user = User(r);
            if (user == null) return Results.Unauthorized();
            var form = await r.ReadFormAsync();
            var ticket = Tickets(user).FirstOrDefault(t => (string)t["txnId"] == form["txnId"] && (string)t["type"] == "Claim Ticket");
            if (ticket == null) return Results.Json(new JsonObject { ["error"] = true, ["msg"] = "This ticket can't be claimed." });
            ticket["type"] = "Already Claimed";
            user["balance"] = (decimal)user["balance"] + (decimal)ticket["winAmount"];
            return Results.Json(new JsonObject { ["error"] = false, ["msg"] = "Ticket claimed: " + ticket["winAmount"] + " won.", ["currentBalance"] = user["balance"].DeepClone() });
        });
        app.Start();
        return app;
    }

    static void Main(string[] args) => Start("http://127.0.0.1:" + args[0], args[1]).WaitForShutdown();
}
