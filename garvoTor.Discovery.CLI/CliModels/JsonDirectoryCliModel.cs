/*
 * Wraps a JsonDirectoryModel for the command line. Its directory and nested-JSON delimiter are
 * exposed as properties that write straight through to the model. Save, cancel, load and
 * discovery-generation requests are routed to the injected service, handing the storage adapter
 * factory (and, for file output, the settings manager) to base-class helpers. The messenger is
 * passed only to the base constructor and is not kept here.
 */
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.CLI.CliModels;

public class JsonDirectoryCliModel : BaseCliModel<JsonDirectoryModel>, ICliModel
{
    private IService<JsonDirectoryModel> _service;
    private SettingsManager _settingsManager;
    private IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    public JsonDirectoryCliModel(IService<JsonDirectoryModel> service, SettingsManager settingsManager,
        JsonDirectoryModel model, IDiscoveryStorageAdapterFactory storageAdapterFactory, IMessenger messenger) : base(
        model, messenger)
    {
        _service = service;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
    }

    public string Directory
    {
        get => Model.Directory;
        set
        {
            // Assigning the value already held returns early and leaves the model untouched. Any
            // different value, null included, is written through.
            if (value == Model.Directory)
                return;

            Model.Directory = value;
        }
    }

    public string NestedJsonDelimiter
    {
        get => Model.NestedJsonDelimiter;
        set
        {
            if (value == Model.NestedJsonDelimiter)
                return;

            Model.NestedJsonDelimiter = value;
        }
    }

    public async Task<bool> SaveConfigurationAsync()
    {
        // The returned flag is exactly what the service reports for this model; the wrapper adds
        // no checks of its own.
        return await _service.SaveConfigurationAsync(Model);
    }

    public void CancelConfiguration()
    {
        _service.CancelConfiguration(Model);
    }

    public async Task LoadSourceSystemData()
    {
        await LoadSourceSystemDataInternAsync(_service);
    }

    public async Task GenerateDiscoveryWithApiStorageAdapter()
    {
        await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory);
    }

    /// <summary>
    /// outputPath may be null. It is forwarded unchanged with the settings manager, so the base
    /// helper decides what a missing path means.
    /// </summary>
    public async Task GenerateDiscoveryWithFileStorageAdapter(string? outputPath)
    {
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager,
            outputPath);
    }

    /// <summary>
    /// A fixed label for this wrapper kind, the same for every instance whatever the model holds.
    /// </summary>
    public string DiscoveryType()
    {
        return "JSON Local";
    }
}
