/*
 * Keeps static service base addresses on the app class and builds a background view: a grid
 * holding a fill-cropped image with a translucent blue frame over it.
 */
using Xamarin.Forms;

namespace RapidServiceRequest
{
    public partial class RSRApp : Application
    {
        public static string ApiBaseUrl = "https://service-api.example/api/";
        public static string ApiBaseUrlUiSettings = "https://service-api.example/";
        public static string BlobBaseUrl = "https://blob-api.example/api/";

        /// <summary>
        /// An expression-bodied property, so each read creates a new DataTemplate.
        /// </summary>
        private static DataTemplate BackgroundTemplate => new DataTemplate(() =>
        {
            var background = new Grid
            {
                StyleId = "Background",
                HorizontalOptions = LayoutOptions.Fill
            };

            background.Children.Add(new Image
            {
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromFile("auth_background.png")
            });

            // Added after the image in the same grid cell, so it draws on top; alpha 221 of 255
            // lets the image show faintly through.
            background.Children.Add(new Frame
            {
                BackgroundColor = Color.FromRgba(3, 102, 203, 221),
                CornerRadius = 0f
            });

            return background;
        });
    }
}
