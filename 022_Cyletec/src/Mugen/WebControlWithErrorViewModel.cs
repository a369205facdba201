/*
 * Holds the bindable state of a web-browsing view model: a start URL checked in the constructor,
 * zoom, navigation source, script to run on load and its result, and the current URL and page
 * HTML. Setters for Zoom, NavigationSource, OnLoadJavaScript and JavaScriptResult raise change
 * notifications. The setters for IsNavigating, CurrentUrl, InnerHtml and OuterHtml only store the
 * value. The constructor seeds NavigationSource from the start URL, and derived classes may supply
 * a navigation-completed command.
 */
using System;
using System.Windows;

namespace Cyletec.Mugen
{
    public abstract class WebControlWithErrorViewModel : ControlWithErrorViewModel
    {
        /// <summary>
        /// Set only when a valid start URL is given, so it stays null otherwise; protected for
        /// derived classes.
        /// </summary>
        protected string _initialHostName;
        
        private bool _IsNavigating;

        private object _JavaScriptResult;

        private string initialNavigationUrl = string.Empty;
        /// <summary>
        /// A percentage, so the default 100 means unscaled.
        /// </summary>
        private uint _Zoom = 100;
        private string _NavigationSource = string.Empty;
        private string _OnLoadJavaScript = string.Empty;
        private string _CurrentUrl = string.Empty;
        private string _InnerHtml = string.Empty;
        private string _OuterHtml = string.Empty;

        public WebControlWithErrorViewModel(IUIApplicationState state, string initialUrl) : base(state)
        {
            CancelledByUser = false;
            InitialUrl = string.Empty;

            // A null or empty start URL is accepted: InitialUrl and NavigationSource stay empty
            // and no host is recorded.
            if (!string.IsNullOrEmpty(initialUrl))
            {
                if (Uri.IsWellFormedUriString(initialUrl, UriKind.RelativeOrAbsolute))
                {
                    Uri initialUri = new Uri(initialUrl);
                    _initialHostName = initialUri.Host;
                    InitialUrl = initialUrl;
                    // Assigning through the property raises a NavigationSource change
                    // notification, unlike setting the field.
                    NavigationSource = initialUrl;
                }
                else
                {
                    // Any non-empty text that is not a well-formed URI stops construction.
                    throw new ArgumentException("startUrl");
                }
            }
        }

        public string InitialUrl { get; set; }

        public bool CancelledByUser { get; set; }

        public uint Zoom
        {
            get { return _Zoom; }
            set
            {
                _Zoom = value;
                OnPropertyChanged("Zoom");
            }
        }

        public bool IsNavigating
        {
            get { return _IsNavigating; }
            set
            {
                _IsNavigating = value;
            }
        }

        public string NavigationSource
        {
            get { return _NavigationSource; }
            set
            {
                _NavigationSource = value;
                OnPropertyChanged("NavigationSource");
            }
        }

        public string OnLoadJavaScript
        {
            get { return _OnLoadJavaScript; }
            set
            {
                _OnLoadJavaScript = value;
                OnPropertyChanged("OnLoadJavaScript");
            }
        }

        public object JavaScriptResult
        {
            get { return _JavaScriptResult; }
            set
            {
                _JavaScriptResult = value;
                OnPropertyChanged("JavaScriptResult");
            }
        }

        public string CurrentUrl
        {
            get { return _CurrentUrl; }
            set
            {
                _CurrentUrl = value;
            }
        }

        public string InnerHtml
        {
            get { return _InnerHtml; }
            set
            {
                _InnerHtml = value;
            }
        }

        public string OuterHtml
        {
            get { return _OuterHtml; }
            set
            {
                _OuterHtml = value;
            }
        }

        /// <summary>
        /// Null unless a derived class overrides it.
        /// </summary>
        public virtual RelayCommand NavigationCompletedCommand { get { return null; } }

    }
}
