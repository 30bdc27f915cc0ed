/*
 * Runs a named discovery from the command line. It gathers every stored configuration whose name
 * matches, fills each one with values the user passed in, then loads source data and writes a
 * discovery result for each. Sensitive values go onto model properties marked with JsonIgnore, and
 * API connection values go onto the object exposed as ApiStorageAdapterModel; both are reached by
 * reflection on the runtime type. Configurations are handled one after another, and an exception
 * in one is logged before the loop moves on to the next. Progress and errors go through the
 * messenger, while guidance text is written straight to the console.
 */
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace garvoTor.Discovery.CLI.Commands
{
    /// <summary>
    /// Executes the discovery logic for a given discovery configuration.
    /// </summary>
    public class DiscoveryHandler : IDiscoveryHandler
    {
        /// <summary>
        /// Source of the stored configurations, grouped so that each entry's Value holds the CLI
        /// models searched by name.
        /// </summary>
        private IMainCliModel _mainCliModel;
        /// <summary>
        /// Used only to find the default storage directory when no output path is given.
        /// </summary>
        private SettingsManager _settingsManager;
        private readonly IMessenger _messenger;

        /// <summary>
        /// All three collaborators are stored as given; nothing is fetched until RunDiscovery is
        /// called.
        /// </summary>
        public DiscoveryHandler(IMainCliModel mainCliModel, SettingsManager settingsManager, IMessenger messenger)
        {
            _mainCliModel = mainCliModel;
            _settingsManager = settingsManager;
            _messenger = messenger;
        }

        public async Task RunDiscovery(string discoveryName, string outputPath, Dictionary<string, string> sensitiveProperties, Dictionary<string, string> apiConnectionProperties)
        {
            try
            {
                // With no output path, the file goes to the discovery storage directory and is
                // named after the configuration plus a local timestamp, e.g.
                // "Sales_20240105_143000.yaml". When several configurations match, each file gets
                // its number in the match list appended, e.g. "Sales_20240105_143000_2.yaml".
                var numberOutputFiles = outputPath == null;
                // A caller-supplied path is used unchanged, so when several configurations match,
                // each of them writes to that same path.
                if (outputPath == null)
                {
                    outputPath = Path.Combine(_settingsManager.DiscoveryFileStorageDirectory,
                                   $"{discoveryName}_{DateTime.Now:yyyyMMdd_HHmmss}.yaml");
                }

                _messenger.Send(new LogMessageInformation($"Running discovery for {discoveryName}"));

                // Fetching happens inside the outer try, so a failure here is logged by the final
                // catch and nothing is processed.
                var discoveryConfigurations = await _mainCliModel.GetDiscoveryConfigurationsAsync();

                var foundDiscoveryConfigurations = new List<ICliModel>();

                foreach (var discoveryConfiguration in discoveryConfigurations)
                {
                    // The name test is an exact, case-sensitive ordinal comparison, so "sales"
                    // does not match a configuration named "Sales".
                    foundDiscoveryConfigurations.AddRange(discoveryConfiguration.Value.Where(x => x.Name == discoveryName));
                }

                // An unknown name ends the run after one error message; no files are written.
                if (foundDiscoveryConfigurations.Count == 0)
                {
                    _messenger.Send(new LogMessageError(
                        $"Discovery configuration {discoveryName} could not be found.\r\n       Type 'discover --list' to see all available configurations."));
                    return;
                }

                // Duplicate names are not rejected; every match is processed in list order.
                if (foundDiscoveryConfigurations.Count > 1)
                {
                    _messenger.Send(new LogMessageWarning(
                        $"Multiple Discovery configurations with the same name '{discoveryName}' found. \r\n       All found configurations will be discovered.\r\n       To avoid this in the future use unique names for Discovery configurations."));
                }

                // List all found configurations
                foreach (var discoveryConfiguration in foundDiscoveryConfigurations)
                {
                    _messenger.Send(
                        new LogMessageInformation(
                            $"Found discovery configuration '{discoveryName}' ({discoveryConfiguration.DiscoveryType()})"));
                }

                // Create case-insensitive dictionaries for lookups
                var sensitivePropertiesDict = CreateCaseInsensitiveDictionary(sensitiveProperties);
                // Both lookups use copies so that keys given in any case, such as "password",
                // match property names such as "Password".
                var apiPropertiesDict = CreateCaseInsensitiveDictionary(apiConnectionProperties);

                // Process each configuration
                foreach (var discoveryConfiguration in foundDiscoveryConfigurations)
                {
                    // This per-configuration try means one failing configuration does not stop the
                    // ones after it.
                    try
                    {
                        // Apply sensitive properties to the model
                        ApplySensitiveProperties(discoveryConfiguration, sensitivePropertiesDict);

                        // Apply API storage adapter properties
                        ApplyApiStorageAdapterProperties(discoveryConfiguration, apiPropertiesDict);

                        _messenger.Send(
                            new LogMessageInformation(
                                $"Loading source system data for '{discoveryConfiguration.Name} ({discoveryConfiguration.DiscoveryType()})'..."));

                        // The sensitive-value step only logs when values are missing and returns,
                        // so loading still runs here and may fail with a credential error that the
                        // catch below reports.
                        await discoveryConfiguration.LoadSourceSystemData();

                        if (discoveryConfiguration.SourceObjectModels.Count == 0)
                        {
                            _messenger.Send(
                                new LogMessageError(
                                    $"No Source Objects could be found for discovery configuration {discoveryName} ({discoveryConfiguration.DiscoveryType()})"));
                        }
                        else
                        {
                            _messenger.Send(
                                new LogMessageInformation(
                                    $"Found and selected {discoveryConfiguration.SourceObjectModels.Count} Source Object{(discoveryConfiguration.SourceObjectModels.Count == 1 ? "" : "s")} for discovery configuration {discoveryName} ({discoveryConfiguration.DiscoveryType()})"));
                        }

                        _messenger.Send(
                            new LogMessageInformation(
                                $"Generating discovery file for '{discoveryConfiguration.Name} ({discoveryConfiguration.DiscoveryType()})'..."));

                        // This tests the caller's original dictionary. Any API value at all sends
                        // output to the API adapter and skips the file path entirely, so
                        // outputPath is unused in that mode.
                        if (apiConnectionProperties.Count != 0)
                        {
                            await discoveryConfiguration.GenerateDiscoveryWithApiStorageAdapter();
                            continue;
                        }

                        // ChangeExtension with null strips ".yaml" before the suffix is added. The
                        // zero-based list position plus one gives the suffix, so the second match
                        // gets "_2.yaml".
                        await discoveryConfiguration.GenerateDiscoveryWithFileStorageAdapter(numberOutputFiles && foundDiscoveryConfigurations.Count > 1
                            ? $"{Path.ChangeExtension(outputPath, null)}_{foundDiscoveryConfigurations.IndexOf(discoveryConfiguration) + 1}.yaml"
                            : outputPath);
                    }
                    catch (Exception ex)
                    {
                        // The full exception is passed to the messenger, and the message names the
                        // configuration type so duplicates can be told apart.
                        _messenger.Send(
                            new LogMessageError(
                                $"Error processing discovery configuration {discoveryName} ({discoveryConfiguration.DiscoveryType()})",
                                ex));

                        // Check if this is a missing sensitive property error
                        if (ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase) ||
                            ex.Message.Contains("authentication", StringComparison.OrdinalIgnoreCase) ||
                            ex.Message.Contains("access key", StringComparison.OrdinalIgnoreCase) ||
                            ex.Message.Contains("secret", StringComparison.OrdinalIgnoreCase) ||
                            ex.Message.Contains("credential", StringComparison.OrdinalIgnoreCase))
                        {
                            DisplaySensitivePropertiesHelp(discoveryConfiguration);
                        }
                        // Continue with the next configuration
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-configuration loop, such as fetching
                // the configurations.
                _messenger.Send(new LogMessageError($"Error running discovery configuration {discoveryName}", ex));
            }
        }

        /// <summary>
        /// Copies the pairs into a dictionary that ignores key case. Keys differing only in case
        /// collapse into one, and the later pair wins: {"Password":"a", "password":"b"} becomes one
        /// entry holding "b".
        /// </summary>
        private Dictionary<string, string> CreateCaseInsensitiveDictionary(Dictionary<string, string> dictionary)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in dictionary)
            {
                result[kvp.Key] = kvp.Value;
            }
            return result;
        }

        /// <summary>
        /// Treats every JsonIgnore property of the configuration's Model as a required secret,
        /// since such values are not stored with the configuration. Values are set only when all of
        /// them were supplied; otherwise the missing names are printed and nothing is set.
        /// </summary>
        private void ApplySensitiveProperties(ICliModel cliModel, Dictionary<string, string> sensitiveProperties)
        {
            // Get the Model property
            var model = GetModelFromCliModel(cliModel);
            // A missing or null Model has already been logged by the helper, so the step is simply
            // skipped.
            if (model == null)
                return;

            // Find properties with JsonIgnore attribute
            var sensitiveProps = GetJsonIgnoreProperties(model);

            if (sensitiveProps.Count == 0)
            {
                _messenger.Send(
                    new LogMessageInformation(
                        $"No sensitive information properties found for discovery configuration {cliModel.Name}"));
                return;
            }

            _messenger.Send(
                new LogMessageInformation(
                    $"Found {sensitiveProps.Count} required and sensitive information properties for discovery configuration {cliModel.Name}: {string.Join(", ", sensitiveProps.Select(p => p.Name))}"));

            // Check for missing required sensitive properties
            var missingProps = sensitiveProps.Where(p => !sensitiveProperties.ContainsKey(p.Name)).ToList();
            // Returning here leaves every sensitive property unset, even the ones that were
            // supplied.
            if (missingProps.Count > 0)
            {
                Console.WriteLine();
                _messenger.Send(
                    new LogMessageInformation(
                        $"Missing {missingProps.Count} required and sensitive information properties for discovery configuration {cliModel.Name}"));

                Console.WriteLine($"Please provide these sensitive properties for {cliModel.Name} ({cliModel.DiscoveryType()}):");
                foreach (var prop in missingProps)
                {
                    Console.WriteLine($"  - {prop.Name}");
                }
                Console.WriteLine();
                Console.WriteLine("You can provide them using the --sensitive-properties (-sp) option:");
                // Only the first missing name is shown as a template, such as
                // "--sensitive-properties Password=value".
                Console.WriteLine($"  Example: --sensitive-properties {missingProps[0].Name}=value");
                Console.WriteLine();
                return;
            }

            // Set the sensitive properties on the model
            foreach (var prop in sensitiveProps)
            {
                // The lookup ignores case because of how the dictionary was built.
                if (sensitiveProperties.TryGetValue(prop.Name, out string value))
                {
                    try
                    {
                        // The value is always a string, so a property of another type makes
                        // SetValue throw; that is logged and the remaining properties are still
                        // applied.
                        prop.SetValue(model, value);
                        _messenger.Send(new LogMessageInformation($"Applied sensitive property {prop.Name}"));
                    }
                    catch (Exception ex)
                    {
                        _messenger.Send(new LogMessageError($"Error setting property {prop.Name}", ex));
                    }
                }
                else
                {
                    // This should never happen due to the missingProps check above
                    _messenger.Send(new LogMessageError($"Sensitive property {prop.Name} required but not provided."));
                }
            }
        }

        /// <summary>
        /// Copies user-supplied API connection values onto the ApiStorageAdapterModel object by
        /// matching each key to a public instance property.
        /// </summary>
        private void ApplyApiStorageAdapterProperties(ICliModel cliModel, Dictionary<string, string> properties)
        {
            // Skip if no properties are provided
            if (properties.Count == 0)
                return;

            // Get the ApiStorageAdapterModel
            var model = GetApiStorageAdapterModelFromCliModel(cliModel);

            // A missing adapter model has been logged by the helper; none of the values are
            // applied.
            if (model == null)
                return;

            // Apply all properties dynamically
            foreach (var prop in properties)
            {
                // The lookup ignores case, like the dictionary, so "description" reaches Description.
                var propertyInfo = model.GetType().GetProperty(prop.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (propertyInfo != null)
                {
                    try
                    {
                        // Handle type conversion for different property types
                        if (propertyInfo.PropertyType == typeof(bool))
                        {
                            // bool.TryParse accepts "true" or "False" in any case but rejects "1"
                            // or "yes"; a rejected value is logged and that key is skipped.
                            if (!bool.TryParse(prop.Value, out bool boolValue))
                            {
                                _messenger.Send(
                                    new LogMessageError(
                                        $"Invalid boolean value '{prop.Value}' for API Storage Adapter property {prop.Key}"));
                                continue;
                            }
                            // Setting the parsed bool avoids the type mismatch a string would
                            // cause on a bool property.
                            propertyInfo.SetValue(model, boolValue);
                        }
                        else
                        {
                            // Default handling for string and other types
                            propertyInfo.SetValue(model, prop.Value);
                        }

                        // Reached only after a successful set, so each applied key is reported
                        // once.
                        _messenger.Send(new LogMessageInformation($"Applied API Storage Adapter property {prop.Key}"));
                    }
                    catch (Exception ex)
                    {
                        _messenger.Send(new LogMessageError($"Error setting API Storage Adapter property {prop.Key}", ex));
                    }
                }
                else
                {
                    // Unknown keys are reported individually, and the other keys are still
                    // processed.
                    _messenger.Send(new LogMessageError($"API Storage Adapter property {prop.Key} not found on model."));
                }
            }
        }

        /// <summary>
        /// Called after an error that mentions credentials. It lists every sensitive property,
        /// whether supplied or not, because it is not given the supplied values.
        /// </summary>
        private void DisplaySensitivePropertiesHelp(ICliModel cliModel)
        {
            // Get the Model property
            var model = GetModelFromCliModel(cliModel);
            if (model == null)
                return;

            // Find properties with JsonIgnore attribute
            var sensitiveProps = GetJsonIgnoreProperties(model);

            // With no JsonIgnore properties there is nothing to suggest, so no help is printed.
            if (sensitiveProps.Count == 0)
                return;

            Console.WriteLine();
            Console.WriteLine($"This error might be related to missing sensitive properties for {cliModel.Name} ({cliModel.DiscoveryType()}).");
            Console.WriteLine("The following sensitive properties are required but not stored in the configuration. They need to be provided by the user in the discover command:");
            foreach (var prop in sensitiveProps)
            {
                Console.WriteLine($"  - {prop.Name}");
            }
            Console.WriteLine();
            Console.WriteLine("You can provide them using the --sensitive-properties (-sp) option:");
            Console.WriteLine("  Example:");
            // Builds one line showing all the flags together, e.g. "--sensitive-properties Password=value
            // --sensitive-properties ApiKey=value".
            var example = sensitiveProps.Select(p => $"--sensitive-properties {p.Name}=value").ToList();
            Console.WriteLine($"  {string.Join(" ", example)}");
            Console.WriteLine();
        }


        /// <summary>
        /// Looks up a public property named exactly "Model" on the runtime type. It returns null,
        /// after logging, when the property is absent or holds null, and callers treat null as
        /// skipping their step.
        /// </summary>
        public object? GetModelFromCliModel(ICliModel cliModel)
        {
            var modelProperty = cliModel.GetType().GetProperty("Model");
            if (modelProperty == null)
            {
                _messenger.Send(new LogMessageError($"Could not find Model property on cli model {cliModel.GetType().Name}"));
                return null;
            }

            var model = modelProperty.GetValue(cliModel);
            if (model == null)
            {
                _messenger.Send(new LogMessageError($"Model is null for view model {cliModel.GetType().Name}"));
                return null;
            }

            return model;
        }

        /// <summary>
        /// Same lookup as for Model, for the property named "ApiStorageAdapterModel"; a null result
        /// makes the API values step do nothing.
        /// </summary>
        public object? GetApiStorageAdapterModelFromCliModel(ICliModel cliModel)
        {
            var modelProperty = cliModel.GetType().GetProperty("ApiStorageAdapterModel");
            if (modelProperty == null)
            {
                _messenger.Send(new LogMessageError($"Could not find ApiStorageAdapterModel property on cli model {cliModel.GetType().Name}"));
                return null;
            }

            var model = modelProperty.GetValue(cliModel);
            if (model == null)
            {
                _messenger.Send(new LogMessageError($"ApiStorageAdapterModel is null for view model {cliModel.GetType().Name}"));
                return null;
            }

            return model;
        }

        /// <summary>
        /// Returns the public properties carrying System.Text.Json's JsonIgnoreAttribute; a model
        /// without any yields an empty list, which callers treat as needing no secrets.
        /// </summary>
        public List<PropertyInfo> GetJsonIgnoreProperties(object model)
        {
            return model.GetType().GetProperties()
           .Where(p => p.GetCustomAttribute<JsonIgnoreAttribute>() != null)
           .ToList();
        }


    }
}
