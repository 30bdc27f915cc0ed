/*
 * Checks the discover and create-and-discover commands with API upload options against a Python
 * stub server, which stores each upload as numbered YAML and JSON files in a folder per source
 * system. The API client, token cache and authentication handler are also checked in process. Each
 * CLI test saves a CSV configuration, starts the stub, runs the built CLI as a separate process,
 * then inspects the output and the stub's store folder. The in-process tests build the client from
 * the program's own registrations and add a handler that counts every send.
 */
using garvoTor.Discovery.Common.Extensions;
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Polly;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Jobs C8 and C9 with -api, against stubs/garvotor_api_stub.py on 127.0.0.1:5080 (the embedded
/// EndpointSettings.json points there). One class, so its tests never run in parallel.
/// </summary>
public class ApiUploadTests
{
    /// <summary>
    /// The upload options most tests share: -api followed by key=value pairs, whose client id and
    /// secret match the ones StartStub gives the stub.
    /// </summary>
    private static readonly string[] Api = ["-api", "ClientId=cli-1", "ClientSecret=s3cret", "SourceSystemName=Sales"];

    /// <summary>
    /// Starts the stub on its fixed port with the client credentials it accepts and the folder it
    /// writes uploads to; the wrong-secret test asserts that this folder is still missing
    /// afterwards.
    /// </summary>
    private static StubProcess StartStub(string store) => StubProcess.Python("garvotor_api_stub.py",
        port => ["--port", port.ToString(), "--client-id", "cli-1", "--client-secret", "s3cret", "--store", store], port: 5080);

    /// <summary>A CLI with a saved CSV Local configuration "sales" and the stand-in's store folder.</summary>
    private static CliRunner Setup(out string csv, out string store)
    {
        var cli = new CliRunner();
        csv = Path.Combine(cli.NewFolder("data"), "sales.csv");
        // Three columns and two rows; one test later adds a fourth column so that the discovered
        // structure changes.
        File.WriteAllText(csv, "id,name,amount\n1,a,2.5\n2,b,3.0\n");
        // The C# escape makes RowDelimiter a backslash followed by n, two characters.
        cli.Run("create", "CSV Local", "-n", "sales", "-p", "FilePathType=Single CSV File", $"FilePath={csv}", "ColumnDelimiter=,", "RowDelimiter=\\n");
        // Only the path is chosen here; nothing creates the folder before the stub runs.
        store = Path.Combine(cli.Home, "store");
        return cli;
    }

    /// <summary>
    /// Drops the id and timestamp lines, which can differ between two runs of one configuration, so
    /// the remaining lines of two files can be compared in order.
    /// </summary>
    private static string[] WithoutRunLines(string yaml) =>
        yaml.Split('\n').Where(line => !line.StartsWith("id:") && !line.StartsWith("timestamp:")).ToArray();

    [Fact]
    public void DiscoverApiStoresVersionOneEqualToTheFileOutput()
    {
        using var cli = Setup(out _, out var store);
        using var stub = StartStub(store);
        var outFile = Path.Combine(cli.Home, "out.yaml");
        // The -o run writes the reference file that the upload is compared with.
        cli.Run("discover", "sales", "-o", outFile);

        // The first upload for source system Sales is stored by the stub as version 1.
        var (_, output) = cli.Run(["discover", "sales", .. Api, "Description=first"]);

        Assert.Contains("File successfully uploaded via API", output);
        Assert.Equal(WithoutRunLines(File.ReadAllText(outFile)), WithoutRunLines(File.ReadAllText(Path.Combine(store, "Sales", "1.yaml"))));
        Assert.Contains("\"description\": \"first\"", File.ReadAllText(Path.Combine(store, "Sales", "1.json")));
        // With -api the result goes only to the API and nothing is written to the default
        // Discoveries folder.
        Assert.Empty(Directory.GetFiles(cli.Discoveries));
    }

    [Fact]
    public void CheckExistingRefusesUnchangedDataAndAChangedSourceMakesVersionTwo()
    {
        using var cli = Setup(out var csv, out var store);
        using var stub = StartStub(store);
        cli.Run(["discover", "sales", .. Api, "Description=first"]);

        // The data is unchanged, so CheckExisting=true refuses it even though the description
        // differs from the first upload.
        var (_, unchanged) = cli.Run(["discover", "sales", .. Api, "Description=again", "CheckExisting=true"]);
        // An added region column changes the structure, so the next checked upload is accepted as
        // version 2.
        File.WriteAllText(csv, "id,name,amount,region\n1,a,2.5,north\n");
        var (_, changed) = cli.Run(["discover", "sales", .. Api, "Description=changed", "CheckExisting=true"]);

        Assert.Contains("The uploaded file already exists as the latest version in the data marketplace.", unchanged);
        Assert.Contains("File successfully uploaded via API", changed);
        // Order() sorts the names so the check does not depend on the order in which the file
        // system lists them.
        Assert.Equal(["1.yaml", "2.yaml"], Directory.GetFiles(Path.Combine(store, "Sales"), "*.yaml").Select(Path.GetFileName).Order());
        Assert.Contains("region", File.ReadAllText(Path.Combine(store, "Sales", "2.yaml")));
    }

    [Fact]
    public void WrongSecretFailsToGetATokenAndStoresNothing()
    {
        using var cli = Setup(out _, out var store);
        using var stub = StartStub(store);

        var (_, output) = cli.Run("discover", "sales", "-api", "ClientId=cli-1", "ClientSecret=wrong", "SourceSystemName=Sales", "Description=x");

        Assert.Contains("Failed to retrieve bearer token", output);
        // The store folder must still be missing, because the failed sign-in stops the run before
        // any upload.
        Assert.False(Directory.Exists(store));
    }

    [Fact]
    public void ApiPropertiesAreReadFromAFile()
    {
        using var cli = Setup(out _, out var store);
        using var stub = StartStub(store);
        var apiFile = Path.Combine(cli.Home, "api.env");
        // Keys match the properties whatever their case.
        File.WriteAllText(apiFile, "ClientId=cli-1\nClientSecret=s3cret\nSourceSystemName=Sales\ndescription=from file\nversion=3\n");

        // -apif reads the same key=value pairs from a file; version=3 makes the stub store the
        // upload as 3 rather than 1.
        var (_, output) = cli.Run("discover", "sales", "-apif", apiFile);

        Assert.Contains("File successfully uploaded via API", output);
        Assert.Contains("\"description\": \"from file\"", File.ReadAllText(Path.Combine(store, "Sales", "3.json")));
    }

    [Fact]
    public void CreateAndDiscoverUploadsAndDeletesTheConfiguration()
    {
        using var cli = Setup(out var csv, out var store);
        using var stub = StartStub(store);

        // Creates a configuration named once from the same CSV and uploads it; -d then deletes the
        // configuration.
        var (_, output) = cli.Run(["create-and-discover", "CSV Local", "-n", "once", "-p", "FilePathType=Single CSV File", $"FilePath={csv}",
            "ColumnDelimiter=,", "RowDelimiter=\\n", .. Api, "Description=once", "-d"]);

        Assert.Contains("File successfully uploaded via API", output);
        Assert.True(File.Exists(Path.Combine(store, "Sales", "1.yaml")));
        // discover --list shows the saved configurations, and once must no longer be among them.
        Assert.DoesNotContain("once", cli.Run("discover", "--list").Output);
    }

    [Fact]
    public void CachedTokenExpiresSixtySecondsBeforeItsLifetime()
    {
        var cache = new AuthenticationCacheService();
        cache.CacheToken("long", 3600);
        Assert.Equal("long", cache.GetCachedToken());

        // The second call replaces the long-lived token: a 60-second lifetime minus the 60-second
        // margin is already expired, so the cache reports no valid token and returns null rather
        // than the earlier one.
        cache.CacheToken("short", 60);
        Assert.False(cache.HasValidToken);
        Assert.Null(cache.GetCachedToken());
    }

    [Fact]
    public async Task A304IsReportedOnceAndA401ClearsTheCacheAfterThreeSends()
    {
        // The CliRunner only supplies a temp folder for the stub's store; this test starts no CLI
        // process.
        using var temp = new CliRunner();
        using var stub = StartStub(Path.Combine(temp.Home, "store"));
        var (client, cache, errors, sends) = InProcessClient();
        var token = (await client.AuthenticateAsync("cli-1", "s3cret")).AccessToken;
        // This first checked upload stores version 1, so the identical content that follows has
        // something to match.
        Assert.True(await client.UploadDiscoveryFileAsync(token, "Sales", "", "first", "name: x\n", checkExisting: true));

        // The counter is reset so that only the sends of the next upload are counted.
        sends.Count = 0;
        Assert.False(await client.UploadDiscoveryFileAsync(token, "Sales", "", "again", "name: x\n", checkExisting: true));
        // The already-exists answer takes exactly one send, with no retry, and raises one error.
        Assert.Equal(1, sends.Count);
        Assert.Contains("already exists as the latest version", errors.Last());

        sends.Count = 0;
        // A token the stub never issued, cached as valid for an hour, makes every send of this
        // upload get 401.
        cache.CacheToken("not-issued", 3600);
        Assert.False(await client.UploadDiscoveryFileAsync("not-issued", "Sales", "", "x", "name: y\n"));
        // A rejected token gives three sends in all, and afterwards the cache holds no valid
        // token.
        Assert.Equal(3, sends.Count);
        Assert.False(cache.HasValidToken);
        Assert.StartsWith("Failed to upload file. Status code: Unauthorized", errors.Last());
    }

    [Fact]
    public async Task A401RetryCarriesTheTokenSignedInMeanwhile()
    {
        using var temp = new CliRunner();
        using var stub = StartStub(Path.Combine(temp.Home, "store"));
        // SignInOnClear swaps in a real token at the moment the client clears the cache.
        var cache = new SignInOnClear();
        var (client, _, _, sends) = InProcessClient(cache);
        // Fresh holds a token the stub issued, while the cache starts with one it never issued.
        cache.Fresh = (await client.AuthenticateAsync("cli-1", "s3cret")).AccessToken;
        cache.CacheToken("not-issued", 3600);

        // Two sends are enough only if the retry after the first 401 reads Fresh from the cache
        // instead of resending the rejected token.
        Assert.True(await client.UploadDiscoveryFileAsync("not-issued", "Sales", "", "x", "name: y\n"));
        Assert.Equal(2, sends.Count);
    }

    [Fact]
    public async Task TheTokenInTheRequestsResilienceContextWinsOverTheCache()
    {
        var cache = new AuthenticationCacheService();
        cache.CacheToken("cached", 3600);
        var last = new LastToken();
        // LastToken answers the request itself, so no server is needed and the header the handler
        // set can be read back.
        using var invoker = new HttpMessageInvoker(new AuthenticationDelegatingHandler(cache) { InnerHandler = last });
        var context = ResilienceContextPool.Shared.Get();
        // The token stored under the AuthToken key of the request's resilience context must reach
        // the Authorization header in place of the cached one.
        context.Properties.Set(new ResiliencePropertyKey<string>("AuthToken"), "per-request");
        using var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/");
        request.SetResilienceContext(context);

        await invoker.SendAsync(request, CancellationToken.None);

        Assert.Equal("per-request", last.Token);
    }

    /// <summary>The start's real client registrations, with an inner handler counting each send.</summary>
    private static (IGarvotorApiClient, IAuthenticationCacheService, List<string>, SendCounter) InProcessClient(IAuthenticationCacheService? cache = null)
    {
        // ErrorList replaces the messenger so that the tests can read the errors the client
        // reports.
        var messenger = new ErrorList();
        var sends = new SendCounter();
        var services = new ServiceCollection().AddDiscoveryCore().AddGarvotorHttpClients().AddSingleton<IMessenger>(messenger);
        // Added after AddDiscoveryCore, so a caller's cache is the one GetRequiredService returns,
        // since the last registration of a service wins.
        if (cache != null) services.AddSingleton(cache);
        // Appended to the named GarvotorApi client's handlers; the send counts of 1, 2 and 3 above
        // include retries, so this handler must sit inside any retrying handler.
        services.AddHttpClient("GarvotorApi").AddHttpMessageHandler(() => new CountingHandler(sends));
        var provider = services.BuildServiceProvider();
        return (provider.GetRequiredService<IGarvotorApiClient>(), provider.GetRequiredService<IAuthenticationCacheService>(), messenger.Errors, sends);
    }

    /// <summary>A cache whose clearing is followed at once by a new sign-in, as by another upload.</summary>
    private sealed class SignInOnClear : IAuthenticationCacheService
    {
        /// <summary>
        /// The token ClearCache puts in place of the cleared one.
        /// </summary>
        public string? Fresh;
        private string? _token;

        public void CacheToken(string token, int expiresInSeconds) => _token = token;

        public string? GetCachedToken() => _token;

        public void ClearCache() => _token = Fresh;

        /// <summary>
        /// Lifetimes are ignored, so any cached token counts as valid until ClearCache replaces it.
        /// </summary>
        public bool HasValidToken => _token != null;
    }

    private sealed class LastToken : HttpMessageHandler
    {
        public string? Token;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Keeps the bearer parameter, or null when no Authorization header was set.
            Token = request.Headers.Authorization?.Parameter;
            return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK));
        }
    }

    private sealed class SendCounter
    {
        /// <summary>
        /// A field rather than a property, so Interlocked.Increment can take it by ref when sends
        /// run on different threads.
        /// </summary>
        public int Count;
    }

    private sealed class CountingHandler(SendCounter counter) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref counter.Count);
            return base.SendAsync(request, cancellationToken);
        }
    }

    private sealed class ErrorList : IMessenger
    {
        public List<string> Errors { get; } = [];

        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            // Only LogMessageError messages are kept and any other message is dropped; Register
            // and UnregisterAll below do nothing.
            if (message is LogMessageError error) Errors.Add(error.Message);
        }

        public void Register<TMessage>(object recipient, CommunityToolkit.Mvvm.Messaging.MessageHandler<object, TMessage> handler) where TMessage : class { }

        public void UnregisterAll(object recipient) { }
    }
}
