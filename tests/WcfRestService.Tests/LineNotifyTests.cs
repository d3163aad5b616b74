/*
 * Drives the POS alert call JsonUpdateLINE2POS against the running site, its database and a notify
 * endpoint that appends each accepted message to run/line-notify.txt. Before each test the
 * recipients for the client are cleared and one store and one message definition are seeded. Each
 * test then registers recipients as needed and checks the returned code, the summary text and the
 * recorded message.
 */
using System.Text.Json;
using Xunit;

namespace WcfRestService.Tests;

public class LineNotifyTests
{
    const string Client = "POS";            // appSetting JsonSelectLINE2POS in src/Web.config
    const string KnownToken = "demo-token"; // a token the LINE Notify stand-in is started with (start.sh)

    /// <summary>
    /// xUnit builds a new instance for every test, so this runs each time; ON CONFLICT DO NOTHING
    /// lets the seed rows survive repeated runs without key errors.
    /// </summary>
    public LineNotifyTests()
    {
        Site.Sql("""DELETE FROM "LineNotify" WHERE "Client_ID" = $1""", Client);
        Site.Sql("""INSERT INTO "vPOS_storedat" ("MsgId", "NO_STORE", "NM_STORE") VALUES ('test-S900', 'S900', '測試門市') ON CONFLICT DO NOTHING""");
        Site.Sql("""INSERT INTO "LINE_pos" ("MsgId", "Client_ID", "Code", "CodeName") VALUES ('test-E900', $1, 'E900', '印表機缺紙') ON CONFLICT DO NOTHING""", Client);
    }

    /// <summary>
    /// The access_token inserted here is what the service sends as the bearer token.
    /// </summary>
    static void Register(string token) =>
        Site.Sql("""INSERT INTO "LineNotify" ("access_token", "Client_ID") VALUES ($1, $2)""", token, Client);

    /// <summary>
    /// The store is always S900, so the store line of the alert reads S900(測試門市).
    /// </summary>
    static (string Code, string Message) Report(string code, string posId)
    {
        var answer = JsonDocument.Parse(Site.Post("JsonUpdateLINE2POS",
            JsonSerializer.Serialize(new { Code = code, NO_STORE = "S900", POS_ID = posId }))).RootElement;
        return (answer.GetProperty("returnCode").GetString()!, answer.GetProperty("returnMessage").GetString()!);
    }

    [Fact]
    public void AlertIsSentToEveryRecipientAndRefusalsAreReported()
    {
        Register(KnownToken);
        // One known and one refused recipient give the summary "成功 1 筆，失敗 1 筆", with the second
        // recipient's error carrying the HTTP 401 status.
        Register("unknown-token");
        // A fresh POS id makes this run's message unique, so Single can find it in the shared
        // record file.
        var posId = Guid.NewGuid().ToString("N");

        var (code, message) = Report("E900", posId);

        Assert.Equal("0000", code);
        Assert.StartsWith("發送完成，成功 1 筆，失敗 1 筆。\n2.notify錯誤。", message);
        Assert.Contains("(401)", message);
        var sent = File.ReadAllLines(Site.Repository("run/line-notify.txt"))
            .Select(line => JsonDocument.Parse(line).RootElement)
            .Single(line => line.GetProperty("message").GetString()!.Contains(posId));
        Assert.Equal(KnownToken, sent.GetProperty("token").GetString());
        // The expected text lists code, definition name, store number with name, POS id and the
        // site address, each on its own line.
        Assert.Equal($"\n【訊息代碼】E900\n【訊息名稱】印表機缺紙\n【通報門市】S900(測試門市)\n【收銀機號】{posId}\nhttp://127.0.0.1:8080/\n",
            sent.GetProperty("message").GetString());
    }

    [Fact]
    public void NobodyRegistered()
    {
        // The constructor removed every recipient, so the call ends with 1007.
        Assert.Equal("1007", Report("E900", "01").Code);
    }

    [Fact]
    public void NoMessageDefinitionForTheCode()
    {
        Register(KnownToken);

        // A recipient exists here, so the 1008 result comes from the missing definition for
        // E-none.
        Assert.Equal("1008", Report("E-none", "01").Code);
    }
}
