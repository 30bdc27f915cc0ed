/*
 * Describes a SQL Server connection: server, database, authentication type and schema are marked
 * RequiredValidation, while user and password are not. The Guid-only constructor empties every
 * string and leaves LastExecutionTime null. Clone copies every value through the JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

public class SqlServerModel : BaseDiscoveryModel
{
    /// <summary>
    /// These are display labels for AuthenticationType; the text of
    /// ActiveDirectoryInteractiveAuthentication differs from its name, so compare against the
    /// fields. The Guid-only constructor applies none of them.
    /// </summary>
    public static readonly string SqlServerAuthentication = "SQL Server Authentication";
    public static readonly string WindowsAuthentication = "Windows Authentication";
    public static readonly string ActiveDirectoryInteractiveAuthentication = "Microsoft Entra - MFA";

    [JsonConstructor]
    public SqlServerModel(Guid id, string name, string server, string database, string authenticationType,
        string user, string password, string schema, DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        Server = server;
        Database = database;
        AuthenticationType = authenticationType;
        User = user;
        Password = password;
        Schema = schema;
    }

    public SqlServerModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Server))]
    public string Server { get; set; }

    [RequiredValidation(nameof(Database))]
    public string Database { get; set; }

    [RequiredValidation(nameof(AuthenticationType))]
    public string AuthenticationType { get; set; }

    /// <summary>
    /// User and Password have no validation attribute, unlike in the other relational models, so
    /// they may be empty whatever AuthenticationType holds; Password is still JsonIgnore.
    /// </summary>
    public string User { get; set; }

    [JsonIgnore]
    public string Password { get; set; }

    [RequiredValidation(nameof(Schema))]
    public string Schema { get; set; }

    public override object Clone()
    {
        return new SqlServerModel(Id, Name, Server, Database, AuthenticationType, User, Password, Schema, LastExecutionTime);
    }
}
