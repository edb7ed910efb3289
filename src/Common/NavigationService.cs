/*
 * Maps page keys to page types and navigates Xamarin.Forms pages that it builds by reflection.
 * Navigation is layered in a stack of TransitionNavigationPage objects. The root layer sits at the
 * bottom, with one more layer for each open modal, and forward pushes, pops and modal
 * presentations all act on the top layer. SetRootPage must be called first, because the other
 * navigation members read the top of that stack and Stack.Peek throws InvalidOperationException
 * when it is empty. Configure fills the key-to-type map that GetPage and CurrentPageKey read, and
 * lockObject serializes access to that map.
 */
namespace RapidServiceRequest.Common {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    public class NavigationService : INavigationService {
        private readonly object lockObject = new object();

        private readonly Dictionary<AppPageKey, Type> pagesByKey = new Dictionary<AppPageKey, Type>();

        private readonly Stack<TransitionNavigationPage> navigationPageStack = new Stack<TransitionNavigationPage>();

        private TransitionNavigationPage CurrentNavigationPage => this.navigationPageStack.Peek();

        public void Configure( AppPageKey pageKey, Type pageType ) {
            lock( this.lockObject ) {
                // Adds or overwrites, so a later call for the same key replaces the earlier type.
                if( this.pagesByKey.ContainsKey( pageKey ) ) {
                    this.pagesByKey[ pageKey ] = pageType;
                } else {
                    this.pagesByKey.Add( pageKey, pageType );
                }
            }
        }

        public Page SetRootPage( AppPageKey rootPageKey, object parameter = null ) {
            var rootPage = this.GetPage( rootPageKey, parameter );
            // Discards all tracked layers without popping them, which leaves the returned page as
            // the only layer.
            this.navigationPageStack.Clear();
            NavigationPage.SetHasNavigationBar( rootPage, false );
            // The root layer uses no transition, while modal layers keep the property default.
            var rootNavigationPage = new TransitionNavigationPage( rootPage ) { TransitionType = TransitionType.None };
            this.navigationPageStack.Push( rootNavigationPage );
            return rootNavigationPage;
        }

        public AppPageKey CurrentPageKey {
            get {
                lock( this.lockObject ) {
                    if( this.CurrentNavigationPage?.CurrentPage == null ) {
                        return AppPageKey.Unknown;
                    }

                    // Reverse lookup: the first map entry whose value is this type supplies the
                    // key. When two keys share a type, whichever one the dictionary enumerates
                    // first is reported.
                    var currentPageType = this.CurrentNavigationPage.CurrentPage.GetType();
                    return this.pagesByKey.ContainsValue( currentPageType )
                        ? this.pagesByKey.First( p => p.Value == currentPageType ).Key
                        : AppPageKey.Unknown;
                }
            }
        }

        /// <summary>
        /// Steps back within the top layer first, then by closing the top modal layer, and
        /// otherwise calls PopAsync on the root layer.
        /// </summary>
        public async Task GoBack() {
            if( this.CurrentNavigationPage.Navigation.NavigationStack.Count > 1 ) {
                await this.CurrentNavigationPage.PopAsync();
            } else if( this.navigationPageStack.Count > 1 ) {
                // The modal's layer is dropped before PopModalAsync, so the call is made on the
                // layer that presented the modal.
                this.navigationPageStack.Pop();
                await this.CurrentNavigationPage.Navigation.PopModalAsync();
            } else {
                await this.CurrentNavigationPage.PopAsync();
            }
        }

        public async Task NavigateModalAsync( AppPageKey pageKey
          , bool animated = true ) {
            await this.NavigateModalAsync( pageKey, null, animated );
        }

        public async Task NavigateModalAsync( AppPageKey pageKey
          , object parameter, bool animated = true ) {
            var page = this.GetPage( pageKey, parameter );
            NavigationPage.SetHasNavigationBar( page, false );
            var modalNavigationPage = new TransitionNavigationPage( page );
            await this.CurrentNavigationPage.Navigation.PushModalAsync( modalNavigationPage
              , animated );
            // The layer is pushed only after PushModalAsync completes; from then on NavigateAsync
            // and GoBack act inside the modal.
            this.navigationPageStack.Push( modalNavigationPage );
        }

        public async Task NavigateAsync( AppPageKey pageKey
          , TransitionType transitionType = TransitionType.SlideFromRight
          , bool animated = true ) {
            await this.NavigateAsync( pageKey, null, transitionType, animated );
        }

        public async Task NavigateAsync( AppPageKey pageKey, object parameter
          , TransitionType transitionType = TransitionType.SlideFromRight, bool animated = true ) {
            var page = this.GetPage( pageKey, parameter );
            NavigationPage.SetHasNavigationBar( page, false );
            // The transition is stored on the hosting layer rather than on the page, so it stays
            // in effect for later pushes until it is changed.
            this.CurrentNavigationPage.TransitionType = transitionType;
            await this.CurrentNavigationPage.Navigation.PushAsync( page, animated );
        }

        /// <summary>
        /// Uses a constructor declared on the mapped type. When parameter is null it takes the
        /// parameterless one; otherwise it takes one with a single parameter whose declared type
        /// equals parameter's runtime type. For example, passing a Job picks ctor(Job) but not
        /// ctor(object).
        /// </summary>
        private Page GetPage( AppPageKey pageKey, object parameter = null ) {
            lock( this.lockObject ) {
                if( !this.pagesByKey.ContainsKey( pageKey ) ) {
                    throw new ArgumentException(
                        $"No such page: {Enum.GetName( typeof ( AppPageKey ), pageKey )}. Did you forget to call NavigationService.Configure?" );
                }

                var type = this.pagesByKey[ pageKey ];

                ConstructorInfo constructor;
                object[] parameters;

                if( parameter == null ) {
                    constructor = type.GetTypeInfo().DeclaredConstructors
                                      .FirstOrDefault( c => !c.GetParameters().Any() );

                    parameters = new object[] { };
                } else {
                    constructor = type.GetTypeInfo().DeclaredConstructors
                                      .FirstOrDefault( c =>
                                            c.GetParameters().Length == 1 &&
                                            c.GetParameters()[ 0 ].ParameterType == parameter.GetType() );

                    parameters = new object[] { parameter };
                }

                if( constructor == null ) {
                    throw new InvalidOperationException(
                        "No suitable constructor found for page " + pageKey.ToString() );
                }

                // The as Page cast gives null when the mapped type is not a Page.
                var page = constructor.Invoke( parameters ) as Page;

                return page;
            }
        }

        public async Task PopToRootAsync() {
            // Pops only within the top layer; any open modal layers remain.
            await this.CurrentNavigationPage.Navigation.PopToRootAsync();
        }
    }
}
