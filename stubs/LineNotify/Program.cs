// Stand-in for the LINE Notify API (POST /api/notify), an outside service that can't be reached here.
// Usage: LineNotify <port> <record file> <known access token>...
// Listens on 127.0.0.1:<port>. With a known bearer token and a message it answers {"status":200,"message":"ok"}
// and appends {"token":…,"message":…} as one line to the record file; an unknown token gets HTTP 401 and an
// empty message HTTP 400, each with the same status in the JSON answer.
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Web;

var port = args[0];
var record = args[1];
var tokens = args.Skip(2).ToHashSet();
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/api/notify/");
listener.Start();
while (true)
{
    var context = listener.GetContext();
    string body;
    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        body = reader.ReadToEnd();
    var message = HttpUtility.ParseQueryString(body)["message"];
    var authorization = context.Request.Headers["Authorization"] ?? "";
    var token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";

    var (status, text) = !tokens.Contains(token) ? (401, "Invalid access_token")
        : string.IsNullOrEmpty(message) ? (400, "message: must not be empty")
        : (200, "ok");
    if (status == 200)
        File.AppendAllText(record, JsonSerializer.Serialize(new { token, message }, json) + "\n");

    var answer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { status, message = text }));
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json;charset=UTF-8";
    context.Response.OutputStream.Write(answer);
    context.Response.Close();
}
