/*
 * Wraps a CsvAzureModel so the command line can edit it. Each public property reads from the
 * base-class Model and writes into it when the value changes. The access token is the exception:
 * it is kept in a local field and copied into Model only when it is not null. Static lookup lists
 * supply the row delimiter and path type choices. The save, cancel, load and generate methods hand
 * Model, the injected service, the storage adapter factory and the settings manager on to the
 * service or to base-class helpers.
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

public class CsvAzureCliModel : BaseCliModel<CsvAzureModel>, ICliModel
{
    private readonly IService<CsvAzureModel> _service;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    
    /// <summary>
    /// Only the model and messenger go to the base class, which exposes the model as Model; the
    /// service, settings manager and storage adapter factory are kept for the forwarding methods at
    /// the end.
    /// </summary>
    public CsvAzureCliModel(IService<CsvAzureModel> service, SettingsManager settingsManager, CsvAzureModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : base(model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }
    
    [LookupReference]
    public static IList<string> RowDelimiters
    {
        get
        {
            // A fresh list is built on every read, so a caller that edits it changes nothing for
            // the next caller; the first entry is string.Empty and the other three come from
            // CsvAzureModel constants.
            return new List<string>
            {
                string.Empty,
                CsvAzureModel.NewLine,
                CsvAzureModel.CarriageReturnNewLine,
                CsvAzureModel.CarriageReturn
            };
        }
    }
    
    /// <summary>
    /// This list is also rebuilt on every read, and the PathType setter accepts any string without
    /// checking it against these entries.
    /// </summary>
    [LookupReference]
    public static IList<string> PathTypes => new List<string>
    {
        "Single CSV File",
        "Directory",
        "Directory With Partitioned Entities"
    };

    public string Path
    {
        get => Model.Path;
        set
        {
            // String == compares by value, so writing the current value back (null over null
            // included) returns without touching Model; every setter in this class follows the
            // same pattern.
            if (value == Model.Path)
            {
                return;
            }

            Model.Path = value;
        }
    }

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
    
    public string AzureStorageAccountName
    {
        get => Model.AzureStorageAccountName;
        set
        {
            if (value == Model.AzureStorageAccountName)
            {
                return;
            }

            Model.AzureStorageAccountName = value;
        }
    }

    public string AzureContainerUrl
    {
        get => Model.AzureContainerUrl;
        set
        {
            if (value == Model.AzureContainerUrl)
            {
                return;
            }

            Model.AzureContainerUrl = value;
        }
    }

    private string _accessToken;
    public string AccessToken
    {
        // Reads the local field, not Model.AccessToken, so it starts null even when Model already
        // carries a token.
        get => _accessToken;
        set
        {
            if (value == _accessToken)
            {
                return;
            }

            _accessToken = value;
            // Setting null clears only the local field; Model.AccessToken keeps its last non-null
            // value.
            if (value != null)
                Model.AccessToken = value;
        }
    }

    public async Task<bool> SaveConfigurationAsync() => await _service.SaveConfigurationAsync(Model);

    public void CancelConfiguration() => _service.CancelConfiguration(Model);

    public async Task LoadSourceSystemData() => await LoadSourceSystemDataInternAsync(_service);
    
    public async Task GenerateDiscoveryWithApiStorageAdapter() => await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);

    /// <summary>
    /// This is the only method here that uses the settings manager, and outputPath goes to the base
    /// helper unchanged.
    /// </summary>
    public async Task GenerateDiscoveryWithFileStorageAdapter(string outputPath) => await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, outputPath);
    
    public string DiscoveryType() => "CSV Azure";
}
