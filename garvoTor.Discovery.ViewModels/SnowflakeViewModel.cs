/*
 * Binds a Snowflake connection form to a SnowflakeModel. Each connection property reads from and
 * writes to the model, and on every real change it revalidates and raises a change notification.
 * The password is held in a view-model field and copied to the model only when it is non-null.
 * ValidateAllProperties and SaveConfigurationAsync override hooks of the base view model. Four
 * generated commands, all gated by CanDoAnything, either cancel the edit or hand the injected
 * service, storage factory, settings and navigation objects to the base class's shared load and
 * discovery routines.
 */
using garvoTor.Discovery.Helpers;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Models;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.ApiExportModels;
using garvoTor.Discovery.Core.DiscoveryServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using garvoTor.Discovery.Core.Storage;
using System.Threading.Tasks;
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.ViewModels;

public partial class SnowflakeViewModel : BaseViewModel<SnowflakeModel>
{
#region Fields

    /// <summary>
    /// Service for this model type; the same instance is given to the cancel, load and both
    /// discovery routines below.
    /// </summary>
    private IService<SnowflakeModel> _service;
    private INavigationMapper _navigationMapper;
    /// <summary>
    /// Navigation target after cancelling, also passed to both discovery routines; it is supplied
    /// per view model rather than shared.
    /// </summary>
    private MainViewModel _mainViewModel;
    private SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;

    /// <summary>
    /// The generated AuthenticationTypes property exposes the choices filled once in the
    /// constructor: password and SSO.
    /// </summary>
    [ObservableProperty]
    private IList<string> _authenticationTypes;

    /// <summary>
    /// Kept apart from Model.Password: the getter reads only this field, so a new view model shows
    /// a null password even when the model already holds one.
    /// </summary>
    private string _password;

#endregion

#region Constructors

    public SnowflakeViewModel(
        IService<SnowflakeModel> service,
        INavigationMapper navigationMapper,
        MainViewModel mainViewModel,
        SettingsManager settingsManager,
        SnowflakeModel model,
        IDiscoveryStorageAdapterFactory storageAdapterFactory,
        IGarvotorApiClient apiClient,
        IAuthenticationCacheService authCacheService,
        IMessenger messenger)
        : base(model, apiClient, authCacheService, messenger)
    {
        _service = service;
        _navigationMapper = navigationMapper;
        _mainViewModel = mainViewModel;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        // Assigning the backing field rather than the generated property raises no change
        // notification during construction.
        _authenticationTypes = [SnowflakeModel.PasswordAuthentication, SnowflakeModel.SSOAuthentication];
    }

#endregion

#region Properties

    public string Database
    {
        get => Model.Database;
        set
        {
            // Equal values return early, so re-entering the same text neither revalidates nor
            // notifies; every model-backed setter here follows this pattern.
            if (value == Model.Database) return;
            Model.Database = value;
            ValidateProperty(value);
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
            ValidateProperty(value);
            OnPropertyChanged();
        }
    }

    public string User
    {
        get => Model.User;
        set
        {
            if (value == Model.User) return;
            Model.User = value;
            ValidateProperty(value);
            OnPropertyChanged();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            // A null value clears this field but leaves Model.Password as it was, and it skips
            // validation; for example, setting abc and then null keeps abc in the model while the
            // getter returns null.
            if (value == _password) return;
            _password = value;
            if (value is not null)
            {
                Model.Password = value;
                ValidateProperty(value);
            }

            OnPropertyChanged();
        }
    }

    public string Account
    {
        get => Model.Account;
        set
        {
            if (value == Model.Account) return;
            Model.Account = value;
            ValidateProperty(value);
            OnPropertyChanged();
        }
    }

    public string Schema
    {
        get => Model.Schema;
        set
        {
            if (value == Model.Schema) return;
            Model.Schema = value;
            ValidateProperty(value);
            OnPropertyChanged();
        }
    }

    public string Role
    {
        get => Model.Role;
        set
        {
            if (value == Model.Role) return;
            Model.Role = value;
            ValidateProperty(value);
            OnPropertyChanged();
        }
    }

    public string Warehouse
    {
        get => Model.Warehouse;
        set
        {
            if (value == Model.Warehouse) return;
            Model.Warehouse = value;
            ValidateProperty(value);
            OnPropertyChanged();
        }
    }

#endregion

#region Methods

    protected override bool ValidateAllProperties()
    {
        // Clearing first makes the result depend only on this pass, so an error recorded for User
        // under password authentication does not linger after switching to SSO, where User is no
        // longer checked.
        ClearAllErrors();
        ValidateProperty(Name);
        ValidateProperty(Database);
        ValidateProperty(Account);
        ValidateProperty(AuthenticationType);
        ValidateProperty(Schema);
        //Validate all passworted Authentification specific properties
        if (Model.AuthenticationType == SnowflakeModel.PasswordAuthentication)
        {
            // With SSO chosen, User and Password are skipped. Role and Warehouse are never checked
            // in this pass.
            ValidateProperty(User);
            ValidateProperty(Password);
        }

        return !HasErrors;
    }

    protected override async Task<bool> SaveConfigurationAsync()
    {
        // Returns the service's success flag unchanged.
        return await _service.SaveConfigurationAsync(Model);
    }

#endregion

#region Commands

    /// <summary>
    /// The toolkit generates CancelConfigurationCommand from this method; like the other three
    /// commands here, it is enabled only while CanDoAnything is true.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private Task CancelConfigurationAsync()
    {
        // The service is told to cancel before navigation leaves the form; both calls are
        // synchronous, hence the completed task.
        _service.CancelConfiguration(Model);
        _navigationMapper.Navigate(_mainViewModel);

        return Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private async Task LoadSourceSystemDataAsync()
    {
        await LoadSourceSystemDataInternAsync(_service);
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private async Task GenerateDiscoveryWithApiStorageAdapter()
    {
        // API variant: the shared routine gets the storage factory and navigation objects, but no
        // SettingsManager.
        await GenerateDiscoveryWithApiStorageAdapterInternAsync(_service, _storageAdapterFactory, _navigationMapper, _mainViewModel);
    }

    [RelayCommand(CanExecute = nameof(CanDoAnything))]
    private async Task GenerateDiscoveryWithFileStorageAdapter()
    {
        // File variant: the only command that passes the SettingsManager.
        await GenerateDiscoveryWithFileStorageAdapterInternAsync(_service, _storageAdapterFactory, _settingsManager, _navigationMapper, _mainViewModel);
    }

#endregion
}
