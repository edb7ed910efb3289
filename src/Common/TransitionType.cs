/*
 * Page transition styles; None is -1, so Default takes zero.
 */
namespace RapidServiceRequest.Common
{
    public enum TransitionType
    {
        None = -1,
        Default, Fade, Flip, Scale, SlideFromLeft, SlideFromRight, SlideFromTop, SlideFromBottom
    }
}
