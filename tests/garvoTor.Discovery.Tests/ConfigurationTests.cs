namespace garvoTor.Discovery.Tests;

public class ConfigurationTests
{
    [Fact]
    public void CreateListShowsTheFourteenTypes()
    {
        using var cli = new CliRunner();
        var (exitCode, output) = cli.Run("create", "--list");
        Assert.Equal(0, exitCode);
        foreach (var type in new[] { "CSV AWS", "CSV Azure", "CSV Local", "Parquet AWS", "Parquet Azure", "Parquet Local", "JSON Local", "MySQL", "Oracle", "PostgreSQL", "Snowflake", "SQL Server", "Unity Catalog", "Parquet OneLake" })
        {
            Assert.Contains($"| {type} ", output);
        }
    }
}
