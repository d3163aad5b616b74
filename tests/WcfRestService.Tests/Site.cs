using System.Text;
using Npgsql;

namespace WcfRestService.Tests;

// The site started by start.sh, and its database.
static class Site
{
    static readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:8080/") };

    public static string Post(string job, string body, string mediaType = "application/json")
    {
        // The status code is not checked; callers parse whatever body comes back.
        var response = Http.PostAsync(job, new StringContent(body, Encoding.UTF8, mediaType)).Result;
        return response.Content.ReadAsStringAsync().Result;
    }

    public static object? Sql(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection("Host=127.0.0.1;Database=newpms;Username=newpms;Password=newpms");
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        // These unnamed parameters bind by position to $1, $2 and so on, in the order given.
        foreach (var value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
        // This returns null when no row comes back and DBNull for an SQL NULL; for INSERT and
        // DELETE the result is ignored.
        return command.ExecuteScalar();
    }

    public static string Repository(string path)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "start.sh"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, path);
    }
}
