/*
 * Checks the transfer-log jobs insTransactionDatalog and qryTransactionDatalog with a fresh file
 * name per test, reading ServiceStatus and ServiceMessage from the JSON answer.
 */
using System.Text.Json;
using Xunit;

namespace WcfRestService.Tests;

public class TransferLogTests
{
    static (int Status, string Message) Call(string job, string fileName)
    {
        var answer = JsonDocument.Parse(Site.Post(job, JsonSerializer.Serialize(new { FileName = fileName }))).RootElement;
        return (answer.GetProperty("ServiceStatus").GetInt32(), answer.GetProperty("ServiceMessage").GetString()!);
    }

    [Fact]
    public void FileIsLoggedOnce()
    {
        // FileName is the table key, so a GUID name avoids clashing with rows left by earlier
        // runs.
        var file = $"POS01_{Guid.NewGuid():N}.xml";

        Assert.Equal((0, ""), Call("insTransactionDatalog", file));
        // The second insert of the same name hits the key and returns status 1.
        Assert.Equal((1, "轉檔記錄Log寫入失敗"), Call("insTransactionDatalog", file));
    }

    [Fact]
    public void LoggedFileIsFound()
    {
        var file = $"POS01_{Guid.NewGuid():N}.xml";

        // Status 1 means not found and 0 means found, matching FTU_qryTransactionDatalog.
        Assert.Equal((1, "檔案不存在"), Call("qryTransactionDatalog", file));
        // The row is inserted by SQL so the query job is checked apart from the insert job.
        Site.Sql("""INSERT INTO "WcfFTU_TransactionDatalog" ("FileName") VALUES ($1)""", file);
        Assert.Equal((0, "檔案已經存在"), Call("qryTransactionDatalog", file));
    }
}
