namespace garvoTor.Discovery.CLI.CliModels;

/// <summary>
/// Defines a factory interface for creating CLI model instances from application model objects.
/// </summary>
/// <remarks>Implementations of this interface are responsible for converting application-level models into
/// CLI-specific models, supporting both single and collection-based conversions. This abstraction enables flexible and
/// testable mapping logic for command-line interfaces.</remarks>
/// <typeparam name="TCliModel">The CLI model type produced by the factory.</typeparam>
/// <typeparam name="TModel">The application model type to be converted into a CLI model.</typeparam>
public interface ICliModelFactory<out TCliModel, in TModel> where TCliModel : class
{
    /// <summary>
    /// Maps one application model to one CLI model; TCliModel is covariant and TModel
    /// contravariant, which restricts them to output and input positions.
    /// </summary>
    TCliModel Create(TModel model);
    /// <summary>
    /// Collection form of Create, producing CLI models from many application models.
    /// </summary>
    IEnumerable<TCliModel> Create(IEnumerable<TModel> models);
}
