/*
 * Keeps one observable collection of CLI models for each of fourteen discovery source kinds, and
 * keeps those collections in step with the discovery services. The constructor stores a service
 * and a factory per kind, creates empty collections and registers messenger handlers.
 * InitializeAsync then fills all fourteen collections at once, each from its service's GetAllAsync
 * passed through the matching factory. After that, ModelMessage notices change the collections,
 * and four log-message types are forwarded to the logger. Callers can list the fourteen kinds
 * under string keys, build a blank CLI model for a model type, delete configurations through the
 * owning service, and read the collections or their total count under the same keys.
 */
using garvoTor.Discovery.CLI.Models;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.ApplicationModels;
using garvoTor.Discovery.Models.DiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using Microsoft.Extensions.Logging;

using System.Collections.ObjectModel;
namespace garvoTor.Discovery.CLI.CliModels;

public class MainCliModel : IMainCliModel
{
    /// <summary>
    /// One discovery service per source kind. Each one supplies GetAllAsync for the initial load
    /// and for reloads on Updated or Refreshed notices, and DeleteAsync for both delete methods.
    /// Everywhere below, a service is paired with the factory and collection of the same kind.
    /// </summary>
    private readonly IService<CsvDirectoryModel> _csvDirectoryService;
    private readonly IService<SqlServerModel> _sqlServerService;
    private readonly IService<DeltaParquetFolderModel> _deltaParquetFolderService;
    private readonly IService<DeltaParquetFolderAzureModel> _deltaParquetAzureFolderService;
    private readonly IService<SnowflakeModel> _snowflakeService;
    private readonly IService<MySqlModel> _mySqlService;
    private readonly IService<PostgreSqlModel> _postgreSqlService;
    private readonly IService<OracleModel> _oracleService;
    private readonly IService<CsvAzureModel> _csvAzureService;
    private readonly IService<DeltaParquetAwsModel> _deltaParquetAwsService;
    private readonly IService<CsvAwsModel> _csvAwsService;
    private readonly IService<JsonDirectoryModel> _jsonDirectoryService;
    private readonly IService<UnityCatalogModel> _unityCatalogService;
    private readonly IService<ParquetOneLakeModel> _parquetOneLakeService;

    /// <summary>
    /// One factory per source kind, turning a stored model into its CLI model. These are used for
    /// the initial load, for reloads, for Added notices and for the blank configurations built by
    /// CreateNewDiscoveryConfiguration.
    /// </summary>
    private readonly ICliModelFactory<CsvDirectoryCliModel, CsvDirectoryModel> _csvDirectoryCliModelFactory;
    private readonly ICliModelFactory<SqlServerCliModel, SqlServerModel> _sqlServerCliModelFactory;
    private readonly ICliModelFactory<DeltaParquetFolderCliModel, DeltaParquetFolderModel> _deltaParquetFolderCliModelFactory;
    private readonly ICliModelFactory<DeltaParquetFolderAzureCliModel, DeltaParquetFolderAzureModel> _deltaParquetAzureFolderCliModelFactory;
    private readonly ICliModelFactory<SnowflakeCliModel, SnowflakeModel> _snowflakeCliModelFactory;
    private readonly ICliModelFactory<MySqlCliModel, MySqlModel> _mySqlCliModelFactory;
    private readonly ICliModelFactory<PostgreSqlCliModel, PostgreSqlModel> _postgreSqlCliModelFactory;
    private readonly ICliModelFactory<OracleCliModel, OracleModel> _oracleCliModelFactory;

    private readonly ICliModelFactory<CsvAzureCliModel, CsvAzureModel> _csvAzureCliModelFactory;
    private readonly ICliModelFactory<DeltaParquetAwsCliModel, DeltaParquetAwsModel> _deltaParquetAwsCliModelFactory;
    private readonly ICliModelFactory<CsvAwsCliModel, CsvAwsModel> _csvAwsCliModelFactory;
    private readonly ICliModelFactory<JsonDirectoryCliModel, JsonDirectoryModel> _jsonDirectoryCliModelFactory;
    private readonly ICliModelFactory<UnityCatalogCliModel, UnityCatalogModel> _unityCatalogCliModelFactory;
    private readonly ICliModelFactory<ParquetOneLakeCliModel, ParquetOneLakeModel> _parquetOneLakeCliModelFactory;
    /// <summary>
    /// Receives warnings from failed loads, errors from failed initialization and refreshes, the
    /// forwarded log messages, and one information line for each handled model notice that reaches
    /// its end.
    /// </summary>
    private readonly ILogger<MainCliModel> _logger;
    /// <summary>
    /// Used only to register handlers, each with this instance as the recipient.
    /// </summary>
    private readonly IMessenger _messenger;

    /// <summary>
    /// Stores the fourteen services and fourteen factories, creates the empty collections and
    /// registers every message handler. It loads nothing; InitializeAsync has to be called and
    /// awaited to fill the collections.
    /// </summary>
    public MainCliModel(IService<CsvDirectoryModel> csvDirectoryService,
        IService<SqlServerModel> sqlServerService,
        IService<DeltaParquetFolderModel> deltaParquetFolderService,
        IService<DeltaParquetFolderAzureModel> deltaParquetAzureFolderService,
        IService<SnowflakeModel> snowflakeService,
        IService<MySqlModel> mySqlService,
        IService<PostgreSqlModel> postgreSqlService,
        IService<OracleModel> oracleService,
        IService<CsvAzureModel> csvAzureService,
        IService<DeltaParquetAwsModel> deltaParquetAwsService,
        IService<CsvAwsModel> csvAwsService,
        IService<JsonDirectoryModel> jsonDirectoryService,
        IService<UnityCatalogModel> unityCatalogService,
        IService<ParquetOneLakeModel> parquetOneLakeService,
        ICliModelFactory<CsvDirectoryCliModel, CsvDirectoryModel> csvDirectoryCliModelFactory,
        ICliModelFactory<SqlServerCliModel, SqlServerModel> sqlServerCliModelFactory,
        ICliModelFactory<DeltaParquetFolderCliModel, DeltaParquetFolderModel> deltaParquetFolderCliModelFactory,
        ICliModelFactory<DeltaParquetFolderAzureCliModel, DeltaParquetFolderAzureModel> deltaParquetAzureFolderCliModelFactory,
        ICliModelFactory<SnowflakeCliModel, SnowflakeModel> snowflakeCliModelFactory,
        ICliModelFactory<MySqlCliModel, MySqlModel> mySqlCliModelFactory,
        ICliModelFactory<PostgreSqlCliModel, PostgreSqlModel> postgreSqlCliModelFactory,
        ICliModelFactory<OracleCliModel, OracleModel> oracleCliModelFactory,
        ICliModelFactory<CsvAzureCliModel, CsvAzureModel> csvAzureCliModelFactory,
        ICliModelFactory<DeltaParquetAwsCliModel, DeltaParquetAwsModel> deltaParquetAwsCliModelFactory,
        ICliModelFactory<CsvAwsCliModel, CsvAwsModel> csvAwsCliModelFactory,
        ICliModelFactory<JsonDirectoryCliModel, JsonDirectoryModel> jsonDirectoryCliModelFactory,
        ICliModelFactory<UnityCatalogCliModel, UnityCatalogModel> unityCatalogCliModelFactory,
        ICliModelFactory<ParquetOneLakeCliModel, ParquetOneLakeModel> parquetOneLakeCliModelFactory,
        ILogger<MainCliModel> logger, IMessenger messenger)
    {
        _csvDirectoryService = csvDirectoryService;
        _sqlServerService = sqlServerService;
        _deltaParquetFolderService = deltaParquetFolderService;
        _deltaParquetAzureFolderService = deltaParquetAzureFolderService;
        _snowflakeService = snowflakeService;
        _mySqlService = mySqlService;
        _postgreSqlService = postgreSqlService;
        _oracleService = oracleService;
        _csvAzureService = csvAzureService;
        _deltaParquetAwsService = deltaParquetAwsService;
        _csvAwsService = csvAwsService;
        _jsonDirectoryService = jsonDirectoryService;
        _unityCatalogService = unityCatalogService;
        _parquetOneLakeService = parquetOneLakeService;

        _csvDirectoryCliModelFactory = csvDirectoryCliModelFactory;
        _sqlServerCliModelFactory = sqlServerCliModelFactory;
        _deltaParquetFolderCliModelFactory = deltaParquetFolderCliModelFactory;
        _deltaParquetAzureFolderCliModelFactory = deltaParquetAzureFolderCliModelFactory;
        _snowflakeCliModelFactory = snowflakeCliModelFactory;
        _mySqlCliModelFactory = mySqlCliModelFactory;
        _postgreSqlCliModelFactory = postgreSqlCliModelFactory;
        _oracleCliModelFactory = oracleCliModelFactory;
        _deltaParquetAwsCliModelFactory = deltaParquetAwsCliModelFactory;
        _csvAzureCliModelFactory = csvAzureCliModelFactory;
        _csvAwsCliModelFactory = csvAwsCliModelFactory;
        _jsonDirectoryCliModelFactory = jsonDirectoryCliModelFactory;
        _unityCatalogCliModelFactory = unityCatalogCliModelFactory;
        _parquetOneLakeCliModelFactory = parquetOneLakeCliModelFactory;

        _logger = logger;
        _messenger = messenger;

        // The collections are created before the handlers are registered at the end of the
        // constructor. A notice that arrives as soon as its handler is registered therefore finds
        // a collection to change rather than null.
        CsvDirectoryCliModels = [];
        SqlServerCliModels = [];
        DeltaParquetFolderCliModels = [];
        DeltaParquetAzureFolderCliModels = [];
        SnowflakeCliModels = [];
        MySqlCliModels = [];
        PostgreSqlCliModels = [];
        OracleCliModels = [];
        CsvAzureCliModels = [];
        DeltaParquetAwsCliModels = [];
        CsvAwsCliModels = [];
        JsonDirectoryCliModels = [];
        UnityCatalogCliModels = [];
        ParquetOneLakeCliModels = [];

        // Registering here rather than in InitializeAsync makes the handlers live before and
        // during the initial load. A notice that arrives while a load of the same kind is running
        // changes the same collection that the load is appending to.
        InitializeMessageSubscriptions();
    }

    /// <summary>
    /// The fourteen loads start together and run concurrently, and each writes only to its own
    /// collection. A second call appends another copy of every entry, because LoadCollectionAsync
    /// adds without clearing first. For example, 3 stored CSV configurations become 6 entries.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            // LoadCollectionAsync logs and swallows its own failures. A kind whose service throws
            // is left with an empty or partial collection, while the other thirteen still load and
            // WhenAll still completes.
            await Task.WhenAll(
                LoadCollectionAsync(_csvDirectoryService, CsvDirectoryCliModels, _csvDirectoryCliModelFactory),
                LoadCollectionAsync(_sqlServerService, SqlServerCliModels, _sqlServerCliModelFactory),
                LoadCollectionAsync(_deltaParquetFolderService, DeltaParquetFolderCliModels, _deltaParquetFolderCliModelFactory),
                LoadCollectionAsync(_deltaParquetAzureFolderService, DeltaParquetAzureFolderCliModels, _deltaParquetAzureFolderCliModelFactory),
                LoadCollectionAsync(_snowflakeService, SnowflakeCliModels, _snowflakeCliModelFactory),
                LoadCollectionAsync(_mySqlService, MySqlCliModels, _mySqlCliModelFactory),
                LoadCollectionAsync(_postgreSqlService, PostgreSqlCliModels, _postgreSqlCliModelFactory),
                LoadCollectionAsync(_oracleService, OracleCliModels, _oracleCliModelFactory),
                LoadCollectionAsync(_csvAzureService, CsvAzureCliModels, _csvAzureCliModelFactory),
                LoadCollectionAsync(_deltaParquetAwsService, DeltaParquetAwsCliModels, _deltaParquetAwsCliModelFactory),
                LoadCollectionAsync(_csvAwsService, CsvAwsCliModels, _csvAwsCliModelFactory),
                LoadCollectionAsync(_jsonDirectoryService, JsonDirectoryCliModels, _jsonDirectoryCliModelFactory),
                LoadCollectionAsync(_unityCatalogService, UnityCatalogCliModels, _unityCatalogCliModelFactory),
                LoadCollectionAsync(_parquetOneLakeService, ParquetOneLakeCliModels, _parquetOneLakeCliModelFactory)
            );
        }
        catch (Exception ex)
        {
            // Anything that still escapes the loads is logged with its message, then rethrown
            // wrapped in InvalidOperationException with the original as the inner exception, so
            // callers only need to catch that one type.
            _logger.LogError(ex, "Error during MainCliModel initialization: {ExceptionMessage}", ex.Message);
            throw new InvalidOperationException("An error occurred during MainCliModel initialization. See inner exception for details.", ex);
        }
    }

    /// <summary>
    /// Fetches every model from the service and appends one CLI model per model to the given
    /// collection, in the order the service returns them, keeping any entries already there. An
    /// exception from the fetch or from a factory call is logged as a warning and not rethrown.
    /// Callers such as InitializeAsync and RefreshCollectionAsync therefore never see that failure.
    /// </summary>
    private async Task LoadCollectionAsync<TModel, TCliModel>(
        IService<TModel> service,
        ObservableCollection<TCliModel> collection,
        ICliModelFactory<TCliModel, TModel> factory)
        where TModel : class, IDiscoveryModel
        where TCliModel : class
    {
        try
        {
            var models = await service.GetAllAsync();
            // Select is lazy, so each factory call happens just before its Add. If the factory
            // throws on the third of five models, the first two stay in the collection and the
            // last three are never created.
            foreach (TCliModel cliModel in models.Select(factory.Create))
            {
                // Each Add raises its own collection-changed notification, so observers watch the
                // collection grow one item at a time during a load.
                collection.Add(cliModel);
            }
        }
        catch (Exception ex)
        {
            // Logs the name of the service's runtime class, which shows which of the fourteen
            // kinds failed to load.
            _logger.LogWarning(ex, "Failed to load collection for {ServiceType}. Continuing with partial data.", service.GetType().Name);
        }
    }

    /// <summary>
    /// The reload fills a new list, and the collection is cleared and refilled only after it, with
    /// no await in between, so two overlapping refreshes cannot both append. Because
    /// LoadCollectionAsync swallows its own failures, a failed reload leaves this collection empty
    /// or partly filled rather than restoring the earlier contents.
    /// </summary>
    private async Task RefreshCollectionAsync<TModel, TCliModel>(
        IService<TModel> service,
        ObservableCollection<TCliModel> collection,
        ICliModelFactory<TCliModel, TModel> factory)
        where TModel : class, IDiscoveryModel
        where TCliModel : class
    {
        try
        {
            // Refreshed and Updated events land here. Without this clear, every refresh would
            // append a second copy of each configuration.
            var reloaded = new ObservableCollection<TCliModel>();
            // The service call is awaited against a separate collection, so the visible one keeps
            // its old entries until the swap below.
            await LoadCollectionAsync(service, reloaded, factory);
            collection.Clear();
            // Entries are copied into the same instance instead of assigning a new collection,
            // because callers hold references to it, including the dictionary from
            // GetDiscoveryConfigurationsIntern. Observers see a reset from Clear, then one add
            // notification per entry.
            foreach (var cliModel in reloaded)
            {
                collection.Add(cliModel);
            }
        }
        catch (Exception ex)
        {
            // Reached when clearing or refilling throws, for example from a CollectionChanged
            // subscriber. The collection may then be left cleared or partly refilled, and the
            // error is logged instead of being passed up to the handler.
            _logger.LogError(ex, "Failed to refresh collection for {ServiceType}", service.GetType().Name);
        }
    }

    /// <summary>
    /// Runs once, from the constructor. It registers the four log forwarders first, then the
    /// fourteen per-kind model handlers.
    /// </summary>
    private void InitializeMessageSubscriptions()
    {
        // Each of the four log forwarders maps its message type to the logger level of the same
        // name. ExceptionData goes in as the exception parameter. The message text is the argument
        // of a fixed "{Value}" template rather than the template itself, so braces inside a
        // message are not read as placeholders.
        _messenger.Register<LogMessageDebug>(this, (_, message) =>
        {
            _logger.LogDebug(message.ExceptionData, "{Value}", message.Message);
        });

        _messenger.Register<LogMessageInformation>(this, (_, message) =>
        {
            _logger.LogInformation(message.ExceptionData, "{Value}", message.Message);
        });

        _messenger.Register<LogMessageWarning>(this, (_, message) =>
        {
            _logger.LogWarning(message.ExceptionData, "{Value}", message.Message);
        });

        _messenger.Register<LogMessageError>(this, (_, message) =>
        {
            _logger.LogError(message.ExceptionData, "{Value}", message.Message);
        });

        // Each call registers a handler for ModelMessage of one model type, tying that type to its
        // own service, factory and collection.
        RegisterCsvDirectoryMessageHandler();
        RegisterSqlServerMessageHandler();
        RegisterDeltaParquetFolderMessageHandler();
        RegisterDeltaParquetFolderAzureMessageHandler();
        RegisterSnowflakeMessageHandler();
        RegisterMySqlMessageHandler();
        RegisterPostgreSqlMessageHandler();
        RegisterOracleMessageHandler();
        RegisterCsvAzureMessageHandler();
        RegisterDeltaParquetAwsMessageHandler();
        RegisterCsvAwsMessageHandler();
        RegisterJsonDirectoryMessageHandler();
        RegisterUnityCatalogMessageHandler();
        RegisterParquetOneLakeMessageHandler();
    }

    /// <summary>
    /// Handles the kind listed as "Unity Catalog" in both dictionaries below.
    /// </summary>
    private void RegisterUnityCatalogMessageHandler()
    {
        // Every handler below follows the same rules. Added appends the new model and does not
        // check whether that Id is already present, so a repeated notice produces a duplicate
        // entry. Updated and Refreshed reload the whole collection from the service. Deleted
        // removes the first entry with a matching Id.
        _messenger.Register<ModelMessage<UnityCatalogModel>>(this, async (_, message) =>
        {
            // The CLI model is built straight from the model carried in the message and not
            // fetched from the service, so it reflects the message's copy.
            if (message.Event == ModelEvent.Added)
            {
                UnityCatalogCliModels.Add(_unityCatalogCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                // The await means that, for an Updated or Refreshed notice, the log line below
                // runs only after the reload has finished.
                await RefreshCollectionAsync(_unityCatalogService, UnityCatalogCliModels, _unityCatalogCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                // When duplicates exist, one Deleted notice removes only one of them. Two entries
                // with the same Id after two Added notices become one entry.
                var unityCatalogCliModel = UnityCatalogCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (unityCatalogCliModel is null)
                {
                    // Returning here skips the information log below. A Deleted notice for an
                    // entry that is not in the collection leaves no log line from this handler.
                    return;
                }

                UnityCatalogCliModels.Remove(unityCatalogCliModel);
            }

            // Written for every notice that gets this far, with the message text passed as a
            // template argument.
            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterJsonDirectoryMessageHandler()
    {
        // Handles the kind listed as "JSON Local". The branches behave as described at the Unity
        // Catalog handler, using the JSON directory service, factory and collection.
        _messenger.Register<ModelMessage<JsonDirectoryModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                JsonDirectoryCliModels.Add(_jsonDirectoryCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_jsonDirectoryService, JsonDirectoryCliModels, _jsonDirectoryCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var jsonDirectoryCliModel = JsonDirectoryCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (jsonDirectoryCliModel is null)
                {
                    return;
                }

                JsonDirectoryCliModels.Remove(jsonDirectoryCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterCsvAwsMessageHandler()
    {
        // Handles "CSV AWS". An Updated notice reloads every entry of this kind from the service
        // instead of replacing the one named in the message, so the message's Model is not read on
        // that path.
        _messenger.Register<ModelMessage<CsvAwsModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                CsvAwsCliModels.Add(_csvAwsCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_csvAwsService, CsvAwsCliModels, _csvAwsCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var csvAwsCliModel = CsvAwsCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (csvAwsCliModel is null)
                {
                    return;
                }

                CsvAwsCliModels.Remove(csvAwsCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterDeltaParquetAwsMessageHandler()
    {
        // Handles "Parquet AWS". The Deleted lookup compares only Id, so a Deleted notice needs
        // only a model with a matching Id to remove the entry.
        _messenger.Register<ModelMessage<DeltaParquetAwsModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                DeltaParquetAwsCliModels.Add(_deltaParquetAwsCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_deltaParquetAwsService, DeltaParquetAwsCliModels, _deltaParquetAwsCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var deltaParquetAwsCliModel = DeltaParquetAwsCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (deltaParquetAwsCliModel is null)
                {
                    return;
                }

                DeltaParquetAwsCliModels.Remove(deltaParquetAwsCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterCsvAzureMessageHandler()
    {
        // Handles "CSV Azure", using the CSV Azure service, factory and collection in every
        // branch.
        _messenger.Register<ModelMessage<CsvAzureModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                CsvAzureCliModels.Add(_csvAzureCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_csvAzureService, CsvAzureCliModels, _csvAzureCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var csvAzureCliModel = CsvAzureCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (csvAzureCliModel is null)
                {
                    return;
                }

                CsvAzureCliModels.Remove(csvAzureCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterOracleMessageHandler()
    {
        // Handles "Oracle". RefreshCollectionAsync catches and logs its own errors, so a failed
        // reload still reaches the information log at the end of this handler.
        _messenger.Register<ModelMessage<OracleModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                OracleCliModels.Add(_oracleCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_oracleService,OracleCliModels, _oracleCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var oracleCliModel = OracleCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (oracleCliModel is null)
                {
                    return;
                }

                OracleCliModels.Remove(oracleCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterPostgreSqlMessageHandler()
    {
        // Handles "PostgreSQL". There is no try around the Added branch, so a factory exception
        // ends the handler there: no entry is added and no information line is logged.
        _messenger.Register<ModelMessage<PostgreSqlModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                PostgreSqlCliModels.Add(_postgreSqlCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_postgreSqlService, PostgreSqlCliModels, _postgreSqlCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var postgreSqlCliModel = PostgreSqlCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (postgreSqlCliModel is null)
                {
                    return;
                }

                PostgreSqlCliModels.Remove(postgreSqlCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterMySqlMessageHandler()
    {
        // Handles "MySQL". An event value other than the four checked here passes every branch and
        // only logs the message text.
        _messenger.Register<ModelMessage<MySqlModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                MySqlCliModels.Add(_mySqlCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_mySqlService, MySqlCliModels, _mySqlCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var mySqlCliModel = MySqlCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (mySqlCliModel is null)
                {
                    return;
                }

                MySqlCliModels.Remove(mySqlCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterSnowflakeMessageHandler()
    {
        // Handles "Snowflake", tying its notices to the Snowflake service, factory and collection.
        _messenger.Register<ModelMessage<SnowflakeModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                SnowflakeCliModels.Add(_snowflakeCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_snowflakeService, SnowflakeCliModels, _snowflakeCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var snowflakeCliModel = SnowflakeCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (snowflakeCliModel is null)
                {
                    return;
                }

                SnowflakeCliModels.Remove(snowflakeCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterDeltaParquetFolderAzureMessageHandler()
    {
        // Handles "Parquet Azure". The service field and the collection say AzureFolder while the
        // model type says FolderAzure; they all refer to this one kind.
        _messenger.Register<ModelMessage<DeltaParquetFolderAzureModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                DeltaParquetAzureFolderCliModels.Add(_deltaParquetAzureFolderCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_deltaParquetAzureFolderService, DeltaParquetAzureFolderCliModels, _deltaParquetAzureFolderCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var deltaParquetFolderAzureCliModel = DeltaParquetAzureFolderCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (deltaParquetFolderAzureCliModel is null)
                {
                    return;
                }

                DeltaParquetAzureFolderCliModels.Remove(deltaParquetFolderAzureCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterDeltaParquetFolderMessageHandler()
    {
        // Handles the kind listed as "Parquet Local" in both dictionaries.
        _messenger.Register<ModelMessage<DeltaParquetFolderModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                DeltaParquetFolderCliModels.Add(_deltaParquetFolderCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_deltaParquetFolderService, DeltaParquetFolderCliModels, _deltaParquetFolderCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var deltaParquetFolderCliModel = DeltaParquetFolderCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (deltaParquetFolderCliModel is null)
                {
                    return;
                }

                DeltaParquetFolderCliModels.Remove(deltaParquetFolderCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterSqlServerMessageHandler()
    {
        // Handles "SQL Server". As with the other kinds, Deleted matches entries on Id alone.
        _messenger.Register<ModelMessage<SqlServerModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                SqlServerCliModels.Add(_sqlServerCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_sqlServerService, SqlServerCliModels, _sqlServerCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var sqlServerCliModel = SqlServerCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (sqlServerCliModel is null)
                {
                    return;
                }

                SqlServerCliModels.Remove(sqlServerCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterCsvDirectoryMessageHandler()
    {
        // Handles the kind listed as "CSV Local".
        _messenger.Register<ModelMessage<CsvDirectoryModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                CsvDirectoryCliModels.Add(_csvDirectoryCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_csvDirectoryService, CsvDirectoryCliModels, _csvDirectoryCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var csvDirectoryCliModel = CsvDirectoryCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (csvDirectoryCliModel is null)
                {
                    return;
                }

                CsvDirectoryCliModels.Remove(csvDirectoryCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    private void RegisterParquetOneLakeMessageHandler()
    {
        // Handles "Parquet OneLake", which the catalog below places under the same first string as
        // the Azure CSV and Azure Parquet kinds.
        _messenger.Register<ModelMessage<ParquetOneLakeModel>>(this, async (_, message) =>
        {
            if (message.Event == ModelEvent.Added)
            {
                ParquetOneLakeCliModels.Add(_parquetOneLakeCliModelFactory.Create(message.Model));
            }

            if (message.Event == ModelEvent.Updated || message.Event == ModelEvent.Refreshed)
            {
                await RefreshCollectionAsync(_parquetOneLakeService, ParquetOneLakeCliModels, _parquetOneLakeCliModelFactory);
            }

            if (message.Event == ModelEvent.Deleted)
            {
                var parquetOneLakeCliModel = ParquetOneLakeCliModels.FirstOrDefault(x => x.Id == message.Model.Id);
                if (parquetOneLakeCliModel is null)
                {
                    return;
                }

                ParquetOneLakeCliModels.Remove(parquetOneLakeCliModel);
            }

            _logger.LogInformation("{Value}", message.Message);
        });
    }

    /// <summary>
    /// Builds a new dictionary on every read, so changes a caller makes to it do not carry over to
    /// the next read. Its fourteen keys are the same strings that GetDiscoveryConfigurationsIntern
    /// uses, so a caller can join the two dictionaries by key. Each value holds three strings, of
    /// which the second and third are identical in every entry, followed by the stored model type
    /// and its CLI model type.
    /// </summary>
    public Dictionary<string, DiscoveryConfigurationWithCliModel> NewDiscoveryConfigurationTypes
    {
        get
        {
            return new()
            {
                {"CSV AWS", new ("AWS", "CSV ( File, Directory)", "CSV ( File, Directory)", typeof(CsvAwsModel), typeof(CsvAwsCliModel)) },
                {"CSV Azure", new ("Azure Platform", "CSV ( File, Directory)", "CSV ( File, Directory)", typeof(CsvAzureModel), typeof(CsvAzureCliModel)) },
                {"CSV Local", new ("Local Filesystem", "CSV ( File, Directory)", "CSV ( File, Directory)", typeof(CsvDirectoryModel), typeof(CsvDirectoryCliModel)) },
                {"Parquet AWS", new ("AWS", "Parquet / Delta (File, Entity, Directory of Entities)", "Parquet / Delta (File, Entity, Directory of Entities)", typeof(DeltaParquetAwsModel), typeof(DeltaParquetAwsCliModel)) },
                {"Parquet Azure", new ("Azure Platform", "Parquet / Delta (File, Entity, Directory of Entities)", "Parquet / Delta (File, Entity, Directory of Entities)", typeof(DeltaParquetFolderAzureModel), typeof(DeltaParquetFolderAzureCliModel)) },
                {"Parquet Local", new ("Local Filesystem", "Parquet / Delta (File, Entity, Directory of Entities)", "Parquet / Delta (File, Entity, Directory of Entities)", typeof(DeltaParquetFolderModel), typeof(DeltaParquetFolderCliModel)) },
                {"JSON Local", new ("Local Filesystem", "JSON (File, Directory)", "JSON (File, Directory)", typeof(JsonDirectoryModel), typeof(JsonDirectoryCliModel)) },
                {"MySQL", new ("Relational Database", "MySQL / MariaDB Server", "MySQL / MariaDB Server", typeof(MySqlModel), typeof(MySqlCliModel)) },
                {"Oracle", new ("Relational Database", "Oracle Server", "Oracle Server", typeof(OracleModel), typeof(OracleCliModel)) },
                {"PostgreSQL", new ("Relational Database", "PostgreSQL Server", "PostgreSQL Server", typeof(PostgreSqlModel), typeof(PostgreSqlCliModel)) },
                {"Snowflake", new ("Cloud Database", "Snowflake", "Snowflake", typeof(SnowflakeModel), typeof(SnowflakeCliModel)) },
                {"SQL Server", new ("Relational Database", "Microsoft SQL Server", "Microsoft SQL Server", typeof(SqlServerModel), typeof(SqlServerCliModel)) },
                {"Unity Catalog", new ("Databricks", "Unity Catalog", "Unity Catalog", typeof(UnityCatalogModel), typeof(UnityCatalogCliModel)) },
                {"Parquet OneLake", new ("Azure Platform", "Parquet / Delta (File, Entity, Directory of Entities)", "Parquet / Delta (File, Entity, Directory of Entities)", typeof(ParquetOneLakeModel), typeof(ParquetOneLakeCliModel)) }
            };
        }
    }

    /// <summary>
    /// Picks a factory by exact equality between DiscoveryType and one of the fourteen model types,
    /// so a derived type or any other type falls through to null. The blank model gets Guid.Empty
    /// as its constructor argument. The resulting CLI model is not added to any collection and
    /// nothing is sent to a service here.
    /// </summary>
    public ICliModel CreateNewDiscoveryConfiguration(DiscoveryConfigurationModel discoveryConfigurationModel)
    {
        // A null argument throws here, when DiscoveryType is read.
        Type newDiscoveryConfigurationType = discoveryConfigurationModel.DiscoveryType;
        if (newDiscoveryConfigurationType == typeof(CsvDirectoryModel))
        {
            return _csvDirectoryCliModelFactory.Create(new CsvDirectoryModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(SqlServerModel))
        {
            return _sqlServerCliModelFactory.Create(new SqlServerModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(DeltaParquetFolderModel))
        {
            return _deltaParquetFolderCliModelFactory.Create(new DeltaParquetFolderModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(DeltaParquetFolderAzureModel))
        {
            return _deltaParquetAzureFolderCliModelFactory.Create(new DeltaParquetFolderAzureModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(SnowflakeModel))
        {
            return _snowflakeCliModelFactory.Create(new SnowflakeModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(MySqlModel))
        {
            return _mySqlCliModelFactory.Create(new MySqlModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(PostgreSqlModel))
        {
            return _postgreSqlCliModelFactory.Create(new PostgreSqlModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(OracleModel))
        {
            return _oracleCliModelFactory.Create(new OracleModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(CsvAzureModel))
        {
            return _csvAzureCliModelFactory.Create(new CsvAzureModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(DeltaParquetAwsModel))
        {
            return _deltaParquetAwsCliModelFactory.Create(new DeltaParquetAwsModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(CsvAwsModel))
        {
            return _csvAwsCliModelFactory.Create(new CsvAwsModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(JsonDirectoryModel))
        {
            return _jsonDirectoryCliModelFactory.Create(new JsonDirectoryModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(UnityCatalogModel))
        {
            return _unityCatalogCliModelFactory.Create(new UnityCatalogModel(Guid.Empty));
        }
        else if (newDiscoveryConfigurationType == typeof(ParquetOneLakeModel))
        {
            return _parquetOneLakeCliModelFactory.Create(new ParquetOneLakeModel(Guid.Empty));
        }
        // An unmatched type returns null, so callers need to check the result before using it.
        return null;
    }

    /// <summary>
    /// These setters are public, so a caller can replace a collection. Handlers, loads and both
    /// dictionaries read the property each time, so from then on they use the replacement and the
    /// old instance stops changing.
    /// </summary>
    public ObservableCollection<CsvDirectoryCliModel> CsvDirectoryCliModels { get; set; }

    public ObservableCollection<SqlServerCliModel> SqlServerCliModels { get; set; }

    public ObservableCollection<DeltaParquetFolderCliModel> DeltaParquetFolderCliModels { get; set; }

    public ObservableCollection<DeltaParquetFolderAzureCliModel> DeltaParquetAzureFolderCliModels { get; set; }

    public ObservableCollection<SnowflakeCliModel> SnowflakeCliModels { get; set; }

    public ObservableCollection<MySqlCliModel> MySqlCliModels { get; set; }

    public ObservableCollection<PostgreSqlCliModel> PostgreSqlCliModels { get; set; }

    public ObservableCollection<OracleCliModel> OracleCliModels { get; set; }

    public ObservableCollection<CsvAzureCliModel> CsvAzureCliModels { get; set; }

    public ObservableCollection<DeltaParquetAwsCliModel> DeltaParquetAwsCliModels { get; set; }

    public ObservableCollection<CsvAwsCliModel> CsvAwsCliModels { get; set; }

    public ObservableCollection<JsonDirectoryCliModel> JsonDirectoryCliModels { get; set; }

    public ObservableCollection<UnityCatalogCliModel> UnityCatalogCliModels { get; set; }

    public ObservableCollection<ParquetOneLakeCliModel> ParquetOneLakeCliModels { get; set; }

    /// <summary>
    /// Dispatches on the argument's runtime type to the service of that kind and returns without
    /// waiting. The delete task is discarded, so the caller cannot observe its completion or any
    /// exception it ends with. A null or unrecognised argument matches no type pattern and does
    /// nothing. The collections are not touched here; entries leave them only through a Deleted
    /// notice.
    /// </summary>
    public void DeleteConfiguration(object viewModel)
    {
        switch (viewModel)
        {
            case CsvDirectoryCliModel csvDirectoryCliModel:
                _ = _csvDirectoryService.DeleteAsync(csvDirectoryCliModel.Model);
                break;
            case SqlServerCliModel sqlServerCliModel:
                _ = _sqlServerService.DeleteAsync(sqlServerCliModel.Model);
                break;
            case DeltaParquetFolderCliModel deltaParquetFolderCliModel:
                _ = _deltaParquetFolderService.DeleteAsync(deltaParquetFolderCliModel.Model);
                break;
            case DeltaParquetFolderAzureCliModel deltaParquetFolderAzureCliModel:
                _ = _deltaParquetAzureFolderService.DeleteAsync(deltaParquetFolderAzureCliModel.Model);
                break;
            case SnowflakeCliModel snowflakeCliModel:
                _ = _snowflakeService.DeleteAsync(snowflakeCliModel.Model);
                break;
            case MySqlCliModel mySqlCliModel:
                _ = _mySqlService.DeleteAsync(mySqlCliModel.Model);
                break;
            case PostgreSqlCliModel postgreSqlCliModel:
                _ = _postgreSqlService.DeleteAsync(postgreSqlCliModel.Model);
                break;
            case OracleCliModel oracleCliModel:
                _ = _oracleService.DeleteAsync(oracleCliModel.Model);
                break;
            case CsvAzureCliModel csvAzureCliModel:
                _ = _csvAzureService.DeleteAsync(csvAzureCliModel.Model);
                break;
            case DeltaParquetAwsCliModel deltaParquetAwsCliModel:
                _ = _deltaParquetAwsService.DeleteAsync(deltaParquetAwsCliModel.Model);
                break;
            case CsvAwsCliModel csvAwsCliModel:
                _ = _csvAwsService.DeleteAsync(csvAwsCliModel.Model);
                break;
            case JsonDirectoryCliModel jsonDirectoryCliModel:
                _ = _jsonDirectoryService.DeleteAsync(jsonDirectoryCliModel.Model);
                break;
            case UnityCatalogCliModel unityCatalogCliModel:
                _ = _unityCatalogService.DeleteAsync(unityCatalogCliModel.Model);
                break;
            case ParquetOneLakeCliModel parquetOneLakeCliModel:
                _ = _parquetOneLakeService.DeleteAsync(parquetOneLakeCliModel.Model);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Uses the same dispatch as DeleteConfiguration, but awaits each delete, so the caller sees
    /// completion and any exception from the service. Null or unrecognised arguments still complete
    /// without doing anything.
    /// </summary>
    public async Task DeleteConfigurationAsync(object viewModel)
    {
        switch (viewModel)
        {
            case CsvDirectoryCliModel csvDirectoryCliModel:
                await _csvDirectoryService.DeleteAsync(csvDirectoryCliModel.Model);
                break;
            case SqlServerCliModel sqlServerCliModel:
                await _sqlServerService.DeleteAsync(sqlServerCliModel.Model);
                break;
            case DeltaParquetFolderCliModel deltaParquetFolderCliModel:
                await _deltaParquetFolderService.DeleteAsync(deltaParquetFolderCliModel.Model);
                break;
            case DeltaParquetFolderAzureCliModel deltaParquetFolderAzureCliModel:
                await _deltaParquetAzureFolderService.DeleteAsync(deltaParquetFolderAzureCliModel.Model);
                break;
            case SnowflakeCliModel snowflakeCliModel:
                await _snowflakeService.DeleteAsync(snowflakeCliModel.Model);
                break;
            case MySqlCliModel mySqlCliModel:
                await _mySqlService.DeleteAsync(mySqlCliModel.Model);
                break;
            case PostgreSqlCliModel postgreSqlCliModel:
                await _postgreSqlService.DeleteAsync(postgreSqlCliModel.Model);
                break;
            case OracleCliModel oracleCliModel:
                await _oracleService.DeleteAsync(oracleCliModel.Model);
                break;
            case CsvAzureCliModel csvAzureCliModel:
                await _csvAzureService.DeleteAsync(csvAzureCliModel.Model);
                break;
            case DeltaParquetAwsCliModel deltaParquetAwsCliModel:
                await _deltaParquetAwsService.DeleteAsync(deltaParquetAwsCliModel.Model);
                break;
            case CsvAwsCliModel csvAwsCliModel:
                await _csvAwsService.DeleteAsync(csvAwsCliModel.Model);
                break;
            case JsonDirectoryCliModel jsonDirectoryCliModel:
                await _jsonDirectoryService.DeleteAsync(jsonDirectoryCliModel.Model);
                break;
            case UnityCatalogCliModel unityCatalogCliModel:
                await _unityCatalogService.DeleteAsync(unityCatalogCliModel.Model);
                break;
            case ParquetOneLakeCliModel parquetOneLakeCliModel:
                await _parquetOneLakeService.DeleteAsync(parquetOneLakeCliModel.Model);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Maps each key to the live collection rather than a copy. The dictionary is new on each call,
    /// but its values are the same instances the handlers change. Enumerating one while a handler
    /// adds or removes entries can throw InvalidOperationException.
    /// </summary>
    private Dictionary<string, IEnumerable<ICliModel>> GetDiscoveryConfigurationsIntern()
    {
        return new()
        {
            {"CSV AWS", CsvAwsCliModels },
            {"CSV Azure", CsvAzureCliModels },
            {"CSV Local", CsvDirectoryCliModels },
            {"Parquet AWS", DeltaParquetAwsCliModels },
            {"Parquet Azure", DeltaParquetAzureFolderCliModels },
            {"Parquet Local", DeltaParquetFolderCliModels },
            {"JSON Local", JsonDirectoryCliModels },
            {"MySQL", MySqlCliModels },
            {"Oracle", OracleCliModels },
            {"PostgreSQL", PostgreSqlCliModels },
            {"Snowflake", SnowflakeCliModels },
            {"SQL Server", SqlServerCliModels },
            {"Unity Catalog", UnityCatalogCliModels },
            {"Parquet OneLake", ParquetOneLakeCliModels }
        };
    }

    /// <summary>
    /// Sums the entry counts of all fourteen collections. For example, with 3 local CSV, 2 SQL
    /// Server and 0 of everything else, the result is 5. Duplicates added by repeated Added
    /// notices are counted as separate entries.
    /// </summary>
    private int GetDiscoveryConfigurationCountIntern()
    {
        // Each Count is read at a different moment. A handler that changes a collection between
        // two reads gives a total that mixes states from before and after the change.
        int count = CsvDirectoryCliModels.Count;
        count += SqlServerCliModels.Count;
        count += DeltaParquetFolderCliModels.Count;
        count += DeltaParquetAzureFolderCliModels.Count;
        count += SnowflakeCliModels.Count;
        count += MySqlCliModels.Count;
        count += PostgreSqlCliModels.Count;
        count += OracleCliModels.Count;
        count += CsvAzureCliModels.Count;
        count += DeltaParquetAwsCliModels.Count;
        count += CsvAwsCliModels.Count;
        count += JsonDirectoryCliModels.Count;
        count += UnityCatalogCliModels.Count;
        count += ParquetOneLakeCliModels.Count;
        return count;
    }

    /// <summary>
    /// Task.Run moves the synchronous build onto the thread pool. The result still holds the live
    /// collections, so awaiting it does not freeze their contents.
    /// </summary>
    public async Task<Dictionary<string, IEnumerable<ICliModel>>> GetDiscoveryConfigurationsAsync()
    {
        return await Task.Run(GetDiscoveryConfigurationsIntern);
    }

    /// <summary>
    /// The total is taken on a thread-pool thread when that work runs. Notices handled after that
    /// point are not reflected in the returned number.
    /// </summary>
    public async Task<int> GetDiscoveryConfigurationCountAsync()
    {
        return await Task.Run(GetDiscoveryConfigurationCountIntern);
    }
}
