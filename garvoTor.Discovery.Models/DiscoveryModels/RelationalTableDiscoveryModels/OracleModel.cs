/*
 * Describes an Oracle connection: user, password, server, database, schema, privilege type and
 * authentication type, all marked RequiredValidation. The static strings give the display labels
 * for the last two choices. The Guid-only constructor empties every string and leaves
 * LastExecutionTime null. Clone copies everything, including the password, through the JSON
 * constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

public class OracleModel : BaseDiscoveryModel
{
    /// <summary>
    /// The text differs from the field names; for example, PasswordAuthentication holds "Local
    /// Authentication". Compare against these fields rather than retyping literals. The Guid-only
    /// constructor sets neither AuthenticationType nor PrivilegeType.
    /// </summary>
    public static readonly string PasswordAuthentication = "Local Authentication";
    public static readonly string SSOAuthentication = "NTS Authentication";
    public static readonly string UserPrivilegeType = "User Privilege Type";
    public static readonly string DbaPrivilegeType = "DBA Privilege Type";

    /// <summary>
    /// userId and password come right after name, before server, unlike the other relational
    /// models; Clone mirrors this order.
    /// </summary>
    [JsonConstructor]
    public OracleModel(Guid id,
                      string name,
                      string userId,
                      string password,
                      string server,
                      string database,
                      string schema,
                      string privilegeType,
                      string authenticationType,
                      DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        UserId = userId;
        Password = password;
        Server = server;
        Database = database;
        Schema = schema;
        PrivilegeType = privilegeType;
        AuthenticationType = authenticationType;
    }

    public OracleModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(UserId))]
    public string UserId { get; set; }

    [RequiredValidation(nameof(Password))]
    [JsonIgnore]
    public string Password { get; set; }

    [RequiredValidation(nameof(Server))]
    public string Server { get; set; }

    [RequiredValidation(nameof(Database))]
    public string Database { get; set; }

    [RequiredValidation(nameof(Schema))]
    public string Schema { get; set; }

    [RequiredValidation(nameof(PrivilegeType))]
    public string PrivilegeType { get; set; }

    [RequiredValidation(nameof(AuthenticationType))]
    public string AuthenticationType { get; set; }

    public override object Clone()
    {
        return new OracleModel(Id, Name, UserId, Password, Server, Database, Schema, PrivilegeType,
            AuthenticationType, LastExecutionTime);
    }
}
