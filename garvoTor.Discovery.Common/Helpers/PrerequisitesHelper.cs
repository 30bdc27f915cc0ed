/*
 * Prepares the local file layout at startup: it creates the data storage, discovery file and user
 * settings directories named by SettingsManager when they are missing. It then writes a default
 * UserSettings.json only if none exists yet. The file is written last, because writing it needs
 * the user settings directory to be present.
 */
using garvoTor.Discovery.Config;

using System.IO;
using System.Text.Json;

namespace garvoTor.Discovery.Common.Helpers
{
    public class PrerequisitesHelper
    {
        SettingsManager _settingsManager;

        public PrerequisitesHelper(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// The order matters. SetupUserSettingsFile writes into the directory that
        /// SetupUserSettingsDirectory creates, so swapping them would make the write fail on a
        /// first run.
        /// </summary>
        public void SetupPrerequisites()
        {
            SetupDataStorageDirectory();
            SetupDiscoveryFileStorageDirectory();
            SetupUserSettingsDirectory();
            SetupUserSettingsFile();
        }

        private void SetupDataStorageDirectory()
        {
            var dir = _settingsManager.DataStorageDirectory;
            // Directory.CreateDirectory also creates any missing parent folders, so a deep
            // configured path works on a fresh machine.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private void SetupDiscoveryFileStorageDirectory()
        {
            var dir = _settingsManager.DiscoveryFileStorageDirectory;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private void SetupUserSettingsDirectory()
        {
            var dir = _settingsManager.DiscoveryUserSettingsDirectory;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private void SetupUserSettingsFile()
        {
            var pathToWrite = Path.Combine(_settingsManager.DiscoveryUserSettingsDirectory, "UserSettings.json");

            // An existing settings file is never overwritten, so values a user has changed survive
            // later startups.
            if (File.Exists(pathToWrite))
            {
                return;
            }

            // The defaults point the data storage and discovery file folders at the directories
            // created above, under the keys SettingsManager reads.
            var dataToWrite = new
            {
                DataStorageDirectory = _settingsManager.DataStorageDirectory,
                DiscoveryFileStorageDirectory = _settingsManager.DiscoveryFileStorageDirectory
            };

            // Indented output keeps the file readable for hand editing.
            var options = new JsonSerializerOptions { WriteIndented = true };
            var jsonString = JsonSerializer.Serialize(dataToWrite, options);
            File.WriteAllText(pathToWrite, jsonString);
        }
    }
}
