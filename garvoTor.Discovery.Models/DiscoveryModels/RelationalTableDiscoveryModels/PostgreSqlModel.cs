/*
 * Describes a PostgreSQL connection: server, database, authentication type, user, password and
 * schema, all marked RequiredValidation. The JSON constructor takes every value, and Clone passes
 * each one back through it. Only the password is JsonIgnore.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

public class PostgreSqlModel : BaseDiscoveryModel
{
    public static readonly string PasswordAuthentication = "Password Authentication";

    [JsonConstructor]
    public PostgreSqlModel(Guid id,
                           string name,
                           string server,
                           string database,
                           string authenticationType,
                           string user,
                           string password,
                           string schema,
                           DateTime? lastExecutionTime)
        : base(id, name, lastExecutionTime)
    {
        Server = server;
        Database = database;
        AuthenticationType = authenticationType;
        User = user;
        Password = password;
        Schema = schema;
    }

    /// <summary>
    /// Unlike the sibling models, this constructor preselects PasswordAuthentication, so a new
    /// model starts with AuthenticationType "Password Authentication" while every other string is
    /// empty.
    /// </summary>
    public PostgreSqlModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, PasswordAuthentication, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Server))]
    public string Server { get; set; }

    [RequiredValidation(nameof(Database))]
    public string Database { get; set; }

    [RequiredValidation(nameof(AuthenticationType))]
    public string AuthenticationType { get; set; }

    [RequiredValidation(nameof(User))]
    public string User { get; set; }

    /// <summary>
    /// JsonIgnore keeps the password out of serialized output, though Clone still copies it.
    /// </summary>
    [RequiredValidation(nameof(Password))]
    [JsonIgnore]
    public string Password { get; set; }

    [RequiredValidation(nameof(Schema))]
    public string Schema { get; set; }

    public override object Clone()
    {
        // The argument order must match the JSON constructor, with schema last before
        // LastExecutionTime.
        return new PostgreSqlModel(Id, Name, Server, Database, AuthenticationType, User, Password, Schema, LastExecutionTime);
    }
}
