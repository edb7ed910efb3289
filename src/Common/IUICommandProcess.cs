/*
 * Contract for handling a UICommand raised by a sender.
 */
namespace RapidServiceRequest.Common
{
    public interface IUICommandProcess
    {
        void ProcessCommand(object sender, UICommand command);
    }
}
