/*
 * Serves one set of local test files through two cloud storage protocols and checks that discovery
 * over them matches discovery of the same files on disk. CloudFixture writes the files once per
 * test class, uploads every file into a bucket on a moto_server process, starts a Python Data Lake
 * stub over the same folder, and exports the S3 endpoint through an environment variable.
 * CloudDiscoveryTests drives the built CLI through create and discover and compares the YAML per
 * source object with the local result. It also calls the storages and flat-file handlers directly
 * to check folder tests, recursive listings, paging and masks.
 */
using System.Text.RegularExpressions;
using Amazon.S3;
using Amazon.S3.Model;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// One local folder (CSV entities with partition folders; a lake of a hive-partitioned Parquet
/// entity, a flat Parquet entity and two Delta tables), served as an S3 bucket by moto_server and
/// as a Data Lake file system by stubs/adls_stub.py.
/// </summary>
public sealed class CloudFixture : IAsyncLifetime
{
    /// <summary>
    /// The bucket, account and file system that both servers are set up with; the tests build their
    /// URLs and options from these names.
    /// </summary>
    public const string Bucket = "lake", Account = "devaccount", Container = "container";
    /// <summary>
    /// A fixed 32-byte key in base64, given to the Data Lake stub and used by the tests as both
    /// account key and access token.
    /// </summary>
    public static readonly string Key = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());

    public string Root { get; } = Directory.CreateTempSubdirectory("garvotor-cloud-").FullName;
    /// <summary>
    /// Set in InitializeAsync; null! only silences the nullable warning until then.
    /// </summary>
    public StubProcess Moto { get; private set; } = null!;
    public StubProcess Adls { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // orders is partitioned by two folder levels and has a quoted column name with a space;
        // customers has a header and no rows.
        TestData.Write(Path.Combine(Root, "csv", "orders", "year=2024", "month=05", "x.csv"), "oid,\"total amount\"\n1,2\n");
        TestData.Write(Path.Combine(Root, "csv", "customers", "c.csv"), "cid,name\n");
        // events is hive-partitioned by region and day, and flat holds one Parquet file with no
        // partition folders.
        await TestData.Parquet(Path.Combine(Root, "lake", "events", "region=eu", "day=1", "a.parquet"));
        await TestData.Parquet(Path.Combine(Root, "lake", "flat", "f.parquet"));
        // One Delta table is written without a checkpoint and one with, so both layouts are in the
        // lake.
        await TestData.Delta(Path.Combine(Root, "lake", "plain"), withCheckpoint: false);
        await TestData.Delta(Path.Combine(Root, "lake", "checkpointed"), withCheckpoint: true);

        // StubProcess picks the port; exporting the URL lets S3 clients made in this process, such
        // as the storages the tests create directly, reach moto_server.
        Moto = new StubProcess("moto_server", port => ["-H", "127.0.0.1", "-p", port.ToString()]);
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Moto.Url);
        // Path-style addressing keeps the bucket name in the URL path instead of the host name,
        // which a server on a bare host and port needs.
        using var s3 = new AmazonS3Client("test", "test", new AmazonS3Config { ServiceURL = Moto.Url, ForcePathStyle = true });
        await s3.PutBucketAsync(Bucket);
        // Each file's key is its path under Root with backslashes turned into slashes, so the
        // bucket mirrors the folder layout on any operating system.
        foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
        {
            await s3.PutObjectAsync(new PutObjectRequest
            {
                BucketName = Bucket,
                Key = Path.GetRelativePath(Root, file).Replace('\\', '/'),
                FilePath = file
            });
        }

        // Serves Root itself, so files that tests write under Root later are seen by the Data Lake
        // stub but are not in the bucket.
        Adls = StubProcess.Python("adls_stub.py", port =>
            ["--port", port.ToString(), "--root", Root, "--account", Account, "--key", Key, "--filesystem", Container]);
    }

    public Task DisposeAsync()
    {
        // Clears the endpoint variable before stopping the servers, so it does not outlive the
        // fixture.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", null);
        // The null-conditional calls cover an InitializeAsync that failed before a process was
        // started.
        Moto?.Dispose();
        Adls?.Dispose();
        Directory.Delete(Root, true);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Job C7 for CSV AWS, Parquet AWS, CSV Azure and Parquet Azure: each gives the same objects and
/// columns as the local source on the same files; a wrong bucket or container, or a missing key,
/// gives an error and no file. The S3 and Data Lake storages and flat-file handlers, called
/// directly, tell folders from files and list them in full.
/// </summary>
public class CloudDiscoveryTests(CloudFixture cloud) : IClassFixture<CloudFixture>
{
    /// <summary>
    /// The remote CSV kinds take PathType, while CSV Local and the Parquet kinds take FilePathType.
    /// </summary>
    private const string CsvType = "PathType=Directory With Partitioned Entities";
    private const string LakeType = "FilePathType=Directory With Multiple Entities (Delta or Parquet)";
    /// <summary>
    /// In the verbatim string, RowDelimiter is a backslash followed by n, two characters.
    /// </summary>
    private static readonly string[] CsvFormat = ["ColumnDelimiter=,", @"RowDelimiter=\n", "FieldQuote=\""];

    private CliRunner Cli()
    {
        var cli = new CliRunner();
        // Puts the moto endpoint in the child process's environment so that the CLI's S3 client
        // reaches moto_server.
        cli.Environment["AWS_ENDPOINT_URL_S3"] = cloud.Moto.Url;
        return cli;
    }

    private static string Discover(CliRunner cli, string type, string[] properties, params string[] secrets)
    {
        // A fresh random name on every call, so several configurations in one CliRunner never
        // clash.
        var name = "n" + Guid.NewGuid().ToString("N");
        var (createCode, createOutput) = cli.Run(["create", type, "-n", name, "-p", .. properties]);
        Assert.True(createCode == 0, createOutput);
        // Secrets go after -sp on discover and are not part of the saved properties.
        var (_, output) = secrets.Length == 0 ? cli.Run("discover", name) : cli.Run(["discover", name, "-sp", .. secrets]);
        var files = Directory.GetFiles(cli.Discoveries, "*.yaml");
        // Exactly one YAML file counts as a result; anything else returns the command output after
        // NO FILE, which the error tests search.
        return files.Length == 1 ? File.ReadAllText(files[0]) : "NO FILE\n" + output;
    }

    /// <summary>
    /// The source objects of a discovery file, each object's text, ordered by name.
    /// </summary>
    private static List<string> Objects(string yaml)
    {
        Assert.Contains("sourceObjects:", yaml);
        // Cuts the text from sourceObjects at each line break followed by "- name: ", drops the
        // part before the first object, then trims and sorts, so the listing order does not
        // matter.
        var objects = Regex.Split(yaml[yaml.IndexOf("sourceObjects:")..], @"\n(?=- name: )").Skip(1).Select(o => o.TrimEnd()).Order().ToList();
        // Requiring two objects makes a discovery that found only one entity fail here.
        Assert.True(objects.Count >= 2, yaml);
        return objects;
    }

    private string Local(string type, string folder, params string[] properties)
    {
        using var cli = Cli();
        return Discover(cli, type, [$"FilePath={Path.Combine(cloud.Root, folder)}", .. properties]);
    }

    private void AssertSameAsLocal(string local, string cloudYaml)
    {
        // The source system type must match as well; the pattern takes only the word after
        // "type:".
        Assert.Equal(Regex.Match(local, @"sourceSystem:\s+type: \w+").Value, Regex.Match(cloudYaml, @"sourceSystem:\s+type: \w+").Value);
        Assert.Equal(Objects(local), Objects(cloudYaml));
    }

    private string[] Aws(params string[] properties) => [$"S3Bucket={CloudFixture.Bucket}", .. properties];

    /// <summary>
    /// The stub URL with the account and container as path segments; passing another container
    /// points to a file system that does not exist.
    /// </summary>
    private string AzureUrl(string container = CloudFixture.Container) => $"{cloud.Adls.Url}/{CloudFixture.Account}/{container}";

    [Fact]
    public void CsvAwsPartitionedEntitiesMatchLocal()
    {
        var local = Local("CSV Local", "csv", ["FilePathType=Directory With Partitioned Entities", .. CsvFormat]);
        using var cli = Cli();
        // Path=csv is relative to the bucket, where the local run used the full folder path.
        var yaml = Discover(cli, "CSV AWS", Aws([CsvType, "Path=csv", .. CsvFormat]), "AccessKey=test", "SecretAccessKey=test");

        AssertSameAsLocal(local, yaml);
        // Partition folders become columns after the file's own columns, year before month, with
        // PartitionOrder 1 on year.
        Assert.Matches(@"- name: orders(.|\n)*- name: total amount(.|\n)*- name: year(.|\n)*PartitionOrder\s+value: 1(.|\n)*- name: month", yaml);
    }

    [Fact]
    public void ParquetAwsLakeOfDeltaAndHiveEntitiesMatchesLocal()
    {
        var local = Local("Parquet Local", "lake", LakeType);
        using var cli = Cli();
        var yaml = Discover(cli, "Parquet AWS", Aws(LakeType, "FilePath=lake"), "AccessKey=test", "SecretAccessKey=test");

        AssertSameAsLocal(local, yaml);
        // The checkpointed Delta table must list a column named note.
        Assert.Matches(@"- name: checkpointed(.|\n)*- name: note", yaml);
        // The events entity must get region as a partition column with a PartitionOrder.
        Assert.Matches(@"- name: events(.|\n)*- name: region(.|\n)*PartitionOrder", yaml);
    }

    [Fact]
    public void CsvAzurePartitionedEntitiesMatchLocal()
    {
        var local = Local("CSV Local", "csv", ["FilePathType=Directory With Partitioned Entities", .. CsvFormat]);
        using var cli = Cli();
        // CSV Azure takes a container URL and an access token, while Parquet Azure below takes a
        // service URI and an account key for the same address.
        var yaml = Discover(cli, "CSV Azure",
            [CsvType, "Path=csv", .. CsvFormat, $"AzureStorageAccountName={CloudFixture.Account}", $"AzureContainerUrl={AzureUrl()}"],
            $"AccessToken={CloudFixture.Key}");

        AssertSameAsLocal(local, yaml);
    }

    [Fact]
    public void ParquetAzureLakeOfDeltaAndHiveEntitiesMatchesLocal()
    {
        var local = Local("Parquet Local", "lake", LakeType);
        using var cli = Cli();
        var yaml = Discover(cli, "Parquet Azure",
            [LakeType, "FilePath=lake", $"AzureStorageAccountName={CloudFixture.Account}", $"AzureServiceUri={AzureUrl()}"],
            $"AzureStorageAccountKey={CloudFixture.Key}");

        AssertSameAsLocal(local, yaml);
    }

    [Fact]
    public void AwsWrongBucketOrMissingKeyGivesAnErrorAndNoFile()
    {
        using var cli = Cli();
        // Both failures share one CliRunner, which works because neither writes a file, so the
        // one-file check in Discover still holds for the second run.
        var wrongBucket = Discover(cli, "Parquet AWS", ["S3Bucket=nobucket", LakeType, "FilePath=lake"], "AccessKey=test", "SecretAccessKey=test");
        Assert.Contains("NO FILE", wrongBucket);
        // The error text from S3 must reach the CLI output.
        Assert.Contains("The specified bucket does not exist", wrongBucket);

        // With no -sp secrets at all, the request is refused as Forbidden.
        var missingKey = Discover(cli, "CSV AWS", Aws([CsvType, "Path=csv", .. CsvFormat]));
        Assert.Contains("NO FILE", missingKey);
        Assert.Contains("Forbidden", missingKey);
    }

    [Fact]
    public void AzureWrongContainerOrMissingKeyGivesAnErrorAndNoFile()
    {
        using var cli = Cli();
        var wrongContainer = Discover(cli, "Parquet Azure",
            [LakeType, "FilePath=lake", $"AzureStorageAccountName={CloudFixture.Account}", $"AzureServiceUri={AzureUrl("other")}"],
            $"AzureStorageAccountKey={CloudFixture.Key}");
        Assert.Contains("NO FILE", wrongContainer);
        // The service's error code for a missing file system must reach the output.
        Assert.Contains("FilesystemNotFound", wrongContainer);

        var missingKey = Discover(cli, "CSV Azure",
            [CsvType, "Path=csv", .. CsvFormat, $"AzureStorageAccountName={CloudFixture.Account}", $"AzureContainerUrl={AzureUrl()}"]);
        Assert.Contains("NO FILE", missingKey);
        // A missing access token shows up as a null-argument error in the output.
        Assert.Contains("Value cannot be null", missingKey);
    }

    [Fact]
    public async Task S3FolderChecksDoNotMatchASiblingThatStartsTheSame()
    {
        // Made directly through Files.Of, this storage reaches moto_server through the endpoint
        // variable the fixture set.
        using var storage = Files.Of.AmazonS3("test", "test", CloudFixture.Bucket);
        Assert.True(await storage.DirectoryExists("lake/events"));
        // lake/event is a prefix of lake/events but not a folder, so only a check on whole folder
        // names gives false here.
        Assert.False(await storage.DirectoryExists("lake/event"));

        var handler = new S3FlatFileDiscoveryHandler("test", "test", CloudFixture.Bucket);
        Assert.True(await handler.DirectoryExistsAsync("lake/events"));
        Assert.False(await handler.DirectoryExistsAsync("lake/event"));
        // plain is a Delta table, while flat holds only a Parquet file.
        Assert.True(await handler.DirectoryContainsDeltaFilesAsync("lake/plain"));
        Assert.False(await handler.DirectoryContainsDeltaFilesAsync("lake/flat"));
    }

    [Fact]
    public async Task S3RecursiveFolderListingsGiveEverySubfolder()
    {
        using var storage = Files.Of.AmazonS3("test", "test", CloudFixture.Bucket);
        // Storage listings give bucket-relative paths with a trailing slash, and the handler below
        // gives names relative to the listed folder without one.
        Assert.Equal(["lake/events/region=eu/", "lake/events/region=eu/day=1/"],
            (await storage.ListDirectories("lake/events", true)).Select(d => (string)d));

        var handler = new S3FlatFileDiscoveryHandler("test", "test", CloudFixture.Bucket);
        Assert.Equal(["region=eu", "region=eu/day=1"], await handler.GetDirectoriesAsync("lake/events", true));
    }

    [Fact]
    public async Task S3FolderOfMoreThanOnePageIsReadToTheEnd()
    {
        using var s3 = new AmazonS3Client("test", "test", new AmazonS3Config { ServiceURL = cloud.Moto.Url, ForcePathStyle = true });
        // One thousand text files fill the first listing page, since S3 returns at most 1,000 keys
        // per request; b.csv and the sub folder sort after them, so they appear only on the second
        // page.
        await Parallel.ForEachAsync(Enumerable.Range(0, 1000).Select(i => $"many/a{i:D4}.txt").Append("many/b.csv").Append("many/sub/c.txt"),
            async (key, _) => await s3.PutObjectAsync(new PutObjectRequest { BucketName = CloudFixture.Bucket, Key = key, ContentBody = "x" }));

        var handler = new S3FlatFileDiscoveryHandler("test", "test", CloudFixture.Bucket);
        // b.csv can be found only if every page is read.
        Assert.Equal("many/b.csv", await handler.GetLatestFileAsync("many/", ".csv"));
        Assert.Equal(["many/b.csv"], await handler.GetAllFilesAsync("many/", ".csv"));
        Assert.Equal(["sub"], await handler.GetDirectoriesAsync("many", false));
        // A prefix with no objects gives an empty list rather than an error.
        Assert.Empty(await handler.GetAllFilesAsync("none/", ".csv"));
    }

    [Fact]
    public async Task AzureFileListingWithAMaskLeavesOutFoldersOfThatName()
    {
        // A folder named out.parquet holds the actual file; it is written after start-up, so only
        // the Data Lake stub sees it.
        TestData.Write(Path.Combine(cloud.Root, "spark", "out.parquet", "part-0.parquet"), "x");
        using var storage = Files.Of.AzureDataLakeFileStorage(AzureUrl(), CloudFixture.Account, CloudFixture.Key);
        // The *.parquet mask must match the file inside the folder and not the out.parquet folder
        // itself.
        Assert.Equal(["spark/out.parquet/part-0.parquet"], (await storage.ListFiles("spark", "*.parquet", true)).Select(f => (string)f));
        var handler = new AzureFlatFileDiscoveryHandler(AzureUrl(), CloudFixture.Account, CloudFixture.Key);
        // The handler takes an extension instead of a mask and must give the same single file.
        Assert.Equal(["spark/out.parquet/part-0.parquet"], await handler.GetAllFileAsync("spark", ".parquet"));
    }

    [Fact]
    public async Task AzureSubfolderListingGivesFoldersOnlyWithNamesRelativeToTheFolder()
    {
        // The folder name nest repeats deeper down, so making names relative must strip only the
        // leading nest/.
        TestData.Write(Path.Combine(cloud.Root, "nest", "a", "nest", "c", "d.csv"), "x");
        var handler = new AzureFlatFileDiscoveryHandler(AzureUrl(), CloudFixture.Account, CloudFixture.Key);
        // Only folders are listed, not d.csv, each named relative to nest.
        Assert.Equal(["a", "a/nest", "a/nest/c"], await handler.GetDirectoriesAsync("nest", true));
    }
}
