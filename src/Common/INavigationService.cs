/*
 * Page navigation contract keyed by AppPageKey: Configure pairs a key with a page type, the other
 * methods push, push modally, go back or pop to root, and CurrentPageKey reports the current page.
 */
using System;
using System.Threading.Tasks;

namespace RapidServiceRequest.Common
{    
    public interface INavigationService
    {
        AppPageKey CurrentPageKey { get; }

        void Configure(AppPageKey pageKey, Type pageType);

        Task GoBack();

        Task NavigateModalAsync(AppPageKey pageKey, bool animated = true);

        Task NavigateModalAsync(AppPageKey pageKey, object parameter, bool animated = true);

        /// <summary>
        /// Pushes default to an animated slide from the right.
        /// </summary>
        Task NavigateAsync(AppPageKey pageKey, TransitionType transitionType = TransitionType.SlideFromRight, bool animated = true);

        Task NavigateAsync(AppPageKey pageKey, object parameter, TransitionType transitionType = TransitionType.SlideFromRight, bool animated = true);

        Task PopToRootAsync();
    }
}
