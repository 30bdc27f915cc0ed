/*
 * Registers the discovery services in the dependency-injection container and configures the named
 * HTTP clients used to reach the Garvotor API. AddDiscoveryCore adds storage, settings, database,
 * messaging, authentication and per-source discovery services, keyed by model type.
 * AddGarvotorHttpClients builds a resilience pipeline on the API client of two nested retries: a
 * general one for transport and non-success failures, and an inner one that handles 401 by
 * clearing the cached credentials. Call AddDiscoveryCore first, because the API client's handler
 * and retry callback resolve services it registers.
 */
using garvoTor.Discovery.Common.Helpers;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Database;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryFileSchemas;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

using System;

using Microsoft.Extensions.DependencyInjection;
using Polly;

namespace garvoTor.Discovery.Common.Extensions
{

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddDiscoveryCore(this IServiceCollection services)
        {
            // IConnectionStringBuilder<T> and IService<T> are closed over each model type, so a
            // caller picks the implementation by asking for the model's interface, for example
            // IService<SqlServerModel>. The IService registrations are transient, so each
            // resolution gets a new instance.
            services.AddSingleton<IDiscoveryStorageAdapterFactory, DiscoveryStorageAdapterFactory>()
                .AddSingleton<IFileStorageFactory, FileStorageFactory>()
                .AddSingleton<IFileSystem, FileSystemAdapter>()
                .AddSingleton<IJsonSchemaLoader, JsonSchemaLoader>()
                .AddSingleton<IMessenger, WeakReferenceMessengerAdapter>()
                .AddSingleton<SettingsManager>()
                .AddSingleton<DatabaseContext>()
                .AddSingleton<IDatabaseContext>(provider => provider.GetRequiredService<DatabaseContext>())
                .AddSingleton<IAuthenticationCacheService, AuthenticationCacheService>()
                .AddTransient<AuthenticationDelegatingHandler>()
                .AddSingleton<IGarvotorApiClient, GarvotorApiClient>()
                .AddScoped(typeof(IRepository<>), typeof(ApplicationDbRepository<>))
                .AddSingleton<IConnectionStringBuilder<SqlServerModel>, SqlServerConnectionStringBuilder>()
                .AddSingleton<IConnectionStringBuilder<SnowflakeModel>, SnowflakeConnectionStringBuilder>()
                .AddSingleton<IConnectionStringBuilder<MySqlModel>, MySqlConnectionStringBuilder>()
                .AddSingleton<IConnectionStringBuilder<PostgreSqlModel>, PostgreSqlConnectionStringBuilder>()
                .AddSingleton<IConnectionStringBuilder<OracleModel>, OracleConnectionStringBuilder>()
                .AddTransient<IService<CsvDirectoryModel>, CsvDirectoryService>()
                .AddTransient<IService<SqlServerModel>, SqlServerService>()
                .AddTransient<IService<DeltaParquetFolderModel>, DeltaParquetFolderService>()
                .AddTransient<IService<DeltaParquetFolderAzureModel>, DeltaParquetFolderAzureService>()
                .AddTransient<IService<SnowflakeModel>, SnowflakeService>()
                .AddTransient<IService<MySqlModel>, MySqlService>()
                .AddTransient<IService<PostgreSqlModel>, PostgreSqlService>()
                .AddTransient<IService<OracleModel>, OracleService>()
                .AddTransient<IService<CsvAzureModel>, CsvAzureService>()
                .AddTransient<IService<DeltaParquetAwsModel>, DeltaParquetAwsService>()
                .AddTransient<IService<CsvAwsModel>, CsvAwsService>()
                .AddTransient<IService<JsonDirectoryModel>, JsonDirectoryService>()
                .AddTransient<IService<UnityCatalogModel>, UnityCatalogService>()
                .AddTransient<IService<ParquetOneLakeModel>, ParquetOneLakeService>()
                .AddTransient<IDiscoveryFileGenerator, DiscoveryFileGeneratorV1>()
                .AddTransient<IDiscoveryFileSchema, XDiscoveryFileSchemaV0>()
                .AddSingleton<PrerequisitesHelper>();
            // The same collection is returned so the registration calls can be chained.
            return services;
        }

        /// <summary>
        /// Registers named HttpClient configurations for the Garvotor API and authentication endpoints,
        /// including a standard resilience pipeline (retry with exponential backoff) on the API client.
        /// Requires AddDiscoveryCore() so that AuthenticationDelegatingHandler is resolvable.
        /// </summary>
        public static IServiceCollection AddGarvotorHttpClients(this IServiceCollection services)
        {
            // The auth client gets only the default configuration, with neither the resilience
            // handler nor AuthenticationDelegatingHandler attached.
            services.AddHttpClient("GarvotorAuth");

            // Strategies added to the builder first sit outermost. The general retry therefore
            // wraps the token-refresh retry, and each outer attempt can run the inner one in full.
            services.AddHttpClient("GarvotorApi")
                .AddResilienceHandler("GarvotorResilience", (builder, context) =>
                {
                    // Only an HttpRequestException counts as a transport failure. Any other
                    // exception has no Result, so it matches no response pattern, falls to the
                    // default arm and is not retried. A 304 is retried like any non-2xx status
                    // unless the request carries CheckExistingKey set to true.
                    // HttpRetryStrategyOptions backs off exponentially, so the three waits grow
                    // from the 2 second base to about 2, 4 and 8 seconds, varied by jitter.
                    builder.AddRetry(new Microsoft.Extensions.Http.Resilience.HttpRetryStrategyOptions
                    {
                        ShouldHandle = args => args.Outcome switch
                        {
                            // Transport errors always retry
                            { Exception: System.Net.Http.HttpRequestException } => Polly.PredicateResult.True(),
                            // 401 is never retried here; the token refresh retry below handles it
                            { Result.StatusCode: System.Net.HttpStatusCode.Unauthorized }
                                => Polly.PredicateResult.False(),
                            // 304 with CheckExistingKey: do not retry
                            { Result.StatusCode: System.Net.HttpStatusCode.NotModified }
                                when args.Outcome.Result?.RequestMessage?.Options.TryGetValue(
                                         GarvotorHttpRequestOptions.CheckExistingKey,
                                         out bool checkExistingEtag) == true && checkExistingEtag
                                => Polly.PredicateResult.False(),
                            { Result: { IsSuccessStatusCode: false } } => Polly.PredicateResult.True(),
                            _ => Polly.PredicateResult.False()
                        },
                        MaxRetryAttempts = 3,
                        Delay = TimeSpan.FromSeconds(2),
                        UseJitter = true
                    });
                    // TokenRefreshRetry: handles 401 retries by clearing the cached token before each retry.
                    // Outer builder.AddRetry above returns False for 401, so retries here exclusively.
                    var tokenRefreshRetryOptions = new Microsoft.Extensions.Http.Resilience.HttpRetryStrategyOptions
                    {
                        ShouldHandle = args => args.Outcome.Result is { StatusCode: System.Net.HttpStatusCode.Unauthorized }
                            ? Polly.PredicateResult.True()
                            : Polly.PredicateResult.False(),
                        MaxRetryAttempts = 2,
                        Delay = TimeSpan.FromSeconds(1),
                        OnRetry = async _ =>
                        {
                            // IAuthenticationCacheService is a singleton, so this clears the same
                            // cache the rest of the application uses before the next 401 attempt
                            // is sent.
                            context.ServiceProvider.GetRequiredService<IAuthenticationCacheService>().ClearCache();
                            // OnRetry must return a ValueTask. Awaiting a completed task satisfies
                            // the async signature without waiting.
                            await System.Threading.Tasks.Task.CompletedTask;
                        }
                    };
                    // Being inner, this retry turns one outer attempt into at most three requests
                    // when the API keeps answering 401. The waits start at 1 second. If the last
                    // answer is still 401, the outer retry declines it and the 401 reaches the
                    // caller.
                    builder.AddRetry(tokenRefreshRetryOptions);
                });
            // Added after the resilience handler, so it sits inside it and sets the token again on
            // every retry.
            services.AddHttpClient("GarvotorApi").AddHttpMessageHandler<AuthenticationDelegatingHandler>();

            // Returning the collection keeps the call chainable after AddDiscoveryCore.
            return services;
        }
    }

}
