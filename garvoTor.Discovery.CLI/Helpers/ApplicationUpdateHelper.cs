using System.Text.Json;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Database;


namespace garvoTor.Discovery.CLI.Helpers;

public class ApplicationUpdateHelper {
    private readonly SettingsManager _settingsManager;
    private readonly IDatabaseContext? _databaseContext;

    public ApplicationUpdateHelper(
        SettingsManager settingsManager,
        IDatabaseContext? databaseContext = null
    ) {
        _settingsManager = settingsManager;
        _databaseContext = databaseContext;
    }


    /// <summary>
    /// Checks for updates and performs them if necessary
    /// </summary>
    public async Task CheckAndUpdateApplicationAsync() {
        // Any failure, including one thrown by the reload, is written to the console and
        // swallowed, so startup goes on.
        try {
            var migrationOccurred = await MigrateLegacyDatabaseFilesAsync();

            // If migration occurred, reload the database context
            if (migrationOccurred && _databaseContext != null) {
                Console.WriteLine("Reloading database context after migration...");
                await _databaseContext.ReloadDataAsync();
                Console.WriteLine("Database context reloaded successfully.");
            }

        } catch (Exception ex) {
            Console.WriteLine("Error during application update: " + ex.Message);
        }
    }

    /// <summary>
    /// Migrates legacy database files to the new directory structure
    /// </summary>
    /// <returns>True if any files were migrated</returns>
    private async Task<bool> MigrateLegacyDatabaseFilesAsync() {
        var dataStorageDir = _settingsManager.DataStorageDirectory;

        // A missing directory means nothing to migrate; it is not created here.
        if (!Directory.Exists(dataStorageDir)) {
            return false; // No data storage directory exists yet
        }

        var legacyFiles = new Dictionary<string, string>
        {
            { "CsvDirectories.json", "CsvDirectories" },
            { "SqlServers.json", "SqlServers" },
            { "ParquetFiles.json", "ParquetFiles" },
            { "ParquetAzureFiles.json", "ParquetAzureFiles" },
            { "SnowflakeServers.json", "SnowflakeServers" },
            { "MySQLServers.json", "MySqlServers" },
            { "PostgreSQLServers.json", "PostgreSqlServers" },
            { "OracleServers.json", "OracleServers" },
            { "CsvAzureConfigs.json", "CsvAzureConfigs" },
            { "ParquetAwsFiles.json", "ParquetAwsFiles" },
            { "CsvAwsConfigs.json", "CsvAwsConfigs" },
            { "JsonDirectories.json", "JsonDirectories" },
            { "UnityCatalogs.json", "UnityCatalogs" }
        };

        var migratedCount = 0;
        var errorCount = 0;

        foreach (var (legacyFileName, directoryName) in legacyFiles) {
            var legacyFilePath = Path.Combine(dataStorageDir, legacyFileName);

            if (File.Exists(legacyFilePath)) {
                try {
                    Console.WriteLine($"Migrating {legacyFileName} to new directory structure...");

                    // Read the legacy file
                    var jsonContent = await File.ReadAllTextAsync(legacyFilePath);
                    // Each entry is read as a name-keyed map of untyped values, so every field is
                    // written back out without needing its data-source type; a file whose top
                    // level is not an array throws and is counted as an error, leaving it in
                    // place.
                    var entities = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(jsonContent);

                    if (entities != null && entities.Count > 0) {
                        // Create the new directory
                        var targetDirectory = Path.Combine(dataStorageDir, directoryName);
                        Directory.CreateDirectory(targetDirectory);

                        // Migrate each entity to its own file
                        var entityCount = 0;
                        foreach (var entity in entities) {
                            // Entries with no Name key, or whose Name is null or renders as empty text, are
                            // dropped without any count or message, yet the legacy file is still
                            // moved to backup below.
                            if (entity.TryGetValue("Name", out var nameObj)) {
                                var name = nameObj?.ToString();
                                if (!string.IsNullOrEmpty(name)) {
                                    // Create a safe filename from the entity name
                                    var safeFileName = SanitizeFileName(name);
                                    var entityFilePath = Path.Combine(targetDirectory, safeFileName + ".json");

                                    // Handle duplicate names with numeric suffix
                                    var counter = 1;
                                    // Suffixes start at 1 and probe until a free path is found, so
                                    // "Prod" then "Prod" again gives Prod.json and Prod_1.json;
                                    // files left by an earlier run also push new ones onto
                                    // suffixes.
                                    while (File.Exists(entityFilePath)) {
                                        entityFilePath = Path.Combine(targetDirectory, $"{safeFileName}_{counter}.json");
                                        counter++;
                                    }

                                    // Serialize and save the individual entity
                                    var entityJson = JsonSerializer.Serialize(entity, new JsonSerializerOptions {
                                        WriteIndented = true
                                    });
                                    await File.WriteAllTextAsync(entityFilePath, entityJson);
                                    entityCount++;
                                }
                            }
                        }

                        // Create backup of the legacy file
                        var backupTimestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                        // The second-resolution timestamp keeps repeated runs from colliding, e.g.
                        // SqlServers.json.legacy_20240105_093012.
                        var backupFilePath = Path.Combine(dataStorageDir, legacyFileName + ".legacy_" + backupTimestamp);
                        // The original is moved only after every entity file is written; if any
                        // write throws, the catch leaves the legacy file in place, so a later run
                        // migrates it again next to the files already written.
                        File.Move(legacyFilePath, backupFilePath);

                        Console.WriteLine($"Successfully migrated {entityCount} entities from {legacyFileName} to {directoryName}/");
                        // Only non-empty files count toward the return value, so moving an empty
                        // file to backup does not trigger a reload.
                        migratedCount++;
                    }
                    else {
                        // Empty legacy file, just move it to backup
                        var backupTimestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                        var backupFilePath = Path.Combine(dataStorageDir, legacyFileName + ".legacy_" + backupTimestamp);
                        File.Move(legacyFilePath, backupFilePath);
                        Console.WriteLine($"Moved empty legacy file {legacyFileName} to backup");
                    }
                }
                catch (Exception ex) {
                    Console.WriteLine($"Failed to migrate {legacyFileName}: {ex.Message}");
                    errorCount++;
                }
            }
        }

        // The error count is printed only when at least one file migrated; failures alone produce
        // just the per-file messages.
        if (migratedCount > 0) {
            Console.WriteLine($"Database migration completed: {migratedCount} files migrated successfully");
            if (errorCount > 0) {
                Console.WriteLine($"Migration completed with {errorCount} errors");
            }
        }

        return migratedCount > 0;
    }

    /// <summary>
    /// Creates a safe filename from an entity name
    /// </summary>
    private static string SanitizeFileName(string name) {
        if (string.IsNullOrWhiteSpace(name)) {
            return "unnamed";
        }

        // Remove or replace invalid filename characters
        var invalidChars = Path.GetInvalidFileNameChars().Concat(['<', '>', ':', '"', '/', '\\', '|', '?', '*']).Distinct().ToArray();
        // Split with RemoveEmptyEntries joins the pieces with one underscore, so a run of invalid
        // characters collapses: "a<>b" becomes "a_b", and leading or trailing invalid characters
        // vanish.
        var sanitized = string.Join("_", name.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));

        // Trim spaces and dots from the beginning and end
        sanitized = sanitized.Trim(' ', '.');

        // Ensure it's not empty
        if (string.IsNullOrEmpty(sanitized)) {
            return "unnamed";
        }

        // Limit length to reasonable size
        if (sanitized.Length > 200) {
            // Truncation happens after trimming, so a name cut at 200 characters may end in a
            // space or dot.
            sanitized = sanitized.Substring(0, 200);
        }

        return sanitized;
    }
}
