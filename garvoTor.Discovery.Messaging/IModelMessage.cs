/*
 * Exposes a model instance that can be set only during object initialization.
 */
namespace garvoTor.Discovery.Messaging
{
    public interface IModelMessage<TModel>
    {
        TModel Model { get; init; }
    }
}
