/*
 * Builds an Oracle connection string from server, database and credentials, with a 15-second
 * timeout and load balancing and HA events off.
 */
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using Oracle.ManagedDataAccess.Client;

namespace garvoTor.Discovery.Core.Services.ConnectionStringBuilders;

public class OracleConnectionStringBuilder : IConnectionStringBuilder<OracleModel>
{
    public string BuildConnectionString(OracleModel model)
    {
        var connectionString =
            $"User Id={model.UserId};" +
            $"Password={model.Password};" +
            $"Data Source={model.Server}/{model.Database};" +
            "Connection Timeout=15;" +
            "Load Balancing=false;" +
            "HA Events=false;";
            
        // Only the DBA privilege type adds SYSDBA; any other type connects without it.
        if(model.PrivilegeType.Equals(OracleModel.DbaPrivilegeType))
            connectionString += "DBA Privilege=SYSDBA;";

        // OracleConfiguration settings are static, so choosing SSO here changes name resolution
        // and authentication for every later Oracle connection in the process, and nothing here
        // resets them.
        if (model.AuthenticationType.Equals(OracleModel.SSOAuthentication))
        {
            OracleConfiguration.SqlNetAuthenticationServices = "(NTS)";
            OracleConfiguration.NamesDirectoryPath = "(LDAP, EZCONNECT)";
        }

        return connectionString;
    }
}
