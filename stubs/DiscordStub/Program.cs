// Stand-in for Discord's REST API and gateway: serves only what the bot in src/TutorialBot_1 calls.
// Each line "username: text" on standard input is a message from that guild member in #general.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

// Serves one guild read from a JSON file over a WebSocket gateway and three REST routes, and turns
// lines typed on standard input into MESSAGE_CREATE events from guild members.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
app.UseWebSockets();

var guild = JsonNode.Parse(File.ReadAllText(builder.Configuration["guild"] ?? Path.Combine(AppContext.BaseDirectory, "guild.json")))!;
var members = guild["members"]!.AsArray();
var channels = guild["channels"]!.AsArray();
var botUser = members.First(m => (bool?)m!["user"]!["bot"] == true)!["user"]!;
var generalId = (string)channels.First(c => (string?)c!["name"] == "general")!["id"]!;
WebSocket? gateway = null;
var sending = new SemaphoreSlim(1);
int sequence = 0;
long nextId = 1000;
bool messageContent = false;

JsonNode? Member(string field, string value) => members.FirstOrDefault(m => (string?)m!["user"]![field] == value);

async Task Send(int op, JsonNode? data = null, string? type = null)
{
    await sending.WaitAsync();
    try
    {
        var payload = new JsonObject { ["op"] = op, ["d"] = data };
        if (type != null)
        {
            payload["t"] = type;
            payload["s"] = ++sequence;
        }
        if (gateway?.State == WebSocketState.Open)
            await gateway.SendAsync(Encoding.UTF8.GetBytes(payload.ToJsonString()), WebSocketMessageType.Text, true, default);
    }
    finally { sending.Release(); }
}

async Task<JsonObject> Post(string channelId, JsonNode author, string content, JsonNode? embeds)
{
    var message = new JsonObject
    {
        ["id"] = (++nextId).ToString(),
        ["channel_id"] = channelId,
        ["guild_id"] = guild["id"]!.DeepClone(),
        ["author"] = author.DeepClone(),
        ["content"] = content,
        ["embeds"] = embeds?.DeepClone() ?? new JsonArray(),
        ["timestamp"] = DateTimeOffset.UtcNow.ToString("o"),
        ["type"] = 0
    };
    await Send(0, message.DeepClone(), "MESSAGE_CREATE");
    return message;
}

app.MapGet("/gateway/bot", (HttpRequest request) => new { url = $"ws://{request.Host}/gateway" });

app.Map("/gateway", async (HttpContext context) =>
{
    gateway = await context.WebSockets.AcceptWebSocketAsync();
    await Send(10, new JsonObject { ["heartbeat_interval"] = 41250 });
    var buffer = new byte[1 << 16];
    while (true)
    {
        var received = new MemoryStream();
        ValueWebSocketReceiveResult result;
        do
        {
            result = await gateway.ReceiveAsync(buffer.AsMemory(), default);
            received.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        if (result.MessageType == WebSocketMessageType.Close) return;
        var payload = JsonNode.Parse(received.ToArray())!;
        switch ((int)payload["op"]!)
        {
            case 1:
                await Send(11);
                break;
            case 2:
                // The token sent in Identify is never checked here, unlike Discord, which closes
                // the gateway on an invalid token.
                messageContent = ((long)payload["d"]!["intents"]! & 1 << 15) != 0;
                // This READY has no session_id or resume URL, unlike Discord's, and a resume
                // (opcode 6) is not handled.
                await Send(0, new JsonObject
                {
                    ["v"] = 10,
                    ["user"] = botUser.DeepClone(),
                    ["guilds"] = new JsonArray(new JsonObject { ["id"] = guild["id"]!.DeepClone(), ["unavailable"] = true }),
                    ["private_channels"] = new JsonArray()
                }, "READY");
                await Send(0, guild.DeepClone(), "GUILD_CREATE");
                break;
        }
    }
});

app.MapPost("/channels/{id}/messages", async (string id, JsonObject body) =>
{
    var content = (string?)body["content"] ?? "";
    var texts = body["embeds"]?.AsArray().SelectMany(e => new[] { (string?)e!["description"], (string?)e["footer"]?["text"] }) ?? [];
    var line = string.Join(" ", texts.Prepend(content).Where(text => !string.IsNullOrEmpty(text)));
    var channel = channels.First(c => (string?)c!["id"] == id)!;
    Console.WriteLine($"#{channel["name"]} {botUser["username"]}: {line.Replace("\n", "\\n")}");
    return await Post(id, botUser, content, body["embeds"]);
});

// The Authorization header is ignored on every route, and no gateway event follows the ban, unlike
// Discord, which sends ban and member-removal events to bots that have the matching intents.
app.MapPut("/guilds/{guildId}/bans/{userId}", (string userId, HttpRequest request) =>
{
    var member = Member("id", userId);
    if (member != null) members.Remove(member);
    var reason = Uri.UnescapeDataString(request.Headers["X-Audit-Log-Reason"].ToString());
    Console.WriteLine($"banned {member?["user"]!["username"] ?? userId}, reason: {reason}");
    return Results.NoContent();
});

app.MapFallback((HttpRequest request) =>
{
    Console.WriteLine($"not served: {request.Method} {request.Path}");
    return Results.NotFound();
});

app.Lifetime.ApplicationStarted.Register(() =>
{
    Console.WriteLine($"Discord stand-in listening on {app.Urls.First()}");
    Task.Run(async () =>
    {
        for (string? line; (line = Console.ReadLine()) != null;)
        {
            var parts = line.Split(": ", 2);
            var member = parts.Length == 2 ? Member("username", parts[0]) : null;
            if (member == null)
                Console.WriteLine("ignored: type 'username: text' with a member's username");
            else
                await Post(generalId, member["user"]!, messageContent ? parts[1] : "", null);
        }
    });
});

app.Run();
