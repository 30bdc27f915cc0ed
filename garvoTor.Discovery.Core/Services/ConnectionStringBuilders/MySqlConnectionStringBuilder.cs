/*
 * Builds a MySqlConnector connection string from a MySqlModel, taking an optional port from the
 * server field.
 */
using System.Data.Common;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using MySqlConnector;

namespace garvoTor.Discovery.Core.Services.ConnectionStringBuilders;

public class MySqlConnectionStringBuilder : IConnectionStringBuilder<MySqlModel>
{
    public string BuildConnectionString(MySqlModel model)
    {
        var builder = new MySqlConnector.MySqlConnectionStringBuilder();

        // "db.local:3307" gives Server "db.local" and Port 3307; with no colon the builder keeps
        // its default port. A non-numeric port makes uint.Parse throw.
        if (model.Server.Contains(':'))
        {
            builder.Server = model.Server.Split(':')[0];
            builder.Port = uint.Parse(model.Server.Split(':')[1]);
        }
        else
        {
            builder.Server = model.Server;
        }

        builder.UserID = model.User;
        builder.Password = model.Password;
        builder.Database = model.Database;

        return builder.ConnectionString;
    }
}
