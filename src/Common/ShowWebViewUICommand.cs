/*
 * UI command with a caller-chosen type that carries the path, title and icon strings for a web
 * view, all set by the constructor.
 */
namespace RapidServiceRequest.Common {
    public class ShowWebViewUICommand : UICommand {
        public string Path { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }

        public ShowWebViewUICommand( UICommandType commandType, string path, string title, string icon ) :
            base( commandType ) {
            this.Path = path;
            this.Title = title;
            this.Icon = icon;
        }
    }
}
