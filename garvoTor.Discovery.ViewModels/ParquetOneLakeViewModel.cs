/*
 * Configures a Parquet source on OneLake by exposing the model's fields as bindable properties
 * that write straight through to the model and validate on every change. It also supplies the
 * option lists for authentication and file path types, and forwards commands to the injected
 * service and to base-class helpers. A full validation pass checks the tenant and client fields
 * only when the default credential option is not selected. All four commands share the same
 * CanDoAnything guard.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Helpers;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static garvoTor.Discovery.Core.Handlers.DataFormatHandler.ParquetDeltaHandler;

namespace garvoTor.Discovery.ViewModels;

public partial class ParquetOneLakeViewModel : BaseViewModel<ParquetOneLakeModel>
{
    private readonly IService<ParquetOneLakeModel>    service;
    private readonly INavigationMapper             navigationMapper;
    private readonly MainViewModel                 mainViewModel;
    private readonly SettingsManager               settingsManager;
    private readonly IDiscoveryStorageAdapterFactory storageAdapterFactory;

    /// <summary>
    /// The toolkit generates a bindable AuthenticationTypes property from this field; it holds the
    /// two authentication choices filled in by the constructor.
    /// </summary>
    [ObservableProperty]
    private IList<string> _authenticationTypes;

    [ObservableProperty]
    private IList<string> _filePathTypes;

    /// <summary>
    /// The secret's getter reads this field, not the model, so the model only ever receives
    /// non-null secrets.
    /// </summary>
    private string _servicePrincipalClientSecret;

    public ParquetOneLakeViewModel(
        IService<ParquetOneLakeModel> service,
        INavigationMapper navigationMapper,
        MainViewModel mainViewModel,
        SettingsManager settingsManager,
        ParquetOneLakeModel model,
        IDiscoveryStorageAdapterFactory storageAdapterFactory,
        IGarvotorApiClient apiClient,
        IAuthenticationCacheService authCacheService,
        IMessenger messenger) : base(model, apiClient, authCacheService, messenger)
    {
        this.service             = service;
        this.navigationMapper    = navigationMapper;
        this.mainViewModel       = mainViewModel;
        this.settingsManager      = settingsManager;
        this.storageAdapterFactory = storageAdapterFactory;

        // The constructor assigns the backing fields directly, so no change notifications are
        // raised while the object is being built.
        _authenticationTypes = new List<string>
        {
            ParquetOneLakeModel.DefaultAzureCredentialAuthentication,
            ParquetOneLakeModel.ServicePrincipalAuthentication
        };

        // These path type constants come from the statically imported ParquetDeltaHandler.
        _filePathTypes = new List<string>
        {
            MultipleFoldersPathType,
            DeltaParquetEntityPathType,
            SingleFileFilePathType
        };
    }

    public string Workspace
    {
        get => Model.Workspace;
        set
        {
            // Unchanged values return early, so no redundant validation or notification happens;
            // otherwise the model is updated and validated before the UI is notified.
            if (value == Model.Workspace) return;

            Model.Workspace = value;
            ValidateProperty(value, nameof(Workspace));
            OnPropertyChanged();
        }
    }

    public string AuthenticationType
    {
        get => Model.AuthenticationType;
        set
        {
            if (value == Model.AuthenticationType) return;

            Model.AuthenticationType = value;
            ValidateProperty(value, nameof(AuthenticationType));
            OnPropertyChanged();
        }
    }

    public string TenantId
    {
        get => Model.TenantId;
        set
        {
            if (value == Model.TenantId) return;

            Model.TenantId = value;
            ValidateProperty(value, nameof(TenantId));
            OnPropertyChanged();
        }
    }

    public string ServicePrincipalClientId
    {
        get => Model.ServicePrincipalClientId;
        set
        {
            if (value == Model.ServicePrincipalClientId) return;

            Model.ServicePrincipalClientId = value;
            ValidateProperty(value, nameof(ServicePrincipalClientId));
            OnPropertyChanged();
        }
    }

    public string ServicePrincipalClientSecret
    {
        get => _servicePrincipalClientSecret;
        set
        {
            if (value == _servicePrincipalClientSecret) return;

            _servicePrincipalClientSecret = value;
            // Null clears the view-model field but leaves the model's earlier secret and its
            // validation state alone; for example, setting "abc" then null leaves the model
            // holding "abc" while the getter returns null.
            if (value != null)
            {
                Model.ServicePrincipalClientSecret = value;
                ValidateProperty(value, nameof(ServicePrincipalClientSecret));
            }
            OnPropertyChanged();
        }
    }

    public string FilePathType
    {
        get => Model.FilePathType;
        set
        {
            if (value == Model.FilePathType) return;

            Model.FilePathType = value;
            ValidateProperty(value, nameof(FilePathType));
            OnPropertyChanged();
        }
    }

    public string FilePath
    {
        get => Model.FilePath;
        set
        {
            if (value == Model.FilePath) return;

            Model.FilePath = value;
            ValidateProperty(value, nameof(FilePath));
            OnPropertyChanged();
        }
    }

    protected override bool ValidateAllProperties()
    {
        // Clearing first drops stale errors, such as service-principal errors left over after
        // switching back to the default credential.
        ClearAllErrors();

        ValidateProperty(Workspace, nameof(Workspace));
        ValidateProperty(AuthenticationType, nameof(AuthenticationType));
        ValidateProperty(FilePathType, nameof(FilePathType));
        ValidateProperty(FilePath, nameof(FilePath));

        // With the default credential, the tenant and client fields are not checked, so their
        // errors cannot block saving.
        if (Model.AuthenticationType == ParquetOneLakeModel.DefaultAzureCredentialAuthentication)
        {
            return !HasErrors;
        }
        else
        {
            // The secret is validated using the view-model field, which may differ from the value
            // the model holds.
            ValidateProperty(TenantId, nameof(TenantId));
            ValidateProperty(ServicePrincipalClientId, nameof(ServicePrincipalClientId));
            ValidateProperty(ServicePrincipalClientSecret, nameof(ServicePrincipalClientSecret));
        }

        return !HasErrors;
    }

    protected override async Task<bool> SaveConfigurationAsync()
    {
        // Returns the service's result unchanged; the model object itself is passed, not a copy
        // made here.
        return await service.SaveConfigurationAsync(Model);
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private Task CancelConfigurationAsync()
    {
        // The service handles the model before navigation returns to the main view; nothing is
        // awaited, so a completed task is returned.
        service.CancelConfiguration(Model);
        navigationMapper.Navigate(mainViewModel);

        return Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private async Task LoadSourceSystemDataAsync()
    {
        // Loading is handled entirely by the base-class helper, using this view model's service.
        await LoadSourceSystemDataInternAsync(service);
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private async Task GenerateDiscoveryWithApiStorageAdapter()
    {
        await GenerateDiscoveryWithApiStorageAdapterInternAsync(service, storageAdapterFactory, navigationMapper, mainViewModel);
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private async Task GenerateDiscoveryWithFileStorageAdapter()
    {
        // Unlike the API adapter variant, the file storage path also needs the settings manager.
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(service, storageAdapterFactory, settingsManager, navigationMapper, mainViewModel);
    }
}
