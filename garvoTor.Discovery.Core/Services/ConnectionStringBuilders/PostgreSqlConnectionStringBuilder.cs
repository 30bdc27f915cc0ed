/*
 * Builds a PostgreSQL connection string from host and database, adding credentials only for
 * password authentication.
 */
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

namespace garvoTor.Discovery.Core.Services.ConnectionStringBuilders;

public class PostgreSqlConnectionStringBuilder : IConnectionStringBuilder<PostgreSqlModel>
{
    public string BuildConnectionString(PostgreSqlModel model)
    {
        var connectionString = $"Host={model.Server};Database={model.Database};";

        // Any other authentication type produces a string with no user name or password.
        if (model.AuthenticationType == PostgreSqlModel.PasswordAuthentication)
        {
            connectionString += $"Username={model.User};Password={model.Password};";
        }

        return connectionString;
    }
}
