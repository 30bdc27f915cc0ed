/*
 * Wraps a local DeltaParquetFolderModel for the command line with just a path type and a path.
 * Both are read from Model and written into it only when the value changes. The path type lookup
 * reuses the ParquetDeltaHandler constants. The save, cancel, load and discovery methods forward
 * Model, or the stored service, storage adapter factory and settings manager, the same way the
 * other CLI models here do.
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

public class DeltaParquetFolderCliModel : BaseCliModel<DeltaParquetFolderModel>, ICliModel
{
    private readonly IService<DeltaParquetFolderModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public DeltaParquetFolderCliModel(IService<DeltaParquetFolderModel> service, SettingsManager settingsManager, DeltaParquetFolderModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    /// <summary>
    /// The list is rebuilt on every read, and FilePathType accepts values outside it.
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
            // An equal value, compared as a string, leaves Model untouched.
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

    public async Task<bool> SaveConfigurationAsync() => await _service.SaveConfigurationAsync(Model);

    public void CancelConfiguration() => _service.CancelConfiguration(Model);
    
    public async Task LoadSourceSystemData() => await LoadSourceSystemDataInternAsync(_service);
    
    /// <summary>
    /// Unlike the file variant, this path needs no settings manager or output path.
    /// </summary>
    public async Task GenerateDiscoveryWithApiStorageAdapter() => await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);

    public async Task GenerateDiscoveryWithFileStorageAdapter(string outputPath) => await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    
    /// <summary>
    /// Returns a fixed label; the AWS Parquet model returns "Parquet AWS" instead.
    /// </summary>
    public string DiscoveryType() => "Parquet Local";
}
