/*
 * Tracks screen history per UIViewContextArea. UIViewContextManager keeps one UIViewContext for
 * each area, a list used as a stack with its top at the end, and records which area is active. An
 * area must be set up by InitializeContextArea before it is active for pushes, pops or peeks,
 * because those members look it up with the throwing Get. Switching areas records the previously
 * active area as the new one's caller, which GetCallerPeekElementForActiveContextArea uses to go
 * back. UIStack is a separate list-backed stack of screen views whose TryPop and TryPeek return
 * null when empty.
 */
namespace RapidServiceRequest.Common
{
    using RapidServiceRequest.Views;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class UIStack : List<RSRScreenContentView>
    {
        public void Push(RSRScreenContentView element)
        {
            Add(element);
        }

        public RSRScreenContentView TryPop()
        {
            if(Count == 0)
            {
                return null;
            }
            var item = this[Count - 1];
            RemoveAt(Count - 1);
            return item;
        }

        public RSRScreenContentView TryPeek()
        {
            if(Count == 0)
            {
                return null;
            }
            return this[Count - 1];
        }
    }

    public class UIViewContextManager {
        private readonly Dictionary<UIViewContextArea, UIViewContext> internalDict = new Dictionary<UIViewContextArea, UIViewContext>();
        private UIViewContextArea activeContextArea = UIViewContextArea.Unknown;

        /// <summary>
        /// Switches to an area that already has history and returns its top element. It returns
        /// false without switching when the area is already active or holds no elements, and
        /// element is null in both cases.
        /// </summary>
        public bool ChangeContextArea( UIViewContextArea contextArea, out UIViewContextElement element ) {
            if( this.activeContextArea == contextArea ) {
                element = null;
                return false;
            }

            var ctx = this.Get( contextArea, false );
            if( ctx == null ) {
                element = null;
                return false;
            }

            element = ctx.TryPeek();
            if( element != null ) {
                // Overwritten on every switch, so going back to the caller follows only the latest
                // switch.
                ctx.CallerContextArea = this.activeContextArea;
                this.activeContextArea = contextArea;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the area's context if absent, resets it to this element and activates it.
        /// Re-initializing the active area makes that area its own caller.
        /// </summary>
        public void InitializeContextArea( UIViewContextArea contextArea, UIViewContextElement element ) {
            var ctx = this.Get( contextArea, false );
            ctx.Initialize( this.activeContextArea, element );
            this.activeContextArea = contextArea;

            // Needed because Get with throwIfNotExists false returns a new context without storing
            // it.
            this.Set( this.activeContextArea, ctx );
        }

        public void PushToActiveContextArea( UIViewContextElement element ) {
            // Throws if the active area, which starts as Unknown, was never initialized.
            var stack = this.Get( this.activeContextArea );
            stack.Push( element );
            this.Set( this.activeContextArea, stack );
        }

        public void RepeekOrPushToActiveContextArea( UIViewContextElement element )
        {
            RepeekOrPushInternal(element, false);
        }

        public void RepeekOrPushWithPopToActiveContextArea(UIViewContextElement element)
        {
            RepeekOrPushInternal(element, true);
        }

        /// <summary>
        /// Looks for an element with the same View, compared with ==. If found, that element and
        /// everything above it are removed, it takes the new Command and is pushed back, so history
        /// unwinds to that screen: [A, B, C] with B gives [A, B], and with popPrevious the element
        /// below also goes, giving [B]. If not found, popPrevious replaces the top, so [A, B] with
        /// D gives [A, D]; otherwise D is appended.
        /// </summary>
        private void RepeekOrPushInternal( UIViewContextElement element, bool popPrevious = false )
        {
            var stack = this.Get( this.activeContextArea );

            var el = stack.FirstOrDefault(p => p.View == element.View);
            if(el != null)
            {
                var idx = stack.IndexOf(el);
                if(popPrevious && idx > 0)
                {
                    idx--;
                }
                stack.RemoveRange(idx, stack.Count - idx);
                el.FillByRepeek(element);
            }
            else
            {
                el = element;
                if (popPrevious)
                {
                    stack.TryPop();
                }
            }
            PushToActiveContextArea(el);
        }

        public UIViewContextElement TryPopFromActiveContextArea() {
            var stack = this.Get( this.activeContextArea );
            return stack.TryPop();
        }

        public UIViewContextElement TryPeekFromActiveContextArea() {
            var stack = this.Get( this.activeContextArea );
            return stack.TryPeek();
        }

        /// <summary>
        /// Discards the current top and returns the newly exposed element, or null when there was
        /// one element or none. The active area does not change.
        /// </summary>
        public UIViewContextElement GetBackwardsElementForActiveContextArea() {
            var stack = this.Get( this.activeContextArea );
            stack.TryPop(); // remove current element

            return stack.TryPeek();
        }

        /// <summary>
        /// Returns the caller area's top without popping in either area, and makes the caller
        /// active only when that top exists. Throws when no caller was recorded, and Get throws
        /// when the caller area was never stored.
        /// </summary>
        public UIViewContextElement GetCallerPeekElementForActiveContextArea()
        {
            var curCtx = this.Get(this.activeContextArea);
            if(curCtx.CallerContextArea == UIViewContextArea.Unknown)
            {
                throw new Exception("Invalid navigation to caller");
            }

            var callerCtx = this.Get(curCtx.CallerContextArea);
            var element = callerCtx.TryPeek();
            if(element != null)
            {
                this.activeContextArea = curCtx.CallerContextArea;
            }
            return element;
        }

        private UIViewContext Get( UIViewContextArea contextArea, bool throwIfNotExists = true ) {
            if( !this.internalDict.TryGetValue( contextArea, out var ret ) ) {
                if( !throwIfNotExists ) {
                    ret = new UIViewContext();
                } else {
                    throw new System.Exception( "Menu Item Context is not presented in navigation." );
                }
            }

            return ret;
        }

        private void Set( UIViewContextArea contextArea, UIViewContext stack ) {
            this.internalDict[contextArea] = stack;
        }
    }

    public class UIViewContext : List<UIViewContextElement> {
        /// <summary>
        /// Unknown means no caller, so going back to the caller throws.
        /// </summary>
        public UIViewContextArea CallerContextArea { get; set; } = UIViewContextArea.Unknown;

        public void Initialize( UIViewContextArea callerContextArea, UIViewContextElement element ) {
            this.CallerContextArea = callerContextArea;
            this.Clear();
            this.Push( element );
        }

        public void Push( UIViewContextElement element )
            => this.Add( element );

        public UIViewContextElement TryPop() {
            if( this.Count == 0 ) {
                return null;
            }

            var lastElement = this[ this.Count - 1 ];
            this.RemoveAt( this.Count - 1 );

            return lastElement;
        }

        public UIViewContextElement TryPeek()
            => this.Count > 0 ? this[ this.Count - 1 ]
                              : null;
    }

    public class UIViewContextElement {
        public RSRScreenContentView View { get; set; }

        public MenuItemType MenuItem { get; set; }

        public UICommand Command { get; set; }

        /// <summary>
        /// Read from View on each access, so it follows the view's current flags.
        /// </summary>
        public UIHeaderFlags HeaderFlags => View.HeaderFlags;

        public UIViewContextElement( RSRScreenContentView view, MenuItemType menuItem, UICommand command ) {
            this.View = view;
            this.MenuItem = menuItem;
            this.Command = command;
        }

        /// <summary>
        /// Copies only Command; View and MenuItem stay as they were.
        /// </summary>
        public void FillByRepeek(UIViewContextElement other)
        {
            this.Command = other.Command;
        }
    }
}
