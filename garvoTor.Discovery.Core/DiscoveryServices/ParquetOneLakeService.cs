/*
 * Hands discovery of Parquet data in a OneLake workspace to ParquetDeltaHandler and returns its
 * result unchanged. LoadSourceSystemDataAsync first picks a credential from the model's
 * authentication type, then opens a data lake file storage for the model's workspace with that
 * credential. It passes the model's name, file path and path type to the handler. CreateCredential
 * and CreateFileStorage are virtual, so a derived class can replace either step.
 */
using Azure.Core;
using Azure.Identity;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using Microsoft.IdentityModel.Tokens;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public class ParquetOneLakeService : BaseService<ParquetOneLakeModel>
{
    /// <summary>
    /// This is the endpoint for each storage this service builds; only the workspace changes per
    /// model.
    /// </summary>
    private const string oneLakeUrl = "https://onelake.dfs.fabric.microsoft.com";


    public ParquetOneLakeService(IDiscoveryFileGenerator generator, IRepository<ParquetOneLakeModel> repository, IMessenger messenger)
        : base(generator, repository, messenger)
    {
    }

    /// <summary>
    ///     Loads the data of an Parquet data source and returns it as a <see cref="SourceSystemModel" />
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(ParquetOneLakeModel model)
    {
        var credential = CreateCredential(model);
        var fileStorage = CreateFileStorage(credential, model.Workspace);
        ParquetDeltaHandler parquetDeltaHandler = new(fileStorage);
        return await parquetDeltaHandler.Handle(model.Name, model.FilePath, model.FilePathType);
    }

    /// <summary>
    /// Creates the file storage
    /// </summary>
    /// <param name="credential"></param>
    /// <param name="workspace"></param>
    protected virtual IFileStorage CreateFileStorage(TokenCredential credential, string workspace)
    {
        return Files.AzureDataLakeFileStorage(Files.Of, oneLakeUrl, credential, workspace);
    }

    protected virtual TokenCredential CreateCredential(ParquetOneLakeModel model)
    {
        if (model.AuthenticationType == ParquetOneLakeModel.ServicePrincipalAuthentication)
        {
            return new ClientSecretCredential(model.TenantId, model.ServicePrincipalClientId, model.ServicePrincipalClientSecret);
        }
        if (model.AuthenticationType == ParquetOneLakeModel.DefaultAzureCredentialAuthentication)
        {
            // Interactive credentials are left out, so the chain never opens a browser sign-in and
            // fails instead when no other source yields a token.
            return new DefaultAzureCredential(includeInteractiveCredentials: false);
        }
        // Any other authentication type is rejected before any storage is created.
        throw new SecurityTokenException("Invalid authentication type for OneLake source.");
    }
}
