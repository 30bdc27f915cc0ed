/*
 * Builds Parquet OneLake view models by pairing each model and a caller-supplied main view model
 * with dependencies injected once into the factory, so every view model it creates shares the same
 * service, navigation, settings, storage, API, authentication-cache and messaging instances.
 */
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Helpers;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.ViewModels
{
    public class ParquetOneLakeViewModelFactory : IViewModelFactory<ParquetOneLakeViewModel , ParquetOneLakeModel>
	{
		private IService<ParquetOneLakeModel> _service;
		private INavigationMapper _navigationMapper;
		private SettingsManager _settingsManager;
		private IDiscoveryStorageAdapterFactory _storageAdapterFactory;
		private IGarvotorApiClient _apiClient;
		private IAuthenticationCacheService _authCacheService;
		private IMessenger _messenger;

		/// <summary>
		/// The constructor stores each dependency as given, with no null checks, so a null argument
		/// surfaces only when a created view model uses it.
		/// </summary>
		public ParquetOneLakeViewModelFactory(IService<ParquetOneLakeModel> service, INavigationMapper navigationMapper, SettingsManager settingsManager, IDiscoveryStorageAdapterFactory storageAdapterFactory, IGarvotorApiClient apiClient, IAuthenticationCacheService authCacheService, IMessenger messenger)
        {
			_service = service;
			_navigationMapper = navigationMapper;
			_settingsManager = settingsManager;
			_storageAdapterFactory = storageAdapterFactory;
			_apiClient = apiClient;
			_authCacheService = authCacheService;
			_messenger = messenger;
		}

        /// <summary>
        /// Only the model and main view model vary per call; everything else is forwarded from the
        /// fields.
        /// </summary>
        public ParquetOneLakeViewModel Create(ParquetOneLakeModel model, MainViewModel mainViewModel) =>
            new(_service ,_navigationMapper, mainViewModel, _settingsManager, model, _storageAdapterFactory, _apiClient, _authCacheService, _messenger);

		/// <summary>
		/// Select is lazy: nothing is built until enumeration, and enumerating twice creates a
		/// fresh set of view models each time.
		/// </summary>
		public IEnumerable<ParquetOneLakeViewModel> Create(IEnumerable<ParquetOneLakeModel> models, MainViewModel mainViewModel) => models.Select(x => Create(x, mainViewModel));
	}
}
