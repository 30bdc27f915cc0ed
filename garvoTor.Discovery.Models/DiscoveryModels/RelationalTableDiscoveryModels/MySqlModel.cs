/*
 * Describes a MySQL connection: server, database, authentication type, user and password, all
 * marked RequiredValidation. The Guid-only constructor gives empty strings and a null
 * LastExecutionTime, and Clone copies every value, password included, through the JSON
 * constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

public class MySqlModel : BaseDiscoveryModel
{
    /// <summary>
    /// This is the only authentication label defined here, and the Guid-only constructor doesn't
    /// apply it, so AuthenticationType starts empty.
    /// </summary>
    public static readonly string MySqlAuthentication = "MySQL Authentication";

    [JsonConstructor]
    public MySqlModel(Guid id, string name, string server, string database, string authenticationType, string user, string password, DateTime? lastExecutionTime)
        : base(id, name, lastExecutionTime)
    {
        Server = server;
        Database = database;
        AuthenticationType = authenticationType;
        User = user;
        Password = password;
    }

    public MySqlModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Server))]
    public string Server { get; set; }

    [RequiredValidation(nameof(Database))]
    public string Database { get; set; }

    [RequiredValidation(nameof(AuthenticationType))]
    public string AuthenticationType { get; set; }

    [RequiredValidation(nameof(User))]
    public string User { get; set; }

    /// <summary>
    /// JsonIgnore leaves the password out of serialized output; Clone still carries it over.
    /// </summary>
    [RequiredValidation(nameof(Password))]
    [JsonIgnore]
    public string Password { get; set; }

    public override object Clone()
    {
        return new MySqlModel(Id, Name, Server, Database, AuthenticationType, User, Password, LastExecutionTime);
    }
}
