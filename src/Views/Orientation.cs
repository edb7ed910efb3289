/*
 * Screen orientation, passed to IRSRContentView when it changes.
 */
namespace RapidServiceRequest.Views
{
    public enum Orientation
    {
        Portrait,
        Landscape
    }
}
