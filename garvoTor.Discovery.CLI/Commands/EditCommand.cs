/*
 * Defines the "edit" command, which takes one configuration name and any number of Name=Value
 * pairs. It writes those values onto every stored configuration with that exact name and then
 * saves each one. Values are assigned by reflection to public properties of the configuration
 * object itself, as strings. Failures are reported per pair and per configuration, so one bad pair
 * or configuration does not stop the rest.
 */
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.Messaging;
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;
using System.Threading.Tasks;

namespace garvoTor.Discovery.CLI.Commands
{
    /// <summary>
    /// Handles the 'edit' command for modifying existing discovery configurations
    /// </summary>
    public class EditCommand : Command
    {
        /// <summary>
        /// Source of the stored configurations and, through each CLI model, of saving.
        /// </summary>
        private readonly IMainCliModel _mainCliModel;
        private readonly IMessenger _messenger;

        /// <summary>
        /// Creates a new EditCommand instance
        /// </summary>
        public EditCommand(IMainCliModel mainCliModel, IMessenger messenger)
            : base("edit", "Edit an existing discovery configuration")
        {
            _mainCliModel = mainCliModel;
            _messenger = messenger;

            // Define arguments
            var discoveryNameArgument = new Argument<string>("discovery-name")
            {
                Description = "The name of the discovery configuration to edit",
                Arity = ArgumentArity.ExactlyOne
            };
            // Arity ExactlyOne makes the parser require the name before the action runs.
            Add(discoveryNameArgument);

            // Define options
            var propertiesOption = new Option<string[]>("--properties", "-p")
            {
                Description = "The properties to update in format 'PropertyName=Value'. Can be specified multiple times.",
                AllowMultipleArgumentsPerToken = true
            };
            // AllowMultipleArgumentsPerToken lets one flag carry several pairs, as in "-p A=1
            // B=2", as well as repeated flags.
            Add(propertiesOption);

            // Set up the command handler
            SetAction(async parseResult =>
            {
                var discoveryName = parseResult.GetValue(discoveryNameArgument) ?? string.Empty;
                // With no pairs given, the command still finds and saves each match without
                // changing it.
                var properties = parseResult.GetValue(propertiesOption) ?? Array.Empty<string>();

                await HandleCommand(discoveryName, properties);
            });
        }

        /// <summary>
        /// Handles the execution of the 'edit' command
        /// </summary>
        private async Task HandleCommand(string discoveryName, string[] properties)
        {
            // This outer try catches failures outside the per-configuration loop, such as fetching
            // the configurations.
            try
            {
                _messenger.Send(new LogMessageInformation($"Editing discovery configuration {discoveryName} ..."));

                // Find all configurations with the specified name
                var discoveryConfigurations = await _mainCliModel.GetDiscoveryConfigurationsAsync();
                var foundConfigurations = new List<ICliModel>();

                foreach (var discoveryConfiguration in discoveryConfigurations)
                {
                    // Exact, case-sensitive comparison, the same rule the discover command uses.
                    foundConfigurations.AddRange(discoveryConfiguration.Value.Where(x => x.Name == discoveryName));
                }

                if (foundConfigurations.Count == 0)
                {
                    _messenger.Send(new LogMessageError(
                        $"Discovery configuration '{discoveryName}' not found.\r\n       Use discover --list to see all available configurations."));
                    return;
                }

                // Duplicates are listed on the console before updating, so the user sees which
                // types will all receive the same values.
                if (foundConfigurations.Count > 1)
                {
                    _messenger.Send(new LogMessageWarning(
                        $"Multiple discovery configurations found with name '{discoveryName}'"));

                    Console.WriteLine("The following discovery configurations with the name '" + discoveryName + "' were found:");
                    foreach (var config in foundConfigurations)
                    {
                        Console.WriteLine($"  - {config.Name} ({config.DiscoveryType()})");
                    }

                    Console.WriteLine("All matching configurations will be updated with the same property values provided.");
                }

                // Update each found configuration
                foreach (var cliModel in foundConfigurations)
                {
                    // A failure in one configuration, for example from saving, is logged, and the
                    // next configuration is still updated.
                    try
                    {
                        Console.WriteLine($"Updating configuration '{cliModel.Name}' ({cliModel.DiscoveryType()})...");

                        // Parse and apply each property update
                        foreach (var property in properties)
                        {
                            // Splitting at the first '=' only keeps later '=' characters in the
                            // value: "Url=a=b" gives name "Url" and value "a=b".
                            var parts = property.Split('=', 2);
                            // A pair without '=' is skipped; the other pairs and the save still go
                            // ahead.
                            if (parts.Length != 2)
                            {
                                Console.WriteLine($"Error: Invalid property format '{property}'. Expected format is 'PropertyName=Value'");
                                continue;
                            }

                            // Trimming lets "Name = x" work. The name lookup that follows is
                            // case-sensitive, so "name" does not find "Name".
                            var propertyName = parts[0].Trim();
                            var propertyValue = parts[1].Trim();

                            // Find the property on the model
                            var propertyInfo = cliModel.GetType().GetProperty(propertyName,
                                System.Reflection.BindingFlags.Public |
                                System.Reflection.BindingFlags.Instance);

                            // Properties are looked up on the CLI model object itself, not on an
                            // inner model.
                            if (propertyInfo == null)
                            {
                                Console.WriteLine($"Error: Unknown property '{propertyName}' for configuration type '{cliModel.DiscoveryType()}'");
                                continue;
                            }

                            try
                            {
                                // Set the property value on the model
                                propertyInfo.SetValue(cliModel, propertyValue);
                                // The value is always assigned as a string, so a property of
                                // another type throws and is logged below instead of reported as
                                // updated.
                                Console.WriteLine($"  Updated property '{propertyName}'");
                            }
                            catch (Exception ex)
                            {
                                // Only this pair is abandoned; pairs given later are still
                                // applied, and a repeated name leaves the last value.
                                _messenger.Send(new LogMessageError($"Error updating property '{propertyName}'", ex));
                            }
                        }

                        // Save the updated discovery configuration
                        if (!await cliModel.SaveConfigurationAsync())
                        {
                            // A false result from saving skips the success message and moves on;
                            // no message for the failure is sent here.
                            continue;
                        }

                        _messenger.Send(new LogMessageInformation($"Successfully updated configuration '{cliModel.Name}'"));
                    }
                    catch (Exception ex)
                    {
                        _messenger.Send(new LogMessageError($"Error updating '{cliModel.Name}' ({cliModel.DiscoveryType()})", ex));
                    }
                }
            }
            catch (Exception ex)
            {
                // Reported under the configuration name the user typed, since no single
                // configuration is involved at this point.
                _messenger.Send(new LogMessageError($"Error editing discovery configuration {discoveryName}", ex));
            }
        }
    }
}
