/*
 * Builds one MainCliModel from fourteen source kinds, each with a data service and a CLI model
 * factory, plus a logger and a messenger. The constructor only stores what it receives.
 * GetMainCliModelAsync is the only place the model is created: it passes every stored reference,
 * unchanged, to the MainCliModel constructor, awaits InitializeAsync, and only then writes the
 * result to _mainCliModel. CachedInstance reads that field without building anything, so it
 * reflects only what an earlier GetMainCliModelAsync call has finished.
 */
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Messaging;

using Microsoft.Extensions.Logging;

namespace garvoTor.Discovery.CLI.CliModels;

/// <summary>
/// Builds the single MainCliModel for the CLI from one service and one CLI model factory per source
/// kind, and hands out that same instance on every later call.
/// </summary>
public class MainCliModelFactory : IMainCliModelFactory
{
    /// <summary>
    /// Each service field is typed by a different source model, and this class only holds it until
    /// it is passed on when the main model is built.
    /// </summary>
    private readonly IService<CsvDirectoryModel> _csvDirectoryService;
    private readonly IService<SqlServerModel> _sqlServerService;
    private readonly IService<DeltaParquetFolderModel> _deltaParquetFolderService;
    /// <summary>
    /// This field puts "Folder" before "Azure", while its constructor parameter and the matching
    /// factory field put "Azure" first; match them by the DeltaParquetFolderAzureModel type
    /// argument.
    /// </summary>
    private readonly IService<DeltaParquetFolderAzureModel> _deltaParquetFolderAzureService;
    private readonly IService<SnowflakeModel> _snowflakeService;
    /// <summary>
    /// The MySql and PostgreSql fields here and at 37 and 38 end in "Server" and their model types
    /// do not; look them up by type rather than by name.
    /// </summary>
    private readonly IService<MySqlModel> _mySqlServerService;
    private readonly IService<PostgreSqlModel> _postgreSqlServerService;
    private readonly IService<OracleModel> _oracleService;
    private readonly IService<CsvAzureModel> _csvAzureService;
    private readonly IService<DeltaParquetAwsModel> _deltaParquetAwsService;
    private readonly IService<CsvAwsModel> _csvAwsService;
    private readonly IService<JsonDirectoryModel> _jsonDirectoryService;
    private readonly IService<UnityCatalogModel> _unityCatalogService;
    private readonly IService<ParquetOneLakeModel> _parquetOneLakeService;

    /// <summary>
    /// Factories pair one-to-one with the services above: each factory's second type argument is
    /// the model type of one service, and its first is the CLI model it produces for that source.
    /// </summary>
    private readonly ICliModelFactory<CsvDirectoryCliModel, CsvDirectoryModel> _csvDirectoryCliModelFactory;
    private readonly ICliModelFactory<SqlServerCliModel, SqlServerModel> _sqlServerCliModelFactory;
    private readonly ICliModelFactory<DeltaParquetFolderCliModel, DeltaParquetFolderModel> _deltaParquetFolderCliModelFactory;
    /// <summary>
    /// This name puts "Azure" before "Folder", unlike the service field at 20, though both serve
    /// the same DeltaParquetFolderAzureModel source kind.
    /// </summary>
    private readonly ICliModelFactory<DeltaParquetFolderAzureCliModel, DeltaParquetFolderAzureModel> _deltaParquetAzureFolderCliModelFactory;
    private readonly ICliModelFactory<SnowflakeCliModel, SnowflakeModel> _snowflakeCliModelFactory;
    private readonly ICliModelFactory<MySqlCliModel, MySqlModel> _mySqlServerCliModelFactory;
    private readonly ICliModelFactory<PostgreSqlCliModel, PostgreSqlModel> _postgreSqlServerCliModelFactory;
    private readonly ICliModelFactory<OracleCliModel, OracleModel> _oracleCliModelFactory;
    private readonly ICliModelFactory<CsvAzureCliModel, CsvAzureModel> _csvAzureCliModelFactory;
    private readonly ICliModelFactory<DeltaParquetAwsCliModel, DeltaParquetAwsModel> _deltaParquetAwsCliModelFactory;
    private readonly ICliModelFactory<CsvAwsCliModel, CsvAwsModel> _csvAwsCliModelFactory;
    private readonly ICliModelFactory<JsonDirectoryCliModel, JsonDirectoryModel> _jsonDirectoryCliModelFactory;
    private readonly ICliModelFactory<UnityCatalogCliModel, UnityCatalogModel> _unityCatalogCliModelFactory;
    private readonly ICliModelFactory<ParquetOneLakeCliModel, ParquetOneLakeModel> _parquetOneLakeCliModelFactory;

    /// <summary>
    /// The logger is typed for MainCliModel rather than for this factory because it is only passed
    /// on to that constructor, and this class writes no log entries of its own.
    /// </summary>
    private readonly ILogger<MainCliModel> _logger;
    /// <summary>
    /// This class makes no messenger calls itself; it keeps the reference only to hand it to the
    /// main model.
    /// </summary>
    private readonly IMessenger _messenger;

    /// <summary>
    /// Null until the first GetMainCliModelAsync call finishes construction; after that it holds
    /// the one cached instance for the life of this factory.
    /// </summary>
    private MainCliModel _mainCliModel;

    /// <summary>
    /// Parameters come in the same three groups and order as the fields and as the MainCliModel
    /// constructor arguments. A new source kind therefore needs a parameter, a field, an assignment
    /// and an argument in both the service group and the factory group.
    /// </summary>
    public MainCliModelFactory(
        IService<CsvDirectoryModel> csvDirectoryService,
        IService<SqlServerModel> sqlServerService,
        IService<DeltaParquetFolderModel> deltaParquetFolderService,
        IService<DeltaParquetFolderAzureModel> deltaParquetAzureFolderService,
        IService<SnowflakeModel> snowflakeService,
        IService<MySqlModel> mySqlServerService,
        IService<PostgreSqlModel> postgreSqlServerService,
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
        ICliModelFactory<MySqlCliModel, MySqlModel> mySqlServerCliModelFactory,
        ICliModelFactory<PostgreSqlCliModel, PostgreSqlModel> postgreSqlServerCliModelFactory,
        ICliModelFactory<OracleCliModel, OracleModel> oracleCliModelFactory,
        ICliModelFactory<CsvAzureCliModel, CsvAzureModel> csvAzureCliModelFactory,
        ICliModelFactory<DeltaParquetAwsCliModel, DeltaParquetAwsModel> deltaParquetAwsCliModelFactory,
        ICliModelFactory<CsvAwsCliModel, CsvAwsModel> csvAwsCliModelFactory,
        ICliModelFactory<JsonDirectoryCliModel, JsonDirectoryModel> jsonDirectoryCliModelFactory,
        ICliModelFactory<UnityCatalogCliModel, UnityCatalogModel> unityCatalogCliModelFactory,
        ICliModelFactory<ParquetOneLakeCliModel, ParquetOneLakeModel> parquetOneLakeCliModelFactory,

        ILogger<MainCliModel> logger,
        IMessenger messenger)
    {
        // Only references are stored here. No method of any injected object runs until
        // GetMainCliModelAsync, so any problem in a dependency first shows up there rather than
        // when the factory is constructed.
        _csvDirectoryService = csvDirectoryService;
        _sqlServerService = sqlServerService;
        _deltaParquetFolderService = deltaParquetFolderService;
        // The parameter name deltaParquetAzureFolderService does not match the field name, but the
        // type argument shows which source kind it is.
        _deltaParquetFolderAzureService = deltaParquetAzureFolderService;
        _snowflakeService = snowflakeService;
        _mySqlServerService = mySqlServerService;
        _postgreSqlServerService = postgreSqlServerService;
        _oracleService = oracleService;
        _csvAzureService = csvAzureService;
        _deltaParquetAwsService = deltaParquetAwsService;
        _csvAwsService = csvAwsService;
        _jsonDirectoryService = jsonDirectoryService;
        _unityCatalogService = unityCatalogService;
        _parquetOneLakeService = parquetOneLakeService;

        // Factory assignments follow the same order as the service assignments above, which keeps
        // each source kind's pair in matching positions.
        _csvDirectoryCliModelFactory = csvDirectoryCliModelFactory;
        _sqlServerCliModelFactory = sqlServerCliModelFactory;
        _deltaParquetFolderCliModelFactory = deltaParquetFolderCliModelFactory;
        // Here the parameter and field names agree, unlike the service pair at 93, even though
        // both handle the same source kind.
        _deltaParquetAzureFolderCliModelFactory = deltaParquetAzureFolderCliModelFactory;
        _snowflakeCliModelFactory = snowflakeCliModelFactory;
        _mySqlServerCliModelFactory = mySqlServerCliModelFactory;
        _postgreSqlServerCliModelFactory = postgreSqlServerCliModelFactory;
        _oracleCliModelFactory = oracleCliModelFactory;
        _csvAzureCliModelFactory = csvAzureCliModelFactory;
        _deltaParquetAwsCliModelFactory = deltaParquetAwsCliModelFactory;
        _csvAwsCliModelFactory = csvAwsCliModelFactory;
        _jsonDirectoryCliModelFactory = jsonDirectoryCliModelFactory;
        _unityCatalogCliModelFactory = unityCatalogCliModelFactory;
        _parquetOneLakeCliModelFactory = parquetOneLakeCliModelFactory;

        // The logger and messenger are stored last, matching their position at the end of the
        // MainCliModel argument list.
        _logger = logger;
        _messenger = messenger;
    }

    /// <summary>
    /// Returns null if GetMainCliModelAsync has not yet been called, so callers that may run first
    /// must handle that rather than assume an initialized model.
    /// </summary>
    public MainCliModel CachedInstance => _mainCliModel;

    /// <summary>
    /// Lazily creates and initializes the main model once; later calls return the cached instance
    /// without running InitializeAsync again.
    /// </summary>
    public async Task<MainCliModel> GetMainCliModelAsync()
    {
        // Reusing the existing instance keeps every caller on the same model and avoids repeating
        // initialization work.
        if (_mainCliModel is not null)
        {
            // This path has no await, so after the first call that succeeds, each later call
            // returns an already completed task holding the same reference.
            return _mainCliModel;
        }

        // The argument order must match the MainCliModel constructor exactly; several parameters
        // share a shape, so a swapped pair of same-typed arguments would still compile.
        var mainCliModel = new MainCliModel(
            _csvDirectoryService,
            _sqlServerService,
            _deltaParquetFolderService,
            _deltaParquetFolderAzureService,
            _snowflakeService,
            _mySqlServerService,
            _postgreSqlServerService,
            _oracleService,
            _csvAzureService,
            _deltaParquetAwsService,
            _csvAwsService,
            _jsonDirectoryService,
            _unityCatalogService,
            _parquetOneLakeService,
            _csvDirectoryCliModelFactory,
            _sqlServerCliModelFactory,
            _deltaParquetFolderCliModelFactory,
            _deltaParquetAzureFolderCliModelFactory,
            _snowflakeCliModelFactory,
            _mySqlServerCliModelFactory,
            _postgreSqlServerCliModelFactory,
            _oracleCliModelFactory,
            _csvAzureCliModelFactory,
            _deltaParquetAwsCliModelFactory,
            _csvAwsCliModelFactory,
            _jsonDirectoryCliModelFactory,
            _unityCatalogCliModelFactory,
            _parquetOneLakeCliModelFactory,
            _logger,
            _messenger);

        // The field is assigned only after initialization has finished, so no caller is handed a
        // half-initialized instance; if InitializeAsync throws, the next call starts afresh.
        await mainCliModel.InitializeAsync();

        // The assignment happens only once InitializeAsync has returned without throwing. From
        // then on, both the early return above and CachedInstance return this model.
        _mainCliModel = mainCliModel;
        // Returning the field rather than the local gives the first caller exactly the reference
        // that every later caller will receive.
        return _mainCliModel;
    }
}
