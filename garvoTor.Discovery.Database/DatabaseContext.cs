/*
 * Keeps fourteen kinds of discovery settings in memory as lists and stores each entity as an
 * indented JSON file, one folder per kind under the configured storage directory. InitializeAsync
 * loads every folder at the same time, replacing each list, then sets every modified flag to false
 * and records a save time for each kind. Callers reach a list through its property or Set<T>,
 * change it in place, and flag the kind with MarkCollectionAsModified, because nothing here
 * detects changes on its own. SaveChangesAsync then rewrites only flagged folders. It checks each
 * file through a temporary copy before replacing it, and deletes files for entities no longer
 * listed. Files that failed to load are remembered and left alone by later saves until the next
 * load.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

namespace garvoTor.Discovery.Database;

/// <summary>
/// The properties and Set&lt;T&gt; hand out the stored lists themselves, so edits made through them
/// are what a later save writes. A load assigns new list objects, so a reference taken before
/// ReloadDataAsync no longer reaches the stored data.
/// </summary>
public class DatabaseContext(SettingsManager settingsManager, IMessenger messenger) : IDatabaseContext
{
    private readonly SettingsManager _settingsManager = settingsManager;
    private readonly IMessenger _messenger = messenger;
    /// <summary>
    /// Guards each read-and-update of the modified flags, so checking, clearing and re-flagging on
    /// different threads do not interleave.
    /// </summary>
    private readonly object _lockObject = new();
    /// <summary>
    /// Maps a collection key to whether it has unsaved changes. SaveChangesAsync does not save a
    /// key that is absent here, and ForceSaveAllAsync does not flag it.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _modifiedCollections = new();
    /// <summary>
    /// Paths of the stored files that failed to read or parse at the last load. Saves keep them.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _unreadableFiles = new();
    /// <summary>
    /// Local time of the last initialization or of the last SaveChangesAsync in which every queued
    /// save succeeded, per collection key. If any save fails, these values are left as they were.
    /// </summary>
    public readonly ConcurrentDictionary<string, DateTime> LastSaveTimestamps = new();

    /// <summary>
    /// Each of these strings is both the folder name under DataStorageDirectory and the key in the
    /// flag and timestamp maps. Changing one makes that kind load from, and save to, a different
    /// folder.
    /// </summary>
    private const string CsvDirectoriesLiteral = "CsvDirectories";
    private const string SqlServersLiteral = "SqlServers";
    private const string ParquetFilesLiteral = "ParquetFiles";
    private const string ParquetAzureFilesLiteral = "ParquetAzureFiles";
    private const string SnowflakeServersLiteral = "SnowflakeServers";
    private const string MySqlServersLiteral = "MySqlServers";
    private const string PostgreSqlServersLiteral = "PostgreSqlServers";
    private const string OracleServersLiteral = "OracleServers";
    private const string CsvAzureConfigsLiteral = "CsvAzureConfigs";
    private const string ParquetAwsFilesLiteral = "ParquetAwsFiles";
    private const string CsvAwsConfigsLiteral = "CsvAwsConfigs";
    private const string JsonDirectoriesLiteral = "JsonDirectories";
    private const string UnityCatalogsLiteral = "UnityCatalogs";
    private const string ParquetOneLakeFilesLiteral = "ParquetOneLakeFiles";

    // Entity collections with change tracking
    public List<CsvDirectoryModel> CsvDirectories { get; set; } = [];
    public List<SqlServerModel> SqlServers { get; set; } = [];
    public List<DeltaParquetFolderModel> ParquetFiles { get; set; } = [];
    public List<SnowflakeModel> SnowflakeServers { get; set; } = [];
    public List<DeltaParquetFolderAzureModel> ParquetAzureFiles { get; set; } = [];
    public List<MySqlModel> MySqlServers { get; set; } = [];
    public List<PostgreSqlModel> PostgreSqlServers { get; set; } = [];
    public List<OracleModel> OracleServers { get; set; } = [];
    public List<CsvAzureModel> CsvAzureConfigs { get; set; } = [];
    public List<DeltaParquetAwsModel> ParquetAwsFiles { get; set; } = [];
    public List<CsvAwsModel> CsvAwsConfigs { get; set; } = [];
    public List<JsonDirectoryModel> JsonDirectories { get; set; } = [];
    public List<UnityCatalogModel> UnityCatalogs { get; set; } = [];
    public List<ParquetOneLakeModel> ParquetOneLakeFiles { get; set; } = [];

    #region Core Data Operations

    /// <summary>
    /// InitializeChangeTracking runs only after every folder has loaded, so all flags start false,
    /// including any that were set before or during the load.
    /// </summary>
    public async Task InitializeAsync()
    {
        await LoadDataAsync();
        InitializeChangeTracking();
    }

    /// <summary>
    /// Lists are replaced with what is on disk and every flag is reset to false, so in-memory edits
    /// that were not yet saved are dropped without being written.
    /// </summary>
    public async Task ReloadDataAsync()
    {
        await InitializeAsync();
    }

    /// <summary>
    /// The unreadable set is cleared first, so only files that fail in this load are protected from
    /// later saves. All fourteen folder loads start before any is awaited. They run at the same
    /// time, and each assigns its own list property through its setter when it finishes.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _unreadableFiles.Clear();
        var loadTasks = new List<Task>
        {
            LoadCollectionAsync<CsvDirectoryModel>(CsvDirectoriesLiteral, list => CsvDirectories = list),
            LoadCollectionAsync<SqlServerModel>(SqlServersLiteral, list => SqlServers = list),
            LoadCollectionAsync<DeltaParquetFolderModel>(ParquetFilesLiteral, list => ParquetFiles = list),
            LoadCollectionAsync<DeltaParquetFolderAzureModel>(ParquetAzureFilesLiteral, list => ParquetAzureFiles = list),
            LoadCollectionAsync<SnowflakeModel>(SnowflakeServersLiteral, list => SnowflakeServers = list),
            LoadCollectionAsync<MySqlModel>(MySqlServersLiteral, list => MySqlServers = list),
            LoadCollectionAsync<PostgreSqlModel>(PostgreSqlServersLiteral, list => PostgreSqlServers = list),
            LoadCollectionAsync<OracleModel>(OracleServersLiteral, list => OracleServers = list),
            LoadCollectionAsync<CsvAzureModel>(CsvAzureConfigsLiteral, list => CsvAzureConfigs = list),
            LoadCollectionAsync<DeltaParquetAwsModel>(ParquetAwsFilesLiteral, list => ParquetAwsFiles = list),
            LoadCollectionAsync<CsvAwsModel>(CsvAwsConfigsLiteral, list => CsvAwsConfigs = list),
            LoadCollectionAsync<JsonDirectoryModel>(JsonDirectoriesLiteral, list => JsonDirectories = list),
            LoadCollectionAsync<UnityCatalogModel>(UnityCatalogsLiteral, list => UnityCatalogs = list),
            LoadCollectionAsync<ParquetOneLakeModel>(ParquetOneLakeFilesLiteral, list => ParquetOneLakeFiles = list)
        };

        await Task.WhenAll(loadTasks);
    }

    /// <summary>
    /// A failure outside the per-file handling, such as listing the folder throwing, is logged and
    /// leaves that kind with an empty list instead of failing InitializeAsync. No file in that
    /// folder is recorded as unreadable in that case.
    /// </summary>
    private async Task LoadCollectionAsync<T>(string directoryName, Action<List<T>> setter) where T : IDiscoveryModel
    {
        var directoryPath = Path.Combine(_settingsManager.DataStorageDirectory, directoryName);

        try
        {
            var entities = await LoadFromDirectoryAsync<T>(directoryPath);
            setter(entities);
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError($"Error loading {directoryName}: {ex.Message}. Initializing with empty collection.", ex));
            setter([]);
        }
    }

    /// <summary>
    /// A missing folder yields an empty list. Files that are blank or deserialize to null are
    /// skipped. A file that fails to read or parse is logged, skipped and remembered, so that saves
    /// keep it, and the remaining files still load.
    /// </summary>
    private async Task<List<T>> LoadFromDirectoryAsync<T>(string directoryPath) where T : IDiscoveryModel
    {
        var entities = new List<T>();

        if (!Directory.Exists(directoryPath))
        {
            return entities;
        }

        // Only files ending in .json are read. The order of the resulting list follows whatever
        // order Directory.GetFiles returns.
        var jsonFiles = Directory.GetFiles(directoryPath, "*.json");

        // Load files sequentially to avoid overwhelming the file system
        foreach (var filePath in jsonFiles)
        {
            try
            {
                var jsonContent = await File.ReadAllTextAsync(filePath);

                if (!string.IsNullOrWhiteSpace(jsonContent))
                {
                    // Reading uses default serializer options, so property names must match the
                    // stored JSON exactly, including letter case. Saving differs from this only by
                    // indentation.
                    var entity = JsonSerializer.Deserialize<T>(jsonContent);
                    if (entity is not null)
                    {
                        entities.Add(entity);
                    }
                }
            }
            catch (JsonException jsonEx)
            {
                _messenger.Send(new LogMessageError($"Failed to deserialize file {filePath}: {jsonEx.Message}", jsonEx));
                // The full path is the key here. The save rebuilds the same path from folder and
                // file name to look it up, so both sides must combine DataStorageDirectory the
                // same way.
                _unreadableFiles[filePath] = true;
            }
            catch (Exception ex)
            {
                _messenger.Send(new LogMessageError($"Error reading file {filePath}: {ex.Message}", ex));
                _unreadableFiles[filePath] = true;
            }
        }

        return entities;
    }

    #endregion

    #region Change Tracking

    /// <summary>
    /// Creates all fourteen keys, so the save methods see every kind only after InitializeAsync has
    /// run. Each timestamp is set to the current local time.
    /// </summary>
    private void InitializeChangeTracking()
    {
        foreach (var collectionName in GetCollectionNames())
        {
            lock (_lockObject)
            {
                _modifiedCollections[collectionName] = false;
            }
            LastSaveTimestamps[collectionName] = DateTime.Now;
        }
    }

    /// <summary>
    /// Takes the raw key without checking it. The save path looks only at the fourteen known keys,
    /// so a flag stored under any other string is never cleared or acted on.
    /// </summary>
    public void MarkCollectionAsModified(string collectionName)
    {
        lock (_lockObject)
        {
            _modifiedCollections[collectionName] = true;
        }
    }

    /// <summary>
    /// Maps the model type to its key, so a type outside the fourteen kinds throws
    /// ArgumentOutOfRangeException instead of storing a flag under an unknown key.
    /// </summary>
    public void MarkCollectionAsModified<T>() where T : IDiscoveryModel => MarkCollectionAsModified(GetCollectionNameForType<T>());

    /// <summary>
    /// Uses exact type equality, so a subclass of a listed model does not match and falls through
    /// to the exception.
    /// </summary>
    private string GetCollectionNameForType<T>() where T : IDiscoveryModel
    {
        var type = typeof(T);
        string result;

        if (type == typeof(CsvDirectoryModel))
        {
            result = CsvDirectoriesLiteral;
        }
        else if (type == typeof(SqlServerModel))
        {
            result = SqlServersLiteral;
        }
        else if (type == typeof(DeltaParquetFolderModel))
        {
            result = ParquetFilesLiteral;
        }
        else if (type == typeof(DeltaParquetFolderAzureModel))
        {
            result = ParquetAzureFilesLiteral;
        }
        else if (type == typeof(SnowflakeModel))
        {
            result = SnowflakeServersLiteral;
        }
        else if (type == typeof(MySqlModel))
        {
            result = MySqlServersLiteral;
        }
        else if (type == typeof(PostgreSqlModel))
        {
            result = PostgreSqlServersLiteral;
        }
        else if (type == typeof(OracleModel))
        {
            result = OracleServersLiteral;
        }
        else if (type == typeof(CsvAzureModel))
        {
            result = CsvAzureConfigsLiteral;
        }
        else if (type == typeof(DeltaParquetAwsModel))
        {
            result = ParquetAwsFilesLiteral;
        }
        else if (type == typeof(CsvAwsModel))
        {
            result = CsvAwsConfigsLiteral;
        }
        else if (type == typeof(JsonDirectoryModel))
        {
            result = JsonDirectoriesLiteral;
        }
        else if (type == typeof(UnityCatalogModel))
        {
            result = UnityCatalogsLiteral;
        }
        else if (type == typeof(ParquetOneLakeModel))
        {
            result = ParquetOneLakeFilesLiteral;
        }
        else
        {
            // The message builder logs the type name through the messenger before the exception is
            // created. The exception text itself leaves the name out.
            throw new ArgumentOutOfRangeException(null, GetUnsupportedTypeErrorMessage<T>());
        }
        return result;
    }

    private string GetUnsupportedTypeErrorMessage<T>()
    {
        var message = "Unsupported entity type for collection name retrieval: " + typeof(T).Name;

        _messenger.Send(new LogMessageError(message));
        return "Unsupported entity type for collection name retrieval.";
    }

    /// <summary>
    /// Same keys in the same order as the saves in SaveChangesAsync. A new kind must be added here,
    /// in both type switches, and in the load and save lists.
    /// </summary>
    private static string[] GetCollectionNames() =>
    [
        CsvDirectoriesLiteral,
        SqlServersLiteral,
        ParquetFilesLiteral,
        ParquetAzureFilesLiteral,
        SnowflakeServersLiteral,
        MySqlServersLiteral,
        PostgreSqlServersLiteral,
        OracleServersLiteral,
        CsvAzureConfigsLiteral,
        ParquetAwsFilesLiteral,
        CsvAwsConfigsLiteral,
        JsonDirectoriesLiteral,
        UnityCatalogsLiteral,
        ParquetOneLakeFilesLiteral
    ];

    #endregion

    #region Set Methods

    /// <summary>
    /// Returns the stored list, not a copy, so adding or removing items through it changes what the
    /// next save writes. The cast holds for every supported type because GetSet pairs each type
    /// with a list of exactly that element type.
    /// </summary>
    public virtual List<TEntity> Set<TEntity>() where TEntity : IDiscoveryModel
    {
        return (List<TEntity>)GetSet(typeof(TEntity));
    }

    /// <summary>
    /// Reads the property at call time, so after a reload it returns the new list.
    /// </summary>
    private object GetSet(Type type)
    {
        object result;

        if (type == typeof(CsvDirectoryModel))
        {
            result = CsvDirectories;
        }
        else if (type == typeof(SqlServerModel))
        {
            result = SqlServers;
        }
        else if (type == typeof(DeltaParquetFolderModel))
        {
            result = ParquetFiles;
        }
        else if (type == typeof(DeltaParquetFolderAzureModel))
        {
            result = ParquetAzureFiles;
        }
        else if (type == typeof(SnowflakeModel))
        {
            result = SnowflakeServers;
        }
        else if (type == typeof(MySqlModel))
        {
            result = MySqlServers;
        }
        else if (type == typeof(PostgreSqlModel))
        {
            result = PostgreSqlServers;
        }
        else if (type == typeof(OracleModel))
        {
            result = OracleServers;
        }
        else if (type == typeof(CsvAzureModel))
        {
            result = CsvAzureConfigs;
        }
        else if (type == typeof(DeltaParquetAwsModel))
        {
            result = ParquetAwsFiles;
        }
        else if (type == typeof(CsvAwsModel))
        {
            result = CsvAwsConfigs;
        }
        else if (type == typeof(JsonDirectoryModel))
        {
            result = JsonDirectories;
        }
        else if (type == typeof(UnityCatalogModel))
        {
            result = UnityCatalogs;
        }
        else if (type == typeof(ParquetOneLakeModel))
        {
            result = ParquetOneLakeFiles;
        }
        else
        {
            // The type name goes to the log, while the exception carries a generic message
            // together with the parameter name and the type itself.
            throw new ArgumentOutOfRangeException(nameof(type), type, GetUnsupportedSetTypeErrorMessage(type));
        }
        return result;
    }

    private string GetUnsupportedSetTypeErrorMessage(Type type)
    {
        var message = "Unsupported entity type for GetSet operation: " + type.Name;

        _messenger.Send(new LogMessageError(message));
        return "Unsupported entity type.";
    }

    #endregion

    #region Save Operations

    /// <summary>
    /// Writes only collections whose flag is true. When none is, it returns without touching the
    /// disk or the timestamps.
    /// </summary>
    public async Task SaveChangesAsync()
    {
        var saveTasks = new List<Task>();

        lock (_lockObject)
        {
            if (!_modifiedCollections.Values.Any(modified => modified))
            {
                return; // no changes to save
            }
        }

        lock (_lockObject)
        {
            // TryUpdate clears the flag only if it is still true, in one atomic step. The save
            // call starts inside the lock and runs synchronously until it first awaits, so folder
            // creation and listing for that kind happen while the lock is held. The queued saves
            // for different kinds then run concurrently, each in its own folder.
            if (_modifiedCollections.TryUpdate(CsvDirectoriesLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(CsvDirectories, CsvDirectoriesLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(SqlServersLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(SqlServers, SqlServersLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(ParquetFilesLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(ParquetFiles, ParquetFilesLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(ParquetAzureFilesLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(ParquetAzureFiles, ParquetAzureFilesLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(SnowflakeServersLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(SnowflakeServers, SnowflakeServersLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(MySqlServersLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(MySqlServers, MySqlServersLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(PostgreSqlServersLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(PostgreSqlServers, PostgreSqlServersLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(OracleServersLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(OracleServers, OracleServersLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(CsvAzureConfigsLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(CsvAzureConfigs, CsvAzureConfigsLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(ParquetAwsFilesLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(ParquetAwsFiles, ParquetAwsFilesLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(CsvAwsConfigsLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(CsvAwsConfigs, CsvAwsConfigsLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(JsonDirectoriesLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(JsonDirectories, JsonDirectoriesLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(UnityCatalogsLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(UnityCatalogs, UnityCatalogsLiteral));
            }
        }

        lock (_lockObject)
        {
            if (_modifiedCollections.TryUpdate(ParquetOneLakeFilesLiteral, false, true))
            {
                saveTasks.Add(SaveCollectionToDirectoryAsync(ParquetOneLakeFiles, ParquetOneLakeFilesLiteral));
            }
        }

        // Each flag was cleared as its collection was queued, so a collection flagged again while
        // the saves run stays flagged. A collection that fails to save flags itself again, and
        // WhenAll throws here, so the next call tries again.
        await Task.WhenAll(saveTasks);

        // Every timestamp is refreshed, not only those for the collections saved in this call.
        lock (_lockObject)
        {
            // Reached only when every queued save succeeded. A throw from WhenAll skips this loop,
            // so no timestamp changes.
            foreach (var collection in _modifiedCollections.Keys.ToList())
            {
                LastSaveTimestamps[collection] = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Writes one file per entity, named after the sanitized entity name, then deletes any .json
    /// file in the folder that this pass did not write and that did not fail to load. Any failure
    /// is logged, flags the collection as modified again and is rethrown as
    /// InvalidOperationException, which makes SaveChangesAsync throw.
    /// </summary>
    private async Task SaveCollectionToDirectoryAsync<T>(List<T> collection, string directoryName) where T : IDiscoveryModel
    {
        // The folder is created on a kind's first save. A kind that has never been saved may
        // therefore have no folder, which loading treats as empty.
        var directoryPath = Path.Combine(_settingsManager.DataStorageDirectory, directoryName);

        // Entities are written one by one in list order. An exception stops the pass at that
        // entity: earlier entities stay written, later ones are not, and no orphan is removed. The
        // catch below re-flags the kind, so the next save repeats the whole pass.
        try
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Get existing file names
            var existingFiles = Directory.GetFiles(directoryPath, "*.json")
                .Select(Path.GetFileNameWithoutExtension)
                .ToHashSet();

            // A file that failed to load keeps its name: it is neither overwritten nor removed.
            var currentFileNames = existingFiles.Where(name => _unreadableFiles.ContainsKey(Path.Combine(directoryPath, name + ".json"))).ToHashSet();

            // Process each entity
            foreach (var entity in collection)
            {
                // Entities whose names sanitize to the same text share a base file name and are
                // told apart by the numbering loop below.
                var sanitizedName = SanitizeFileName(entity.Name);
                var baseFileName = $"{sanitizedName}.json";
                var filePath = Path.Combine(directoryPath, baseFileName);

                // Handle potential name conflicts
                var finalFileName = baseFileName;
                var finalFilePath = filePath;
                var counter = 1;

                // A name already claimed, by an earlier entity in this pass or by a file that
                // failed to load, gets _1, _2 and so on until a free name is found. For example,
                // three entities named Sales become Sales.json, Sales_1.json and Sales_2.json. The
                // set compares names with case-sensitive ordinal equality. Which entity gets a
                // suffix depends on list order.
                while (currentFileNames.Contains(Path.GetFileNameWithoutExtension(finalFileName)))
                {
                    finalFileName = $"{sanitizedName}_{counter}.json";
                    finalFilePath = Path.Combine(directoryPath, finalFileName);
                    counter++;
                }

                // Claiming the name here keeps later entities in this pass from reusing it, and
                // keeps this file from being deleted as an orphan.
                currentFileNames.Add(Path.GetFileNameWithoutExtension(finalFileName));

                // Write to a temp file with verification
                var tempFilePath = finalFilePath + ".tmp";
                // Indented output only adds whitespace, which default reading ignores, so the
                // loader still parses these files.
                var jsonOptions = new JsonSerializerOptions { WriteIndented = true };
                var jsonContent = JsonSerializer.Serialize(entity, jsonOptions);

                // The entity is written first to a .tmp file next to the target. The existing
                // target is not touched until that copy has been read back and checked.
                await File.WriteAllTextAsync(tempFilePath, jsonContent);

                // Verify temp file integrity
                var verificationContent = await File.ReadAllTextAsync(tempFilePath);
                var verifiedEntity = JsonSerializer.Deserialize<T>(verificationContent);

                // Only Id is compared. Other properties that change on the round trip pass this
                // check.
                if (verifiedEntity is null || verifiedEntity.Id != entity.Id)
                {
                    var integrityErrorMessage = $"Data integrity check failed for entity {entity.Id} in {directoryName}";
                    _messenger.Send(new LogMessageError(integrityErrorMessage));
                    throw new InvalidOperationException(integrityErrorMessage);
                }

                // Replace the target file
                if (File.Exists(finalFilePath))
                {
                    // File.Move without an overwrite argument throws when the target exists, so
                    // the old file is deleted first. Between the delete and the move, the entity
                    // exists only in the .tmp file.
                    File.Delete(finalFilePath);
                }
                File.Move(tempFilePath, finalFilePath);
            }

            // Remove orphaned files: only names still listed after the writes, because on a
            // case-insensitive file system an entity renamed only in letter case has replaced its
            // old file, which the old name would now find.
            var filesToRemove = existingFiles.Intersect(Directory.GetFiles(directoryPath, "*.json").Select(Path.GetFileNameWithoutExtension)).Except(currentFileNames);
            // For example, after an entity is renamed from Old to New, existingFiles holds Old and
            // the pass claims New, so Old.json is deleted. A file that failed to load is in
            // currentFileNames and is kept.
            foreach (var fileToRemove in filesToRemove)
            {
                var orphanedFilePath = Path.Combine(directoryPath, fileToRemove + ".json");
                if (File.Exists(orphanedFilePath))
                {
                    File.Delete(orphanedFilePath);
                }
            }

            // The count is the full list, and every entity in it was written in this pass.
            _messenger.Send(new LogMessageInformation($"Successfully saved {collection.Count} items to {directoryName} directory."));
        }
        catch (Exception ex)
        {
            var errorMessage = $"Failed to save {directoryName}: {ex.Message}";
            _messenger.Send(new LogMessageError(errorMessage, ex));
            // Re-flagging by key lets the next SaveChangesAsync retry this kind, even though its
            // flag was cleared when it was queued.
            MarkCollectionAsModified(directoryName);
            // The original exception stays as InnerException. Awaiting WhenAll in SaveChangesAsync
            // then passes this failure on to the caller.
            throw new InvalidOperationException(errorMessage, ex);
        }
    }

    /// <summary>
    /// Flags every key that already exists and then runs the normal save, so every known kind is
    /// rewritten from its list even without edits. If the key map holds nothing, as before
    /// InitializeAsync, nothing is flagged or saved.
    /// </summary>
    public async Task ForceSaveAllAsync()
    {
        lock (_lockObject)
        {
            // Mark all collections as modified
            foreach (var collection in _modifiedCollections.Keys.ToList())
            {
                _modifiedCollections[collection] = true;
            }
        }

        await SaveChangesAsync();
    }

    #endregion

    #region Utility Methods

    /// <summary>
    /// Uses the entity's own Id as the exclusion, so an entity already in the list does not clash
    /// with itself. An entity not yet added is compared against every stored one.
    /// </summary>
    public bool IsNameUnique<T>(T entity) where T : IDiscoveryModel => IsNameUnique<T>(entity.Name, entity.Id);

    /// <summary>
    /// Names compare ignoring case, so Sales and SALES clash. With excludeId null, as when adding,
    /// every entity counts. For example, renaming entity A to sales while entity B is named Sales
    /// returns false. An unsupported type throws through Set.
    /// </summary>
    public bool IsNameUnique<T>(string name, Guid? excludeId = null) where T : IDiscoveryModel => !Set<T>()
            .Any(entity =>
                string.Equals(entity.Name, name, StringComparison.OrdinalIgnoreCase) &&
                (excludeId is null || entity.Id != excludeId)
            );

    /// <summary>
    /// Splitting on the platform's invalid file name characters, dropping empty pieces and joining
    /// with an underscore turns each run of invalid characters into one underscore and drops any at
    /// either end. For example, a/b and a//b both become a_b, and /a/ becomes a.
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "unnamed";
        }

        var invalidChars = Path.GetInvalidFileNameChars();
        var sanitized = string.Join("_", name.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
        // Trimming happens after joining, so a name such as ..x. becomes x.
        sanitized = sanitized.Trim(' ', '.');

        // A name made only of invalid characters, spaces or dots ends up empty and falls back to
        // unnamed, like a blank name. Several such entities then save as unnamed, unnamed_1 and so
        // on.
        if (string.IsNullOrEmpty(sanitized))
        {
            return "unnamed";
        }

        // Limit length and ensure it's not too long
        if (sanitized.Length > 200)
        {
            // Names longer than 200 characters are cut to their first 200. Two long names that
            // share those characters get the same base name and are told apart by the counter
            // suffix.
            sanitized = sanitized[..200];
        }

        return sanitized;
    }

    #endregion
}
