/*
 * Presents a DeltaParquetAwsModel to the command line. The path type, path and bucket properties
 * write directly into Model when changed. The access key and secret access key live in local
 * fields and reach Model only when set to a non-null value. The path type lookup is drawn from
 * ParquetDeltaHandler constants. Saving, cancelling, loading and generating all forward to the
 * injected service or to base-class helpers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class DeltaParquetAwsCliModel : BaseCliModel<DeltaParquetAwsModel>, ICliModel
{
    private readonly IService<DeltaParquetAwsModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public DeltaParquetAwsCliModel(IService<DeltaParquetAwsModel> service, SettingsManager settingsManager, DeltaParquetAwsModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    /// <summary>
    /// A new list of three ParquetDeltaHandler path type constants is built on each read;
    /// FilePathType is not checked against it.
    /// </summary>
    [LookupReference]
    public static IList<string> PathTypes => new List<string>
    {
        ParquetDeltaHandler.MultipleFoldersPathType,
        ParquetDeltaHandler.DeltaParquetEntityPathType,
        ParquetDeltaHandler.SingleFileFilePathType
    };
    
    public string FilePathType
    {
        get => Model.FilePathType;
        set
        {
            if (value == Model.FilePathType)
            {
                return;
            }

            Model.FilePathType = value;
        }
    }

    public string FilePath
    {
        get => Model.FilePath;
        set
        {
            if (value == Model.FilePath)
            {
                return;
            }

            Model.FilePath = value;
        }
    }

    public string S3Bucket
    {
        get => Model.S3Bucket;
        set
        {
            if (value == Model.S3Bucket)
            {
                return;
            }

            Model.S3Bucket = value;
        }
    }

    private string _accessKey;
    public string AccessKey
    {
        // Returns the local field, which starts null whatever Model.AccessKey holds.
        get => _accessKey;
        set
        {
            if (value == _accessKey)
            {
                return;
            }

            _accessKey = value;
            // Setting null clears the local field only; Model.AccessKey keeps its previous value.
            if (value != null)
                Model.AccessKey = value;
        }
    }

    private string _secretAccessKey;
    public string SecretAccessKey
    {
        get => _secretAccessKey;
        set
        {
            if (value == _secretAccessKey)
            {
                return;
            }

            // The same rule as AccessKey applies: Model.SecretAccessKey is written only for a
            // non-null, changed value.
            _secretAccessKey = value;
            if (value != null)
                Model.SecretAccessKey = value;
        }
    }
    
    public async Task<bool> SaveConfigurationAsync() => await _service.SaveConfigurationAsync(Model);

    public void CancelConfiguration() => _service.CancelConfiguration(Model);
    
    public async Task LoadSourceSystemData() => await LoadSourceSystemDataInternAsync(_service);
    
    public async Task GenerateDiscoveryWithApiStorageAdapter() => await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);

    /// <summary>
    /// outputPath and the settings manager go to the base helper; no other method here uses the
    /// settings manager.
    /// </summary>
    public async Task GenerateDiscoveryWithFileStorageAdapter(string outputPath) => await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    
    public string DiscoveryType() => "Parquet AWS";
}
