/*
 * Wraps a discovery model together with the event that happened to it, and builds readable text
 * from the model's Name for four of the six events.
 */
using garvoTor.Discovery.Models.DiscoveryModels;

namespace garvoTor.Discovery.Messaging
{
    public class ModelMessage<T> : IModelMessage<T>, IMessage
        where T : IDiscoveryModel
    {
        public ModelMessage(IDiscoveryModel model, ModelEvent modelEvent)
        {
            // The cast throws InvalidCastException when the model is not a T, so callers must pass
            // a model matching the type argument.
            Model = (T)model;
            Event = modelEvent;
            // Starts empty so that LastExecutionTimeUpdated and Refreshed, which reach the default
            // case, leave Message as an empty string.
            Message = string.Empty;

            switch (modelEvent)
            {
                case ModelEvent.Added:
                    // For example, a model named Scan gives "Scan has been added successfully."
                    Message = $"{model.Name} has been added successfully.";
                    break;
                case ModelEvent.Cancelled:
                    Message = $"{model.Name} has been cancelled.";
                    break;
                case ModelEvent.Deleted:
                    Message = $"{model.Name} has been deleted successfully.";
                    break;
                case ModelEvent.Updated:
                    Message = $"{model.Name} has been updated successfully.";
                    break;
                default:
                    break;
            }
        }

        public T Model { get; init; }
        public string Message { get; set; }
        public ModelEvent Event { get; init; }
    }
}
