/*
 * Builds SqlServerViewModel instances. The services shared by every instance are injected once
 * into the factory, while the model and the MainViewModel are supplied on each call. The
 * single-model Create forwards everything to the view model constructor, and the sequence overload
 * maps each model through it.
 */
using garvoTor.Discovery.Helpers;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Models;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.ViewModels;

public class SqlServerViewModelFactory : IViewModelFactory<SqlServerViewModel, SqlServerModel>
{
#region Fields

    private readonly IService<SqlServerModel> _service;
    private readonly INavigationMapper _navigationMapper;
    private readonly SettingsManager _settingsManager;
    private readonly IDiscoveryStorageAdapterFactory _storageAdapterFactory;
    private readonly IGarvotorApiClient _apiClient;
    private readonly IAuthenticationCacheService _authCacheService;
    private readonly IMessenger _messenger;

#endregion

#region Constructors

    public SqlServerViewModelFactory(IService<SqlServerModel> service, INavigationMapper navigationMapper, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IGarvotorApiClient apiClient, IAuthenticationCacheService authCacheService, IMessenger messenger)
    {
        _service = service;
        _navigationMapper = navigationMapper;
        _settingsManager = settingsManager;
        _storageAdapterFactory = storageAdapterFactory;
        _apiClient = apiClient;
        _authCacheService = authCacheService;
        _messenger = messenger;
    }

#endregion

#region Methods

    public SqlServerViewModel Create(SqlServerModel model, MainViewModel mainViewModel)
    {
        // Argument order follows the view model constructor, not this factory's: mainViewModel
        // goes third and model fifth.
        return new SqlServerViewModel(_service, _navigationMapper, mainViewModel, _settingsManager, model, _storageAdapterFactory, _apiClient, _authCacheService, _messenger);
    }

    public IEnumerable<SqlServerViewModel> Create(IEnumerable<SqlServerModel> models, MainViewModel mainViewModel)
    {
        // Select is deferred, so nothing is built until the result is enumerated, and each
        // enumeration creates fresh view models; a null sequence throws ArgumentNullException
        // here.
        return models.Select(x => Create(x, mainViewModel));
    }

#endregion
}
