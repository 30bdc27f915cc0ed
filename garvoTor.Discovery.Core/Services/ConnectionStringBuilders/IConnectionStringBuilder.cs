/*
 * Builds a connection string from a model; contravariant, so base-type builders also fit.
 */
namespace garvoTor.Discovery.Core.Services.ConnectionStringBuilders;

public interface IConnectionStringBuilder<in TModel>
{
    string BuildConnectionString(TModel model);
}
