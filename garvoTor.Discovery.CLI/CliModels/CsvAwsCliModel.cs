namespace garvoTor.Discovery.CLI.CliModels;

using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;

/// <summary>
/// CLI model for managing CSV AWS discovery configurations.
/// </summary>
public class CsvAwsCliModel : BaseCliModel<CsvAwsModel>, ICliModel
{
    private readonly IService<CsvAwsModel> _discoveryService;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="CsvAwsCliModel"/> class.
    /// </summary>
    /// <param name="service">The discovery service.</param>
    /// <param name="settingsManager">The settings manager.</param>
    /// <param name="model">The CSV AWS model.</param>
    /// <param name="storageAdapterFactory">The storage adapter factory.</param>
    /// <param name="messenger">The messenger service.</param>
    public CsvAwsCliModel(
        IService<CsvAwsModel> service,
        SettingsManager settingsManager,
        CsvAwsModel model,
        IDiscoveryStorageAdapterFactory storageAdapterFactory,
        IMessenger messenger)
        : base(model, messenger)
    {
        _discoveryService = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    /// <summary>
    /// Gets the available line delimiter values for CSV files.
    /// </summary>
    [LookupReference]
    public static IList<string> RowDelimiters
    {
        // The list starts with an empty string, so "no row delimiter" is offered as an allowed
        // choice.
        get => [string.Empty, CsvAwsModel.NewLine, CsvAwsModel.CarriageReturnNewLine, CsvAwsModel.CarriageReturn];
    }

    /// <summary>
    /// Gets the available path types for data sources.
    /// </summary>
    [LookupReference]
    public static IList<string> PathTypes
    {
        // These strings are shown as the allowed PathType values by inspect. PathType itself
        // accepts any string.
        get => ["Single CSV File", "Directory", "Directory With Partitioned Entities"];
    }

    /// <summary>
    /// Gets or sets the data source path.
    /// </summary>
    public string Path
    {
        get => Model.Path;
        set
        {
            if (value == Model.Path)
            {
                return;
            }

            Model.Path = value;
        }
    }

    /// <summary>
    /// Gets or sets the type of the file source path.
    /// </summary>
    public string PathType
    {
        get => Model.PathType;
        set
        {
            if (value == Model.PathType)
            {
                return;
            }

            Model.PathType = value;
        }
    }

    /// <summary>
    /// Gets or sets the column delimiter used in the data source.
    /// </summary>
    public string ColumnDelimiter
    {
        get => Model.ColumnDelimiter;
        set
        {
            if (value == Model.ColumnDelimiter)
            {
                return;
            }

            Model.ColumnDelimiter = value;
        }
    }

    /// <summary>
    /// Gets or sets the amount of characters used for the value length of the column.
    /// </summary>
    public string Length
    {
        get => Model.Length;
        set
        {
            if (value == Model.Length)
            {
                return;
            }

            Model.Length = value;
        }
    }

    /// <summary>
    /// Gets or sets the delimiting character shown before and after the field.
    /// </summary>
    public string FieldQuote
    {
        get => Model.FieldQuote;
        set
        {
            if (value == Model.FieldQuote)
            {
                return;
            }

            Model.FieldQuote = value;
        }
    }

    /// <summary>
    /// Gets or sets the row delimiter used in the data source.
    /// </summary>
    public string RowDelimiter
    {
        get => Model.RowDelimiter;
        set
        {
            if (value == Model.RowDelimiter)
            {
                return;
            }

            Model.RowDelimiter = value;
        }
    }

    /// <summary>
    /// Gets or sets the AWS S3 bucket name.
    /// </summary>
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

    /// <summary>
    /// The keys are held here as well as on Model, so a null assignment clears this copy but keeps
    /// the value already on Model.
    /// </summary>
    private string? _accessKey;
    /// <summary>
    /// Gets or sets the AWS S3 access key.
    /// </summary>
    public string? AccessKey
    {
        get => _accessKey;
        set
        {
            if (value == _accessKey)
            {
                return;
            }

            _accessKey = value;
            // Null is never written through to Model, so a key that has been set there cannot be
            // cleared through this property.
            if (value != null)
            {
                Model.AccessKey = value;
            }
        }
    }

    private string? _secretAccessKey;
    /// <summary>
    /// Gets or sets the AWS S3 secret access key.
    /// </summary>
    public string? SecretAccessKey
    {
        get => _secretAccessKey;
        set
        {
            if (value == _secretAccessKey)
            {
                return;
            }

            _secretAccessKey = value;
            if (value != null)
            {
                Model.SecretAccessKey = value;
            }
        }
    }

    /// <summary>
    /// Saves the configuration using the discovery service.
    /// </summary>
    /// <returns>True if the configuration was saved successfully; otherwise, false.</returns>
    public async Task<bool> SaveConfigurationAsync()
    {
        return await _discoveryService.SaveConfigurationAsync(Model);
    }

    /// <summary>
    /// Cancels the current configuration.
    /// </summary>
    public void CancelConfiguration()
    {
        _discoveryService.CancelConfiguration(Model);
    }

    /// <summary>
    /// Loads the source system data.
    /// </summary>
    public async Task LoadSourceSystemData()
    {
        await LoadSourceSystemDataInternAsync(_discoveryService);
    }

    /// <summary>
    /// Generates the discovery data and stores it in an API storage adapter.
    /// </summary>
    public async Task GenerateDiscoveryWithApiStorageAdapter()
    {
        await GenerateDiscoveryWithApiStorageAdapterInternAsync(
            _discoveryService,
            _storageAdapterFactory);
    }

    /// <summary>
    /// Generates the discovery data and stores it in a file storage adapter.
    /// </summary>
    /// <param name="outputPath">The output path for the discovery file.</param>
    public async Task GenerateDiscoveryWithFileStorageAdapter(string? outputPath)
    {
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(
            _discoveryService,
            _storageAdapterFactory,
            _settingsManager,
            outputPath);
    }

    /// <summary>
    /// The type of the discovery model.
    /// </summary>
    public string DiscoveryType() => "CSV AWS";
}
