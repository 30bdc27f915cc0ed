/*
 * Registers the "inspect" command with a --type and a --name option; its action checks that
 * exactly one of them is set and then takes one of two paths. A type name is looked up among the
 * prototype configurations and its discovery model's properties are printed through reflection,
 * along with the allowed values of the CLI model's lookup properties. A configuration name is
 * matched against every saved configuration, and each match has its model's property values
 * printed. Errors go to the messenger as log messages rather than being thrown, while the tables
 * are written straight to the console.
 */
namespace garvoTor.Discovery.CLI.Commands;

using garvoTor.Discovery.CLI.Attributes;
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.CLI.Models;
using garvoTor.Discovery.Models.DiscoveryModels;
using garvoTor.Discovery.Messaging;
using ConsoleTables;
using System.CommandLine;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;

/// <summary>
/// Command for inspecting discovery types and configurations.
/// </summary>
public class InspectCommand : Command
{
    /// <summary>
    /// Supplies both the prototype configurations keyed by type name and the saved configurations
    /// grouped by type.
    /// </summary>
    private readonly IMainCliModel _mainCliModel;
    private readonly IMessenger _messenger;

    /// <summary>
    /// Initializes a new instance of the <see cref="InspectCommand"/> class.
    /// </summary>
    /// <param name="mainCliModel">The main CLI model.</param>
    /// <param name="messenger">The messenger service for logging.</param>
    public InspectCommand(
        IMainCliModel mainCliModel,
        IMessenger messenger)
        : base("inspect", "Inspect a discovery type or configuration")
    {
        _mainCliModel = mainCliModel;
        _messenger = messenger;

        // Add options
        var typeOption = new Option<string>("--type", "-t")
        {
            Description = "The type of discovery configuration to inspect"
        };
        Add(typeOption);

        var nameOption = new Option<string>("--name", "-n")
        {
            Description = "The name of the discovery configuration to inspect"
        };
        Add(nameOption);

        // Set the command handler
        SetAction(async parseResult =>
        {
            // GetValue gives null when the option is left out, and the checks below treat null and
            // an empty string alike.
            string? discoveryTypeName = parseResult.GetValue(typeOption);
            string? discoveryName = parseResult.GetValue(nameOption);

            if (string.IsNullOrEmpty(discoveryTypeName) && string.IsNullOrEmpty(discoveryName))
            {
                string message = @"Either --type or --name must be specified
       Usage:  inspect --type <discovery-type> (to inspect a discovery type)
               inspect --name <discovery-name> (to inspect a discovery configuration)";
                _messenger.Send(new LogMessageError(message));
                return;
            }

            // Rejecting both options keeps the dispatch below unambiguous; without this check a
            // given --name would be ignored silently in favour of --type.
            if (!string.IsNullOrEmpty(discoveryTypeName) && !string.IsNullOrEmpty(discoveryName))
            {
                string message = @"Cannot specify both --type and --name";
                _messenger.Send(new LogMessageError(message));
                return;
            }

            // If discovery type is specified, execute inspecting a discovery type
            if (!string.IsNullOrEmpty(discoveryTypeName))
            {
                // Type inspection only uses reflection over already loaded types, so it runs
                // synchronously and the handler returns straight after it.
                InspectDiscoveryType(discoveryTypeName);
                return;
            }

            // If name is specified, execute inspecting a specific discovery configuration
            await InspectDiscoveryConfiguration(discoveryName!);
        });
    }

    private void InspectDiscoveryType(string discoveryType)
    {
        // Every exception below is caught and logged here, so the command action itself completes
        // normally even when inspection fails.
        try
        {
            // Get the prototype discovery configuration for the specified type
            DiscoveryConfigurationWithCliModel? prototypeConfig = _mainCliModel
                .NewDiscoveryConfigurationTypes
                .FirstOrDefault(x => x.Key.Equals(discoveryType, StringComparison.OrdinalIgnoreCase)).Value;

            // FirstOrDefault on a dictionary yields a default key/value pair when no key matches,
            // and its Value is null. The key comparison ignores case, so a type given as upper
            // case finds a key stored in mixed case.
            if (prototypeConfig == null)
            {
                string message = @$"Discovery type {discoveryType} could not be found.
       Use create --list to see all available types.";
                _messenger.Send(new LogMessageError(message));
                return;
            }

            // Get the discovery type and CLI model type
            Type discoveryModelType = prototypeConfig.DiscoveryType;
            Type cliModelType = prototypeConfig.CliModel;

            Console.WriteLine($"Properties for discovery type '{discoveryType}':");
            Console.WriteLine();

            ConsoleTable table = new ConsoleTable("Property Name", "Data Type", "Required", "Sensitive");
            // GetProperties includes public properties inherited from BaseDiscoveryModel, which is
            // why Id and LastExecutionTime are filtered out by name just below.
            foreach (PropertyInfo property in discoveryModelType.GetProperties())
            {
                // Skip properties we don't want to show
                if (property.Name == nameof(BaseDiscoveryModel.Id) ||
                    property.Name == nameof(BaseDiscoveryModel.LastExecutionTime))
                {
                    continue;
                }

                // A property is reported as sensitive when it carries JsonIgnore, so "Sensitive"
                // here means the property is left out of JSON serialization.
                bool isSensitive = property.GetCustomAttribute<JsonIgnoreAttribute>() != null;
                bool isRequired = property.GetCustomAttribute<Discovery.Validation.RequiredValidationAttribute>() != null;

                table.AddRow(property.Name, property.PropertyType.Name, isRequired ? "Yes" : "No", isSensitive ? "Yes" : "No");
            }

            // Show lookup references in the CLI model only properties marked with LookupReferenceAttribute
            table.Write();
            Console.WriteLine();

            // Lookup properties are read from the CLI model type, not the discovery type, because
            // that is where LookupReference is applied, for example on the static RowDelimiters
            // and PathTypes lists.
            List<PropertyInfo> lookupProperties = cliModelType.GetProperties()
                .Where(p => p.GetCustomAttribute<LookupReferenceAttribute>() != null).ToList();
            if (lookupProperties.Count == 0)
            {
                return;
            }

            // Show lookup properties
            Console.WriteLine("Allowed values for lookup properties:");
            Console.WriteLine();

            foreach (PropertyInfo property in lookupProperties)
            {
                Console.WriteLine($"  {property.Name}:");

                // Get static property value
                object? values = property.GetValue(null);
                // The value is read with a null target, so it is expected to be static; a value
                // that is not a string sequence prints only the property header.
                if (values is IEnumerable<string> stringValues)
                {
                    foreach (string value in stringValues)
                    {
                        // An empty string entry, such as the first row delimiter, prints as a bare
                        // dash.
                        Console.WriteLine($"    - {value}");
                    }
                }

                Console.WriteLine();
            }
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError($"Error inspecting discovery type {discoveryType}", ex));
        }
    }

    private async Task InspectDiscoveryConfiguration(string discoveryName)
    {
        try
        {
            // Reading the configurations is the only asynchronous step, so this method is the one
            // the action awaits.
            _messenger.Send(new LogMessageInformation($"Inspecting discovery configuration {discoveryName}..."));

            // Get all discovery configurations
            var allConfigs = await _mainCliModel.GetDiscoveryConfigurationsAsync();

            // Find configurations matching the name
            var matchingConfigurations = new List<ICliModel>();
            // The name match is exact and case-sensitive and runs across every type group, so the
            // same name saved under two discovery types gives two matches.
            foreach (KeyValuePair<string, IEnumerable<ICliModel>> kvp in allConfigs)
            {
                matchingConfigurations.AddRange(kvp.Value.Where(x => x.Name == discoveryName));
            }

            if (matchingConfigurations.Count == 0)
            {
                _messenger.Send(new LogMessageError(@$"Discovery configuration '{discoveryName}' not found.
       Use discover --list to see all available configurations."));
                return;
            }

            // Duplicate names are not an error here; the matches are listed, and the loop below
            // then prints every one of them.
            if (matchingConfigurations.Count > 1)
            {
                _messenger.Send(new LogMessageWarning($"Multiple discovery configurations found with name '{discoveryName}'"));
                Console.WriteLine($"The following discovery configurations with the name '{discoveryName}' were found:");
                foreach (ICliModel? config in matchingConfigurations)
                {
                    Console.WriteLine($"  - {config.Name} ({config.DiscoveryType()})");
                }

                Console.WriteLine("All matching configurations will be inspected.");
            }

            // Display properties for each matching configuration
            foreach (ICliModel? config in matchingConfigurations)
            {
                Console.WriteLine($"\nConfiguration '{config.Name}' ({config.DiscoveryType()}):");
                Console.WriteLine();

                // All CLI models have a Model property, so we can handle them generically
                // We need to get the property using reflection
                object? model = GetModelFromCliModel(config);
                // GetModelFromCliModel has already logged why the model is missing, so this
                // configuration is just skipped.
                if (model == null)
                {
                    continue;
                }

                // Use reflection to get all properties from the model
                ConsoleTable table = new ConsoleTable("Property Name", "Value");
                // Unlike type inspection, no property is filtered out here, so Id,
                // LastExecutionTime and JsonIgnore properties are all printed; a null value is
                // shown as the text "null".
                foreach (PropertyInfo property in model.GetType().GetProperties())
                {
                    table.AddRow(property.Name, property.GetValue(model)?.ToString() ?? "null");
                }

                table.Write();
                Console.WriteLine();
            }
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError($"Error inspecting discovery configuration {discoveryName}", ex));
        }
    }

    /// <summary>
    /// ICliModel does not expose the wrapped model, so the Model property is found by name on the
    /// runtime type. The generic argument in nameof only serves to produce the string "Model".
    /// </summary>
    private object? GetModelFromCliModel(ICliModel cliModel)
    {
        // Get the Model property from the CLI model
        PropertyInfo? modelProperty = cliModel.GetType().GetProperty(nameof(BaseCliModel<BaseDiscoveryModel>.Model));
        if (modelProperty == null)
        {
            _messenger.Send(new LogMessageError($"Could not find {nameof(BaseCliModel<BaseDiscoveryModel>.Model)} property on cli model {cliModel.GetType().Name}"));
            return null;
        }

        // Get the value of the Model property
        object? modelInstance = modelProperty.GetValue(cliModel);
        if (modelInstance == null)
        {
            _messenger.Send(new LogMessageError($"Model is null for view model {cliModel.GetType().Name}"));
            return null;
        }

        return modelInstance;
    }
}
