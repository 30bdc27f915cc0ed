/*
 * Describes a Snowflake connection: database, authentication type, user, password, account and
 * schema, all marked RequiredValidation, plus an optional role and warehouse. The Guid-only
 * constructor empties every string, so AuthenticationType starts blank. Clone copies all values,
 * the password included, through the JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

public class SnowflakeModel : BaseDiscoveryModel
{
    /// <summary>
    /// nameof makes each value equal to its own field name, for example "PasswordAuthentication",
    /// unlike the spaced labels in the other relational models.
    /// </summary>
    public static readonly string PasswordAuthentication = nameof(PasswordAuthentication);
    public static readonly string SSOAuthentication = nameof(SSOAuthentication);

    [JsonConstructor]
    public SnowflakeModel(Guid id,
                          string name,
                          string database,
                          string authenticationType,
                          string user,
                          string password,
                          string account,
                          string schema,
                          string role,
                          string warehouse,
                          DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        Database = database;
        AuthenticationType = authenticationType;
        User = user;
        Password = password;
        Account = account;
        Schema = schema;
        Role = role;
        Warehouse = warehouse;
    }

    public SnowflakeModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Database))]
    public string Database { get; set; }

    [RequiredValidation(nameof(AuthenticationType))]
    public string AuthenticationType { get; set; }

    [RequiredValidation(nameof(User))]
    public string User { get; set; }

    /// <summary>
    /// The password is JsonIgnore, so it is omitted when the model is serialized.
    /// </summary>
    [RequiredValidation(nameof(Password))]
    [JsonIgnore]
    public string Password { get; set; }

    [RequiredValidation(nameof(Account))]
    public string Account { get; set; }

    [RequiredValidation(nameof(Schema))]
    public string Schema { get; set; }

    /// <summary>
    /// Role and Warehouse carry no validation attribute, so nothing here requires them and they may
    /// stay empty.
    /// </summary>
    public string Role { get; set; }

    public string Warehouse { get; set; }

    public override object Clone()
    {
        return new SnowflakeModel(Id, Name, Database, AuthenticationType, User, Password,
            Account, Schema, Role, Warehouse, LastExecutionTime);
    }
}
