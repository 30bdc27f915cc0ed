using garvoTor.Discovery.CLI.Commands;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Database;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Start-up (S1-S3) and the configuration commands create, edit, inspect, delete and discover --list.
/// </summary>
public class ConfigurationTests
{
    /// <summary>
    /// A minimal valid CSV Local configuration.
    /// </summary>
    private static readonly string[] SalesProperties = ["FilePathType=Single CSV File", "FilePath=/data/sales.csv", "ColumnDelimiter=,", @"RowDelimiter=\n"];

    /// <summary>
    /// Each configuration is stored as one JSON file named after it in its collection's folder.
    /// </summary>
    private static string Stored(CliRunner cli, string collection, string name) => Path.Combine(cli.DataStorage, collection, name + ".json");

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

    [Fact]
    public void CreateSavesOneFileAndRefusesDuplicatesUnknownPropertiesAndTypes()
    {
        using var cli = new CliRunner();

        cli.Run(["create", "CSV Local", "-n", "sales", "-p", .. SalesProperties]);
        // Names are compared without case, so SALES duplicates sales.
        var (_, duplicate) = cli.Run(["create", "CSV Local", "-n", "SALES", "-p", .. SalesProperties]);
        var (_, unknownProperty) = cli.Run("create", "CSV Local", "-n", "other", "-p", "Bogus=1");
        var (_, unknownType) = cli.Run("create", "Excel", "-n", "x");
        var (_, noType) = cli.Run("create");

        Assert.Contains("\"FilePath\": \"/data/sales.csv\"", File.ReadAllText(Stored(cli, "CsvDirectories", "sales")));
        Assert.Contains("An entity with the name 'SALES' already exists", duplicate);
        Assert.DoesNotContain("Successfully created", duplicate);
        Assert.Contains("Unknown property 'Bogus'", unknownProperty);
        // The refused creates saved nothing.
        Assert.Single(Directory.GetFiles(Path.Combine(cli.DataStorage, "CsvDirectories")));
        Assert.Contains("Discovery configuration type Excel could not be found", unknownType);
        Assert.Contains("Type 'create --list' to see all available configuration types", unknownType);
        Assert.Contains("discovery type is required", noType);
    }

    /// <summary>
    /// Every format sets ColumnDelimiter to ';' rather than the default ',' and keeps RowDelimiter
    /// as a literal backslash-n, so the values must come from the file.
    /// </summary>
    [Theory]
    [InlineData("csv", "FilePathType,FilePath,ColumnDelimiter,RowDelimiter\n\"Single CSV File\",/data/sales.csv,;,\\n\n")]
    [InlineData("env", "# a comment\nFilePathType=\"Single CSV File\"\nFilePath=/data/sales.csv\nColumnDelimiter=;\nRowDelimiter=\\n\n")]
    [InlineData("ini", "[csv]\nFilePathType = Single CSV File\nFilePath = /data/sales.csv\nColumnDelimiter = ;\nRowDelimiter = \\n\n")]
    [InlineData("json", """{"FilePathType":"Single CSV File","FilePath":"/data/sales.csv","ColumnDelimiter":";","RowDelimiter":"\\n"}""")]
    [InlineData("toml", "FilePathType = \"Single CSV File\"\nFilePath = \"/data/sales.csv\"\nColumnDelimiter = \";\"\nRowDelimiter = '\\n'\n")]
    [InlineData("xml", "<p><FilePathType>Single CSV File</FilePathType><FilePath>/data/sales.csv</FilePath><ColumnDelimiter>;</ColumnDelimiter><RowDelimiter>\\n</RowDelimiter></p>")]
    [InlineData("yaml", "FilePathType: 'Single CSV File'\nFilePath: /data/sales.csv\nColumnDelimiter: \";\"\nRowDelimiter: \\n\n")]
    [InlineData("yml", "FilePathType: Single CSV File\nFilePath: /data/sales.csv\nColumnDelimiter: ;\nRowDelimiter: \\n\n")]
    public void CreateReadsThePropertiesFile(string extension, string content)
    {
        using var cli = new CliRunner();
        var file = TestData.Write(Path.Combine(cli.Home, "props." + extension), content);

        cli.Run("create", "CSV Local", "-n", "sales", "-f", file);

        var stored = File.ReadAllText(Stored(cli, "CsvDirectories", "sales"));
        Assert.Contains("\"FilePathType\": \"Single CSV File\"", stored);
        Assert.Contains("\"FilePath\": \"/data/sales.csv\"", stored);
        Assert.Contains("\"ColumnDelimiter\": \";\"", stored);
        // The stored value is the two characters backslash and n, escaped in JSON.
        Assert.Contains("\"RowDelimiter\": \"\\\\n\"", stored);
    }

    [Fact]
    public void CreateRefusesAMissingPropertiesFile()
    {
        using var cli = new CliRunner();
        var (_, output) = cli.Run("create", "CSV Local", "-n", "sales", "-f", Path.Combine(cli.Home, "missing.env"));
        Assert.Contains("Properties file not found", output);
        Assert.False(Directory.Exists(Path.Combine(cli.DataStorage, "CsvDirectories")));
    }

    [Fact]
    public void EditChangesTheFileAndInspectShowsTheValues()
    {
        using var cli = new CliRunner();
        cli.Run(["create", "CSV Local", "-n", "sales", "-p", .. SalesProperties]);

        cli.Run("edit", "sales", "-p", "FieldQuote=\"", "ColumnDelimiter=|");
        var (_, inspect) = cli.Run("inspect", "--name", "sales");

        var stored = File.ReadAllText(Stored(cli, "CsvDirectories", "sales"));
        Assert.Contains("\"FieldQuote\": \"\\u0022\"", stored);
        Assert.Contains("\"ColumnDelimiter\": \"|\"", stored);
        Assert.Matches(@"\| FieldQuote\s+\| ""\s+\|", inspect);
        Assert.Matches(@"\| FilePath\s+\| /data/sales.csv\s+\|", inspect);
    }

    [Fact]
    public void InspectTypeShowsRequiredSensitiveAndLookupValues()
    {
        using var cli = new CliRunner();
        var (_, output) = cli.Run("inspect", "--type", "SQL Server");
        // Columns are name, type, required, sensitive.
        Assert.Matches(@"\| Password\s+\| String\s+\| No\s+\| Yes\s+\|", output);
        Assert.Matches(@"\| Server\s+\| String\s+\| Yes\s+\| No\s+\|", output);
        Assert.Contains("- SQL Server Authentication", output);
        Assert.Contains("- Folder for a Single Entity (Delta or Parquet)", cli.Run("inspect", "--type", "Parquet Azure").Output);
    }

    [Fact]
    public void DiscoverListsConfigurationsAndTheirSensitiveProperties()
    {
        using var cli = new CliRunner();
        cli.Run(["create", "CSV Local", "-n", "sales", "-p", .. SalesProperties]);
        // No password is given; it is listed as a sensitive property to supply at discovery.
        cli.Run("create", "SQL Server", "-n", "erp", "-p", "Server=db", "Database=erp", "AuthenticationType=SQL Server Authentication", "User=u", "Schema=dbo");

        var (_, list) = cli.Run("discover", "--list");
        var (_, sensitive) = cli.Run("discover", "--list-sensitive", "erp");

        Assert.Matches(@"\| CSV Local\s+\| sales \|", list);
        Assert.Matches(@"\| SQL Server\s+\| erp\s+\|", list);
        Assert.Matches(@"\| SQL Server \| erp\s+\| Password\s+\|", sensitive);
        Assert.DoesNotContain("sales", sensitive);
    }

    [Fact]
    public void DiscoverWithoutOutputWritesToTheDiscoveriesFolder()
    {
        using var cli = new CliRunner();
        var file = TestData.Write(Path.Combine(cli.Home, "sales.csv"), "id,name\n");
        cli.Run("create", "CSV Local", "-n", "sales", "-p", "FilePathType=Single CSV File", $"FilePath={file}", "ColumnDelimiter=,", @"RowDelimiter=\n");

        cli.Run("discover", "sales");

        var written = Assert.Single(Directory.GetFiles(cli.Discoveries));
        // The default file name is the configuration name, eight digits, an underscore and six
        // digits.
        Assert.Matches(@"sales_\d{8}_\d{6}\.yaml$", written);
        Assert.Contains("- name: name", File.ReadAllText(written));
        // A successful discovery saves its execution time in the configuration.
        Assert.Matches(@"""LastExecutionTime"": ""\d{4}-", File.ReadAllText(Stored(cli, "CsvDirectories", "sales")));
    }

    [Fact]
    public void DeleteRemovesEveryConfigurationOfThatName()
    {
        using var cli = new CliRunner();
        cli.Run(["create", "CSV Local", "-n", "shared", "-p", .. SalesProperties]);
        cli.Run("create", "JSON Local", "-n", "shared", "-p", "Directory=/data");
        cli.Run(["create", "CSV Local", "-n", "kept", "-p", .. SalesProperties]);

        // Deletes by name across every type.
        cli.Run("delete", "shared");
        var (_, discover) = cli.Run("discover", "shared");

        Assert.False(File.Exists(Stored(cli, "CsvDirectories", "shared")));
        Assert.False(File.Exists(Stored(cli, "JsonDirectories", "shared")));
        Assert.True(File.Exists(Stored(cli, "CsvDirectories", "kept")));
        Assert.Contains("Discovery configuration shared could not be found", discover);
        Assert.Contains("Type 'discover --list' to see all available configurations", discover);
    }

    [Fact]
    public void SavesKeepAStoredFileThatFailedToLoad()
    {
        using var cli = new CliRunner();
        cli.Run(["create", "CSV Local", "-n", "sales", "-p", .. SalesProperties]);
        // A truncated file that fails to load.
        File.WriteAllText(Stored(cli, "CsvDirectories", "sales"), "{\"Name\": \"sal");

        cli.Run(["create", "CSV Local", "-n", "other", "-p", .. SalesProperties]);
        cli.Run(["create", "CSV Local", "-n", "sales", "-p", .. SalesProperties]);

        // The unreadable file is left as it was, and the new "sales" is saved beside it as
        // sales_1.
        Assert.Equal("{\"Name\": \"sal", File.ReadAllText(Stored(cli, "CsvDirectories", "sales")));
        Assert.True(File.Exists(Stored(cli, "CsvDirectories", "sales_1")));
    }

    [Fact]
    public async Task ACollectionFlaggedWhileAnotherSavesIsSavedNextTime()
    {
        using var cli = new CliRunner();
        DatabaseContext context = null!;
        context = new DatabaseContext(new StorageIn(cli.DataStorage), new OnInformation(message =>
        {
            // Runs inside the JsonDirectories save, after the CsvDirectories flag was checked.
            if (message.Contains("JsonDirectories") && context.CsvDirectories.Count == 0)
            {
                context.CsvDirectories.Add(new CsvDirectoryModel(Guid.NewGuid()) { Name = "sales" });
                context.MarkCollectionAsModified<CsvDirectoryModel>();
            }
        }));
        await context.InitializeAsync();
        context.JsonDirectories.Add(new JsonDirectoryModel(Guid.NewGuid()) { Name = "docs" });
        context.MarkCollectionAsModified<JsonDirectoryModel>();

        // The first save writes the JSON collection; the CSV collection flagged during it is
        // written by the second.
        await context.SaveChangesAsync();
        await context.SaveChangesAsync();

        Assert.True(File.Exists(Stored(cli, "CsvDirectories", "sales")));
    }

    [Fact]
    public void StartMigratesALegacyStoreIntoOneFilePerConfiguration()
    {
        using var cli = new CliRunner();
        Directory.CreateDirectory(cli.DataStorage);
        // A legacy store keeps a whole collection in one array file.
        File.WriteAllText(Path.Combine(cli.DataStorage, "SqlServers.json"), """
            [{"Id":"6f9619ff-8b86-d011-b42d-00c04fc964ff","Name":"erp","Server":"db","Database":"erp","AuthenticationType":"SQL Server Authentication","User":"u","Schema":"dbo"},
             {"Id":"7f9619ff-8b86-d011-b42d-00c04fc964ff","Name":"crm/eu","Server":"db2","Database":"crm","AuthenticationType":"SQL Server Authentication","User":"u","Schema":"dbo"}]
            """);

        var (_, list) = cli.Run("discover", "--list");

        Assert.True(File.Exists(Stored(cli, "SqlServers", "erp")));
        // The '/' in "crm/eu" becomes '_' in the file name while the name itself stays.
        Assert.True(File.Exists(Stored(cli, "SqlServers", "crm_eu")));
        Assert.False(File.Exists(Path.Combine(cli.DataStorage, "SqlServers.json")));
        // The legacy file is kept, renamed with a .legacy_ suffix.
        Assert.Single(Directory.GetFiles(cli.DataStorage, "SqlServers.json.legacy_*"));
        Assert.Matches(@"\| SQL Server \| erp\s+\|", list);
        Assert.Matches(@"\| SQL Server \| crm/eu \|", list);
    }

    [Fact]
    public void FoldersSetInUserSettingsAreUsed()
    {
        using var cli = new CliRunner();
        // Any command run creates the settings file with its defaults.
        cli.Run("create", "--list");
        var settings = Path.Combine(cli.AppDirectory, "UserSettings", "UserSettings.json");
        Assert.Contains("\"DataStorageDirectory\"", File.ReadAllText(settings));
        var store = Path.Combine(cli.Home, "elsewhere", "store");
        var discoveries = Path.Combine(cli.Home, "elsewhere", "out");
        // A raw string with $$, so single braces are literal JSON and {{...}} interpolates.
        File.WriteAllText(settings, $$"""{"DataStorageDirectory":"{{store}}","DiscoveryFileStorageDirectory":"{{discoveries}}"}""");
        var file = TestData.Write(Path.Combine(cli.Home, "sales.csv"), "id\n");

        cli.Run("create", "CSV Local", "-n", "sales", "-p", "FilePathType=Single CSV File", $"FilePath={file}", "ColumnDelimiter=,", @"RowDelimiter=\n");
        cli.Run("discover", "sales");

        Assert.True(File.Exists(Path.Combine(store, "CsvDirectories", "sales.json")));
        Assert.Single(Directory.GetFiles(discoveries, "sales_*.yaml"));
    }

    [Fact]
    public void CommandLinePropertiesSplitAtTheFirstEqualsSign()
    {
        // Splits at the first '=', drops an entry without '=', and the last value of a repeated
        // key wins.
        var properties = PropertyHandler.ParseCommandLineProperties(["Url=a=b", "NoValue", "Key=1", "Key=2"]);
        Assert.Equal(new Dictionary<string, string> { ["Url"] = "a=b", ["Key"] = "2" }, properties);
        // An unrecognised extension is refused.
        Assert.Throws<NotSupportedException>(() => PropertyHandler.ReadPropertiesFromFile("props.txt"));
    }

    private sealed class StorageIn(string folder) : SettingsManager
    {
        /// <summary>
        /// Points the database at the test's folder without user settings.
        /// </summary>
        public override string DataStorageDirectory => folder;
    }

    private sealed class OnInformation(Action<string> handler) : IMessenger
    {
        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            if (message is LogMessageInformation information) handler(information.Message);
        }

        public void Register<TMessage>(object recipient, CommunityToolkit.Mvvm.Messaging.MessageHandler<object, TMessage> handler) where TMessage : class { }

        public void UnregisterAll(object recipient) { }
    }
}
