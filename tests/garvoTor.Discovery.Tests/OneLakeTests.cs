/*
 * Tests the Parquet OneLake service without the OneLake host. A subclass overrides
 * CreateFileStorage to record the credential and workspace it receives and to serve files from a
 * local folder. The theory checks that each authentication type leads to its credential class and
 * that the model's workspace reaches that seam. The fact runs the command-line tool and checks
 * that an unsupported authentication type is refused without writing a discovery file.
 */
using Azure.Core;
using Azure.Identity;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Parquet OneLake: the credential chosen for the authentication type reaches the file storage
/// seam together with the workspace; the OneLake host itself is replaced by a local folder.
/// </summary>
public class OneLakeTests
{
    /// <summary>
    /// Passes null for each base constructor argument and overrides only the storage seam.
    /// </summary>
    private sealed class LocalOneLakeService(string folder) : ParquetOneLakeService(null!, null!, null!)
    {
        public TokenCredential? Credential { get; private set; }
        public string? Workspace { get; private set; }

        /// <summary>
        /// Stores the arguments before returning local storage, so the test can read them once
        /// loading finishes. A later call overwrites them.
        /// </summary>
        protected override IFileStorage CreateFileStorage(TokenCredential credential, string workspace)
        {
            (Credential, Workspace) = (credential, workspace);
            return Files.Of.LocalDisk(folder);
        }
    }

    /// <summary>
    /// Builds a model with fresh GUIDs, the fixed workspace workspace-1, a literal secret and the
    /// single-file path type; the last argument is null.
    /// </summary>
    private static ParquetOneLakeModel Model(string authenticationType, string filePath) =>
        new(Guid.NewGuid(), "lakehouse", "workspace-1", authenticationType, Guid.NewGuid().ToString(),
            Guid.NewGuid().ToString(), "secret", "Single File (Parquet only)", filePath, null);

    [Theory]
    [InlineData("Service Principal", typeof(ClientSecretCredential))]
    [InlineData("Default Azure Credential", typeof(DefaultAzureCredential))]
    public async Task AuthenticationTypeChoosesTheCredentialForTheWorkspace(string authenticationType, Type credentialType)
    {
        // A fresh temporary folder for each case, deleted in finally even when an assertion fails.
        var folder = Directory.CreateTempSubdirectory("garvotor-onelake-").FullName;
        try
        {
            var file = await TestData.Parquet(Path.Combine(folder, "sales.parquet"));
            var service = new LocalOneLakeService(folder);

            var system = await service.LoadSourceSystemDataAsync(Model(authenticationType, file));

            Assert.IsType(credentialType, service.Credential);
            Assert.Equal("workspace-1", service.Workspace);
            // The single object is named after the file without its extension.
            Assert.Equal("sales", Assert.Single(system.SourceObjectModels).Name);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void CreateAndDiscoverFindsTheNewConfigurationAndRefusesAnyOtherAuthenticationType()
    {
        using var cli = new CliRunner();

        // Account Key is not one of the types the theory covers; the exit code is discarded and
        // only the output is checked.
        var (_, output) = cli.Run("create-and-discover", "Parquet OneLake", "-n", "lake", "-p", "Workspace=workspace-1", "AuthenticationType=Account Key",
            "FilePathType=Single File (Parquet only)", "FilePath=Files/sales.parquet", "-sp", "ServicePrincipalClientSecret=s");

        // The configuration is found before the authentication type is rejected, so the refusal
        // comes at discovery, not at create.
        Assert.Contains("Found discovery configuration 'lake' (ParquetOneLake)", output);
        Assert.Contains("Invalid authentication type for OneLake source.", output);
        Assert.False(Directory.Exists(cli.Discoveries) && Directory.GetFiles(cli.Discoveries).Length > 0);
    }
}
