/*
 * UICommand of type ShowTab carrying optional data; the data constructor chains to the
 * parameterless one.
 */
namespace RapidServiceRequest.Common
{
    public class ShowTabCommand : UICommand
    {
        public object Data { get; set; }

        public ShowTabCommand():base(UICommandType.ShowTab)
        {

        }

        public ShowTabCommand(object data):this()
        {
            Data = data;
        }
    }
}
