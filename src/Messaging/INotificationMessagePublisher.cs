namespace TELTATRO.WebInfrastructure.Messaging;

/// <summary>
///     A generic interface for publishing messages.
/// </summary>
/// <typeparam name="TMessage">The type of message for the target</typeparam>
public interface INotificationMessagePublisher<in TMessage> where TMessage : class, new()
{
    /// <summary>
    ///     Publishes a message.
    /// </summary>
    /// <param name="message">The message to publish.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task Publish(TMessage message);
}
