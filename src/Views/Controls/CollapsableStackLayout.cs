/*
 * Stack layout whose child additions and removals do not trigger a relayout on their own;
 * Invalidate requests one explicitly.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class CollapsableStackLayout : StackLayout
    {
        protected override bool ShouldInvalidateOnChildAdded(View child)
        {
            return false;
        }
        protected override bool ShouldInvalidateOnChildRemoved(View child)
        {
            return false;
        }

        /// <summary>
        /// Call after changing children, or the arrangement may not reflect them.
        /// </summary>
        public void Invalidate()
        {
            base.InvalidateLayout();
        }
    }
}
