/*
 * Wraps a local CSV discovery model for the command line. Each public property reads from Model
 * and writes straight into it when a setter gets a changed value. Two static lookup lists offer
 * the path types and row delimiters, but neither FilePathType nor RowDelimiter is checked against
 * them. Saving and cancelling hand Model to the injected service. Loading and discovery generation
 * go through base-class helpers with the stored service and storage adapter factory, plus the
 * settings manager for file output.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class CsvDirectoryCliModel : BaseCliModel<CsvDirectoryModel>, ICliModel
{
    private readonly IService<CsvDirectoryModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    /// <summary>
    /// Only the model and messenger reach the base class; the other three dependencies are held for
    /// the forwarding methods.
    /// </summary>
    public CsvDirectoryCliModel(
        IService<CsvDirectoryModel> service, 
        SettingsManager settingsManager, 
        CsvDirectoryModel model, 
        IDiscoveryStorageAdapterFactory storageAdapterFactory,
        IMessenger messenger) : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }
    
    /// <summary>
    /// Each read builds a new list of three literal strings, the same three the Azure CSV model
    /// offers.
    /// </summary>
    [LookupReference]
    public static IList<string> PathTypes => new List<string>
    {
        "Single CSV File",
        "Directory",
        "Directory With Partitioned Entities"
    };
    
    /// <summary>
    /// This is also a new list on each read; index 0 is string.Empty and the other entries are
    /// CsvDirectoryModel constants.
    /// </summary>
    [LookupReference]
    public static IList<string> RowDelimiters => new List<string>
    {
        string.Empty,
        CsvDirectoryModel.NewLine,
        CsvDirectoryModel.CarriageReturnNewLine,
        CsvDirectoryModel.CarriageReturn
    };

    public string FilePathType
    {
        get => Model.FilePathType;
        set
        {
            // Returning on an equal value means Model is written only when the value actually
            // changes.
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
    /// Returns whatever bool the service reports for Model.
    /// </summary>
    public async Task<bool> SaveConfigurationAsync() => await _service.SaveConfigurationAsync(Model);

    public void CancelConfiguration() => _service.CancelConfiguration(Model);
    
    public async Task LoadSourceSystemData() => await LoadSourceSystemDataInternAsync(_service);

    public async Task GenerateDiscoveryWithApiStorageAdapter() => await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);

    /// <summary>
    /// The settings manager is used here and nowhere else in this class.
    /// </summary>
    public async Task GenerateDiscoveryWithFileStorageAdapter(string outputPath) => await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    
    public string DiscoveryType() => "CSV Local";
}
