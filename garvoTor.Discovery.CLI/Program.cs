/*
 * Builds the service container, runs the start-up steps in a fixed order, then parses the
 * arguments and runs the chosen command. Factory types are found by reflection and registered
 * under each closed ICliModelFactory interface they implement. Prerequisites, user settings, the
 * database and the update check are all handled before the main CLI model is loaded, and that one
 * model instance is handed to every command.
 */
using System.CommandLine;
using garvoTor.Discovery.CLI.CliModels;
using garvoTor.Discovery.CLI.Commands;
using garvoTor.Discovery.CLI.Helpers;
using garvoTor.Discovery.Common.Extensions;
using garvoTor.Discovery.Common.Helpers;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Database;
using garvoTor.Discovery.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

var services = new ServiceCollection()
    .AddDiscoveryCore()
    .AddGarvotorHttpClients()
    .AddLogging(logging => logging.AddConsole());
// Any non-interface type in this assembly whose name ends in CliModelFactory is scanned, and a
// type implementing several closed ICliModelFactory forms is registered once for each.
foreach (var factoryType in typeof(MainCliModelFactory).Assembly.GetTypes().Where(type => type.Name.EndsWith("CliModelFactory") && !type.IsInterface))
{
    foreach (var factoryInterface in factoryType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICliModelFactory<,>)))
    {
        services.AddSingleton(factoryInterface, factoryType);
    }
}
services.AddSingleton<MainCliModelFactory>()
    .AddSingleton<IMainCliModel>(provider => provider.GetRequiredService<MainCliModelFactory>().CachedInstance)
    .AddSingleton<IDiscoveryHandler, DiscoveryHandler>()
    .AddSingleton<ApplicationUpdateHelper>();

// await using disposes the provider, with its singletons, when the program returns.
await using var provider = services.BuildServiceProvider();

provider.GetRequiredService<PrerequisitesHelper>().SetupPrerequisites();
provider.GetRequiredService<SettingsManager>().InitializeUserSettingsConfiguration();
await provider.GetRequiredService<DatabaseContext>().InitializeAsync();
await provider.GetRequiredService<ApplicationUpdateHelper>().CheckAndUpdateApplicationAsync();
IMainCliModel mainCliModel = await provider.GetRequiredService<MainCliModelFactory>().GetMainCliModelAsync();

var discoveryHandler = provider.GetRequiredService<IDiscoveryHandler>();
var messenger = provider.GetRequiredService<IMessenger>();
var rootCommand = new RootCommand("garvoTor Discovery CLI: reads the structure of data sources and writes discovery files")
{
    new CreateCommand(mainCliModel, messenger),
    new CreateAndDiscoverCommand(mainCliModel, discoveryHandler, messenger),
    new DeleteCommand(mainCliModel, messenger),
    new DiscoverCommand(mainCliModel, discoveryHandler, messenger),
    new EditCommand(mainCliModel, messenger),
    new InspectCommand(mainCliModel, messenger)
};

// The invoked command's result becomes the process exit code.
return await rootCommand.Parse(args).InvokeAsync();
