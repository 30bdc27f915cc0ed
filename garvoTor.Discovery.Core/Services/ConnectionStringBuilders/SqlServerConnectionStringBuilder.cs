/*
 * Builds a SQL Server connection string from server and database plus settings for the chosen
 * authentication type.
 */
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

namespace garvoTor.Discovery.Core.Services.ConnectionStringBuilders;

public class SqlServerConnectionStringBuilder : IConnectionStringBuilder<SqlServerModel>
{
    public string BuildConnectionString(SqlServerModel model)
    {
        var connectionString = $"Server={model.Server};Database={model.Database};";

        // Windows and SQL Server logins turn encryption off, while Active Directory Interactive
        // requires encryption and a valid server certificate. An unrecognised type adds nothing,
        // leaving only server and database.
        if (model.AuthenticationType == SqlServerModel.WindowsAuthentication)
        {
            connectionString += "Integrated Security=true;Encrypt=False;";
        }
        else if (model.AuthenticationType == SqlServerModel.SqlServerAuthentication)
        {
            connectionString += $"User Id={model.User};Password={model.Password};Encrypt=False;";
        }
        else if (model.AuthenticationType == SqlServerModel.ActiveDirectoryInteractiveAuthentication)
        {
            connectionString += "Authentication=Active Directory Interactive;" +
                                "Encrypt=True;" +
                                "TrustServerCertificate=False;";
        }

        return connectionString;
    }
}
