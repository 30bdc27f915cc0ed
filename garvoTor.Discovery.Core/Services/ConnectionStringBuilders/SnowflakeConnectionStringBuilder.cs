/*
 * Builds a Snowflake connection string tagged with the application name and limited to a pool of
 * exactly one connection. SSO uses the external browser authenticator and leaves out user and
 * password, while any other type sends both.
 */
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

namespace garvoTor.Discovery.Core.Services.ConnectionStringBuilders;

public class SnowflakeConnectionStringBuilder : IConnectionStringBuilder<SnowflakeModel>
{
    public string BuildConnectionString(SnowflakeModel model)
    {
        string connectionString;
        
        if (model.AuthenticationType.Equals(SnowflakeModel.SSOAuthentication))
        {
            connectionString =
                $"application=garvoTorDiscovery;account={model.Account};" +
                $"authenticator=externalbrowser;db={model.Database};" +
                $"ChangedSession=OriginalPool;MinPoolSize=1;MaxPoolSize=1";
        }
        else
        {
            connectionString =
                $"application=garvoTorDiscovery;account={model.Account};user={model.User};" +
                $"password={model.Password};db={model.Database};ChangedSession=OriginalPool;" +
                $"MinPoolSize=1;MaxPoolSize=1";
        }

        // The base strings end without a semicolon, so role and warehouse each add their own
        // separator, and they are added only when they hold non-blank text.
        if (!string.IsNullOrWhiteSpace(model.Role))
        {
            connectionString += ";role=" + model.Role;
        }
        
        if (!string.IsNullOrWhiteSpace(model.Warehouse))
        {
            connectionString += ";warehouse=" + model.Warehouse;
        }
        
        return connectionString;
    }
}
