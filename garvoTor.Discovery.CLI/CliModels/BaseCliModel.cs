namespace garvoTor.Discovery.CLI.CliModels;

using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels;
using garvoTor.Discovery.Models.StorageAdapterModels;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

/// <summary>
/// Base CLI model class that provides common functionality for all discovery CLI models.
/// </summary>
/// <typeparam name="TModel">The type of the discovery model that this CLI model handles.</typeparam>
public class BaseCliModel<TModel> : ObservableObject
    where TModel : BaseDiscoveryModel
{
    private readonly TModel _model;
    private readonly IMessenger _messenger;
    private SourceSystemModel? _sourceSystemModel;

    public BaseCliModel(TModel model, IMessenger messenger)
    {
        _model = model;
        _messenger = messenger;
    }

    /// <summary>
    /// The discovery model wrapped by this CLI model.
    /// </summary>
    public TModel Model { get => _model; }

    /// <summary>
    /// API storage adapter model used to publish the discovery to an API storage adapter.
    /// </summary>
    public ApiStorageAdapterModel ApiStorageAdapterModel { get; set; } = new ApiStorageAdapterModel();

    /// <summary>
    /// Gets or sets the unique identifier of the discovery model.
    /// </summary>
    public Guid Id
    {
        get => _model.Id;
        set
        {
            if (value == _model.Id)
            {
                return;
            }

            _model.Id = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the discovery model.
    /// </summary>
    public string Name
    {
        get => _model.Name;
        set
        {
            if (value == _model.Name)
            {
                return;
            }

            _model.Name = value;
        }
    }

    /// <summary>
    /// Gets the last execution time of the discovery model in parentheses, or null if it has never been executed.
    /// </summary>
    public string? LastExecutionTime => _model.LastExecutionTime is not null ? $"({_model.LastExecutionTime})" : null;

    /// <summary>
    /// Initializes the source system data from the discovery service.
    /// </summary>
    /// <param name="service">The discovery service to use.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected async Task LoadSourceSystemDataInternAsync(IService<TModel> service)
    {
        try
        {
            // The source model set here is what GenerateDiscoveryInternAsync needs. If this load
            // fails it stays null, and generation then stops with an error message.
            _sourceSystemModel = await service.LoadSourceSystemDataAsync(_model);

            // Select all objects of the source system
            SelectAllSourceObjects();
        }
        catch (Exception ex)
        {
            // A failed load is logged and passed on, so the caller can tell the user which
            // sensitive properties a failed sign-in needs.
            LogException(ex);
            throw;
        }
    }

    /// <summary>
    /// Generates the discovery using an API storage adapter.
    /// </summary>
    /// <param name="service">The discovery service to use.</param>
    /// <param name="storageAdapterFactory">The factory to create storage adapters.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected async Task GenerateDiscoveryWithApiStorageAdapterInternAsync(
        IService<TModel> service,
        IDiscoveryStorageAdapterFactory storageAdapterFactory)
    {
        // Create API storage adapter and publish it to the API
        await GenerateDiscoveryInternAsync(
            service,
            storageAdapterFactory.CreateApiStorageAdapter(ApiStorageAdapterModel));
    }

    /// <summary>
    /// Generates the discovery using a file storage adapter.
    /// </summary>
    /// <param name="service">The discovery service to use.</param>
    /// <param name="storageAdapterFactory">The factory to create storage adapters.</param>
    /// <param name="settingsManager">The settings manager to get storage paths.</param>
    /// <param name="outputPath">Optional output path for the discovery file.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected async Task GenerateDiscoveryWithFileStorageAdapterInternAsync(
        IService<TModel> service,
        IDiscoveryStorageAdapterFactory storageAdapterFactory,
        SettingsManager settingsManager,
        string? outputPath)
    {
        string defaultFileName;
        string storageDirectory;

        // If output path is not provided, use the default path and the current time as file name
        if (outputPath == null)
        {
            // Local time to the second: two runs for the same name within the same second produce
            // the same path.
            defaultFileName = $"{Model.Name}_{DateTime.Now:yyyyMMdd_HHmmss}.yaml";
            storageDirectory = settingsManager.DiscoveryFileStorageDirectory;
        }
        else
        {
            defaultFileName = Path.GetFileName(outputPath);
            // GetDirectoryName returns an empty string, not null, for a bare file name, so
            // "out.yaml" leaves storageDirectory empty instead of using the settings directory.
            storageDirectory = Path.GetDirectoryName(outputPath)
                ?? settingsManager.DiscoveryFileStorageDirectory;
        }

        // When outputPath is given it is used exactly as passed; the directory and file name
        // worked out above only matter for the default path.
        string filePath = outputPath ?? Path.Combine(storageDirectory, defaultFileName);

        // Create local storage adapter and save it locally at file path
        await GenerateDiscoveryInternAsync(
            service,
            storageAdapterFactory.CreateLocalStorageAdapter(filePath));
    }

    /// <summary>
    /// Generates the discovery model using the provided service and storage adapter.
    /// </summary>
    /// <param name="service">The discovery service.</param>
    /// <param name="storageAdapter">The storage adapter to use.</param>
    /// <returns>True if the discovery was generated successfully; otherwise, false.</returns>
    protected async Task<bool> GenerateDiscoveryInternAsync(
        IService<TModel> service,
        IDiscoveryStorageAdapter storageAdapter)
    {
        if (_sourceSystemModel == null)
        {
            _messenger.Send(new LogMessageError("No source system data available"));
            return false;
        }

        try
        {
            return await service.GenerateDiscoveryAsync(
                _sourceSystemModel,
                storageAdapter,
                _model);
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError("Error while generating discovery", ex));
            return false;
        }
    }

    /// <summary>
    /// Gets an observable collection of source objects from the source system model.
    /// </summary>
    public ObservableCollection<SourceObjectModel> SourceObjectModels
    {
        get
        {
            // Each get returns a new collection. The SourceObjectModel items are shared, so
            // changes to items are kept, but adding or removing items changes only the copy.
            return _sourceSystemModel != null
                    ? new ObservableCollection<SourceObjectModel>(_sourceSystemModel.SourceObjectModels)
                    : [];
        }
    }

    private void SelectAllSourceObjects()
    {
        foreach (SourceObjectModel source in SourceObjectModels)
        {
            source.IsSelected = true;
        }
    }

    private void LogException(Exception ex)
    {
        Exception? currentException = ex;
        // Walks the InnerException chain, one message per level. AggregateException siblings
        // beyond InnerException are not walked.
        while (currentException is not null)
        {
            _messenger.Send(new LogMessageError($"Exception: {currentException.Message}", currentException));
            currentException = currentException.InnerException;
        }
    }
}
