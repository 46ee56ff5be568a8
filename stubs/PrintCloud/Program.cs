// A plain stand-in for the cloud print service, so that the library can be tried on this
// machine. No printer is behind it: tasks are kept in memory and stay unprinted. It knows one
// account, from the environment variables FZ_USER_ID and FZ_API_KEY.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

var userId = Environment.GetEnvironmentVariable("FZ_USER_ID");
var apiKey = Environment.GetEnvironmentVariable("FZ_API_KEY");
var tasks = new List<PrintTask>();

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

IResult Refuse(string message)
{
    return Results.Json(new { code = 0, message });
}

// Reads the form and hands its fields, but the sign, to the answer; code 0 when user_id or sign is
// wrong.
Func<HttpRequest, Task<IResult>> Signed(Func<Dictionary<string, string>, IResult> answer)
{
    return async request =>
    {
        var fields = (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString());
        if (fields.Remove("sign", out var sign) && fields.TryGetValue("user_id", out var id) && id == userId)
        {
            var signed = string.Concat(fields.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value + "&"))
                + "apikey=" + apiKey;
            if (Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(signed))) == sign)
            {
                return answer(fields);
            }
        }
        return Refuse("user_id or sign is wrong");
    };
}

// "yyyy-MM-dd HH:mm:ss~yyyy-MM-dd HH:mm:ss" in local time, as Unix seconds; null when empty.
bool TryParseRange(string range, out (long Begin, long End)? seconds)
{
    seconds = null;
    if (string.IsNullOrEmpty(range))
    {
        return true;
    }
    var parts = range.Split('~');
    if (parts.Length != 2
        || !DateTime.TryParseExact(parts[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var begin)
        || !DateTime.TryParseExact(parts[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var end))
    {
        return false;
    }
    seconds = (new DateTimeOffset(begin).ToUnixTimeSeconds(), new DateTimeOffset(end).ToUnixTimeSeconds());
    return true;
}

app.MapPost("/task/add", Signed(fields =>
{
    lock (tasks)
    {
        var task = new PrintTask(tasks.Count + 1, fields.GetValueOrDefault("device_number", ""),
            fields.GetValueOrDefault("content", ""), DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0, 0);
        tasks.Add(task);
        return Results.Json(new { code = 1, message = "ok", print_id = task.Id.ToString() });
    }
}));

app.MapPost("/task/lists", Signed(fields =>
{
    if (!int.TryParse(fields.GetValueOrDefault("page"), out var page) || page < 1
        || !int.TryParse(fields.GetValueOrDefault("limit"), out var limit) || limit < 1)
    {
        return Refuse("page and limit must be positive numbers");
    }
    if (!TryParseRange(fields.GetValueOrDefault("create_at_range"), out var created)
        || !TryParseRange(fields.GetValueOrDefault("print_at_range"), out var printed))
    {
        return Refuse("a range must be yyyy-MM-dd HH:mm:ss~yyyy-MM-dd HH:mm:ss");
    }
    var device = fields.GetValueOrDefault("device_number", "");
    var printId = fields.GetValueOrDefault("print_id", "");
    var status = fields.GetValueOrDefault("status", "");
    List<PrintTask> found;
    lock (tasks)
    {
        found = tasks.Where(t => (device == "" || t.DeviceNumber == device)
            && (printId == "" || t.Id.ToString() == printId)
            && (status == "" || t.Status.ToString() == status)
            && (created == null || (t.CreateAt >= created.Value.Begin && t.CreateAt <= created.Value.End))
            && (printed == null || (t.PrintAt >= printed.Value.Begin && t.PrintAt <= printed.Value.End)))
            .ToList();
    }
    var list = found.Skip((page - 1) * limit).Take(limit).Select(t => new
    {
        id = t.Id,
        device_number = t.DeviceNumber,
        content = t.Content,
        create_at = t.CreateAt,
        print_at = t.PrintAt,
        status = t.Status,
    }).ToList();
    return Results.Json(new
    {
        code = 1,
        message = "ok",
        max_page = (found.Count + limit - 1) / limit,
        max_count = found.Count,
        cur_page = page,
        cur_count = list.Count,
        list,
    });
}));

app.MapPost("/device/setAudioVolume", Signed(fields =>
{
    Console.WriteLine($"device {fields.GetValueOrDefault("device_number")}: audio volume {fields.GetValueOrDefault("audio_volume")}");
    return Results.Json(new { code = 1, message = "ok" });
}));

app.Run();

record PrintTask(int Id, string DeviceNumber, string Content, long CreateAt, long PrintAt, int Status);
