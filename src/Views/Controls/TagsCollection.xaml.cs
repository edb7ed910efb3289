/*
 * Makes a FlexLayout hide itself whenever none of its children is visible. The constructor
 * subscribes to the layout's child-added and child-removed events. Each added child is watched for
 * visibility changes. Every add, remove or watched change re-evaluates the layout's own IsVisible.
 */
using System.Linq;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class TagsCollection : FlexLayout
    {
        public TagsCollection()
        {
            base.ChildAdded += ChildAddedEventHandler;
            base.ChildRemoved += ChildRemovedEventHandler;
        }

        private void ChildAddedEventHandler(object sender, ElementEventArgs args)
        {
            // Watch the new child so that toggling its visibility later re-evaluates this layout,
            // not just the add itself.
            args.Element.PropertyChanged  += ChildProperyChanged;

            UpdateByChildren();
        }

        private void ChildRemovedEventHandler(object sender, ElementEventArgs args)
        {
            // Unhook before re-evaluating so a detached child can no longer change this layout's
            // visibility.
            args.Element.PropertyChanged -= ChildProperyChanged;

            UpdateByChildren();
        }

        private void ChildProperyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if(args.PropertyName == nameof(base.IsVisible))
            {
                UpdateByChildren();
            }
        }

        private void UpdateByChildren()
        {
            // With no children Any is false, so an empty layout is hidden; three children with one
            // visible leaves it shown.
            base.IsVisible = base.Children.Any(p => p.IsVisible);
        }
    }
}
