// A small stand-in replacement for the add-on's companion server. It keeps all data in memory
// and is meant for local runs and tests.
// Usage: dotnet run -- [--urls http://127.0.0.1:PORT] [--scores FILE]
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;

string urls_arg = "http://127.0.0.1:5080";
string? scores_file = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
	if (args[i] == "--urls")
	{
		urls_arg = args[i + 1];
	}
	else if (args[i] == "--scores")
	{
		scores_file = Path.GetFullPath(args[i + 1]);
	}
}
// Only the port is taken: the server binds to 127.0.0.1 alone.
int port = new Uri(urls_arg).Port;

var json_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var data_lock = new object();
var signins = new Dictionary<long, Dictionary<string, object>>();
var master_ranks = new Dictionary<int, int[]>();	// viewer id -> rank_l, rank_nl, point_l, point_nl
var rooms = new List<Room>();
var battle_records = new List<Dictionary<string, object>>();

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
builder.Logging.ClearProviders();
builder.Logging.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
var app = builder.Build();

IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, json_options), "application/json");

// Reads the posted form; each field keeps its last value, in the order the fields were sent.
async Task<Dictionary<string, string>> ReadForm(HttpRequest request)
{
	var form = await request.ReadFormAsync();
	return form.ToDictionary(f => f.Key, f => f.Value.Count > 0 ? f.Value[f.Value.Count - 1] ?? "" : "");
}

// "I123" becomes the number 123 and "Sabc" the string "abc"; anything else stays as sent.
Dictionary<string, object> TypeFields(Dictionary<string, string> fields)
{
	var typed = new Dictionary<string, object>();
	foreach (var (name, raw_value) in fields)
	{
		object value = raw_value;
		if (raw_value.StartsWith('I') && long.TryParse(raw_value.AsSpan(1), out long number))
		{
			value = number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
		}
		else if (raw_value.StartsWith('S') || raw_value.StartsWith('I'))
		{
			value = raw_value.Substring(1);
		}
		typed[name] = value;
	}
	return typed;
}

int? FieldInt(Dictionary<string, string> fields, string name) =>
	fields.TryGetValue(name, out string? raw_value) && int.TryParse(raw_value, out int number) ? number : null;

app.MapPost("/signin", async (HttpRequest request) =>
{
	var fields = await ReadForm(request);
	var typed = TypeFields(fields);
	if (!typed.TryGetValue("UserViewerID", out object? viewer_value) || viewer_value is string)
	{
		return Results.BadRequest("UserViewerID missing or not an int");
	}
	long viewer_id = Convert.ToInt64(viewer_value);
	lock (data_lock)
	{
		signins[viewer_id] = typed;
		Console.Out.WriteLine("signin " + viewer_id + " " + JsonSerializer.Serialize(typed, json_options));
		Console.Out.Flush();
	}
	return Results.Ok();
});

app.MapPost("/masterrank", async (HttpRequest request) =>
{
	var fields = await ReadForm(request);
	string[] names = { "UserViewerID", "MasterRank_limit", "MasterRank_nolimit", "MasterPoint_limit", "MasterPoint_nolimit" };
	int?[] values = names.Select(name => FieldInt(fields, name)).ToArray();
	if (values.Contains(null))
	{
		return Results.BadRequest("UserViewerID, MasterRank_* and MasterPoint_* must be ints");
	}
	lock (data_lock)
	{
		master_ranks[values[0]!.Value] = values.Skip(1).Select(v => v!.Value).ToArray();
	}
	return Results.Ok();
});

app.MapGet("/mastertenthousand", () =>
{
	int[][] entries;
	lock (data_lock)
	{
		entries = master_ranks.Values.ToArray();
	}
	// Lowest master point among the viewers ranked 1..10000 in each format.
	var answer = new Dictionary<string, int>();
	foreach (var (key, rank_index, point_index) in new[] { ("Point_Limit", 0, 2), ("Point_noLimit", 1, 3) })
	{
		var points = entries.Where(e => e[rank_index] >= 1 && e[rank_index] <= 10000).Select(e => e[point_index]).ToList();
		if (points.Count > 0)
		{
			answer[key] = points.Min();
		}
	}
	return Json(answer);
});

app.MapPost("/rooms", async (HttpRequest request) =>
{
	var fields = await ReadForm(request);
	string? request_type = fields.GetValueOrDefault("RequestType");
	int? room_id = FieldInt(fields, "RoomId");
	if (room_id == null)
	{
		return Results.BadRequest("RoomId must be an int");
	}
	lock (data_lock)
	{
		if (request_type == "Add")
		{
			// A room added again under the same id is replaced where it stands.
			var room = new Room(room_id.Value, fields.GetValueOrDefault("RoomOwner") ?? "", FieldInt(fields, "RoomReason") ?? 0);
			int index = rooms.FindIndex(r => r.RoomId == room.RoomId);
			if (index >= 0)
			{
				rooms[index] = room;
			}
			else
			{
				rooms.Add(room);
			}
		}
		else if (request_type == "Remove" || request_type == "RoomError")
		{
			rooms.RemoveAll(r => r.RoomId == room_id.Value);
		}
		else
		{
			return Results.BadRequest("RequestType must be Add, Remove or RoomError");
		}
	}
	return Results.Ok();
});

app.MapGet("/rooms", () =>
{
	lock (data_lock)
	{
		return Json(rooms.ToList());
	}
});

app.MapPost("/battlerecord", async (HttpRequest request) =>
{
	var fields = await ReadForm(request);
	lock (data_lock)
	{
		battle_records.Add(TypeFields(fields));
	}
	return Results.Ok();
});

app.MapGet("/battlerecord", (string? type, string? viewer_id) =>
{
	if (type != "all_records" || !long.TryParse(viewer_id, out long wanted_id))
	{
		return Results.BadRequest("expected type=all_records&viewer_id=N");
	}
	lock (data_lock)
	{
		var found = battle_records.Where(r => r.TryGetValue("PlayerViewerID", out object? v) && !(v is string) && Convert.ToInt64(v) == wanted_id).ToList();
		return Json(found);
	}
});

app.MapGet("/2p", () =>
{
	if (scores_file == null || !File.Exists(scores_file))
	{
		return Json(new Dictionary<string, string>());
	}
	// Numbers in the file are passed on as strings, since the add-on reads string values.
	var parsed = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(scores_file), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip }) ?? new();
	return Json(parsed.ToDictionary(p => p.Key, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()! : p.Value.GetRawText()));
});

Console.Error.WriteLine("listening on http://127.0.0.1:" + port + (scores_file != null ? ", scores from " + scores_file : ", no scores file"));
app.Run();

record Room(int RoomId, string RoomOwner, int RoomReason);
