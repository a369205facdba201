using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.WindowsAPICodePack.Shell;
using mshtml;
using SHDocVw;
using static System.String;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;
using ICommand = System.Windows.Input.ICommand;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;
using Visibility = System.Windows.Visibility;
using WebBrowser = System.Windows.Controls.WebBrowser;
using Button = System.Windows.Controls.Button;
using LinkLabel = System.Windows.Controls.Label;
using Control = System.Windows.Controls.Control;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using ProgressBar = System.Windows.Controls.ProgressBar;
using System.Windows.Controls;
using Cyletec.Mugen.UI.Common.Localize;

namespace Cyletec.Mugen.UI.Common.Controls {
    public class WpfWebBrowserWrapper: ContentControl {



        #region Fields

        /// <summary>
        /// Value object which syncs multithreaded disposes
        /// </summary>
        public static object _syncLock = new object();

        // 현재 클래스를 파기(소멸)시키는 진행중 스위치의 역할을 하는 변수
        private bool disposing = false;

        /// <summary>
        /// This is a single static slot, not one per instance.
        /// </summary>
        private static EventHandler canExecuteChangedHandler;

        /// <summary>
        /// Default service object supported by the AxWebBrowser class
        /// </summary>
        private static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");

        #endregion

        #region Dependency properties

        /// <summary>
        /// The DependencyProperty for the BindableSource property.
        /// Flags:              Can be used in style rules
        /// Default Value:      "about:blank"
        /// Read-only:          false
        /// Binding Direction:  Two-way, default is OneWay
        /// Property changed callback: BindableSourcePropertyChanged_
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty = DependencyProperty.Register("BindableSource", typeof(string), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata("about:blank", BindableSourcePropertyChanged_));

        /// <summary>
        /// The DependencyProperty for the CurrentUrl property.
        /// Flags:              Can be used in style rules
        /// Default Value:      string.Empty
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty CurrentUrlProperty = DependencyProperty.Register("CurrentUrl", typeof(string), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The DependencyProperty for the IsNavigating property.
        /// Flags:              Can be used in style rules
        /// Default Value:      false
        /// Read-only:          false
        /// Binding Direction:  Two-way, default is OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty IsNavigatingProperty = DependencyProperty.Register("IsNavigating", typeof(bool), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(false));

        /// <summary>
        /// The DependencyProperty for the LastError property.
        /// Flags:              Can be used in style rules
        /// Default Value:      string.Empty
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty LastErrorProperty = DependencyProperty.Register("LastError", typeof(string), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The DependencyProperty for the InnerHtml property.
        /// Flags:              Can be used in style rules
        /// Default Value:      string.Empty
        /// Read-only:          false
        /// Binding Direction:  Two-way, default is OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty InnerHtmlProperty = DependencyProperty.Register("InnerHtml", typeof(string), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The DependencyProperty for the OuterHtml property.
        /// Flags:              Can be used in style rules
        /// Default Value:      string.Empty
        /// Read-only:          false
        /// Binding Direction:  Two-way, default is OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty OuterHtmlProperty = DependencyProperty.Register("OuterHtml", typeof(string), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The DependencyProperty for the JavaScriptNameToExecuteOnLoadComplete property.
        /// Flags:              Can be used in style rules
        /// Default Value:      string.Empty
        /// Read-only:          false
        /// Binding Direction:  Two-way, default is OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty JavaScriptNameToExecuteOnLoadCompleteProperty = DependencyProperty.Register ("JavaScriptNameToExecuteOnLoadComplete", typeof(string), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The DependencyProperty for the JavaScriptParams property.
        /// Flags:              Can be used in style rules
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty JavaScriptParamsProperty = DependencyProperty.Register("JavaScriptParams", typeof(List<object>), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(null));

        /// <summary>
        /// The DependencyProperty for the JavaScriptResult property.
        /// Flags:              Can be used in style rules
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  Two-way, default is OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty JavaScriptResultProperty = DependencyProperty.Register("JavaScriptResult", typeof(object), typeof(WpfWebBrowserWrapper), new UIPropertyMetadata(null));

        #endregion        

        #region Routed events

        /// <summary>
        /// NavigationStartedEvent
        /// </summary>
        public static readonly RoutedEvent NavigationStartedEvent = EventManager.RegisterRoutedEvent("NavigationStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WpfWebBrowserWrapper));

        /// <summary>
        /// NavigationStarted event handler
        /// </summary>
        public event RoutedEventHandler NavigationStarted
        {
            add { AddHandler(NavigationStartedEvent, value); }
            remove { RemoveHandler(NavigationStartedEvent, value); }
        }

        /// <summary>
        /// NavigationCompletedEvent
        /// </summary>
        public static readonly RoutedEvent NavigationCompletedEvent = EventManager.RegisterRoutedEvent("NavigationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WpfWebBrowserWrapper));

        /// <summary>
        /// NavigationCompleted event handler
        /// </summary>
        public event RoutedEventHandler NavigationCompleted
        {
            add { AddHandler(NavigationCompletedEvent, value); }
            remove { RemoveHandler(NavigationCompletedEvent, value); }
        }

        #endregion

        #region Dependency Properties

        #region NavigationCompletedCommand

        /// <summary>
        /// The DependencyProperty for the NavigationCompletedCommand property.
        /// Flags:              Can be used in style rules
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  OneWay
        /// Property changed callback: NavigationCompletedCommandChanged
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty NavigationCompletedCommandProperty = DependencyProperty.Register("NavigationCompletedCommand", typeof(ICommand), typeof(WpfWebBrowserWrapper), new PropertyMetadata(null, NavigationCompletedCommandChanged));

        /// <summary>
        /// NavigationCompletedCommand casing for the NavigationCompletedCommandProperty DependencyProperty.
        /// Flags:              None
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// </summary>
        public ICommand NavigationCompletedCommand
        {
            get { return (ICommand)GetValue(NavigationCompletedCommandProperty); }

            set { SetValue(NavigationCompletedCommandProperty, value); }
        }

        /// <summary>
        /// Method triggered when NavigationCompletedCommand is changed.  
        /// </summary>
        private static void NavigationCompletedCommandChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e) {

            // The local is named button, but it holds the browser wrapper. Commands are tied to
            // this control's IsEnabled.
            var button = d as WpfWebBrowserWrapper;

            if (null == button)
                return;

            button.HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Assignes new command to the button and detaches the old one.
        /// </summary>
        private void HookUpCommand(
            ICommand oldCommand, 
            ICommand newCommand) {

            if (oldCommand != null)
                RemoveCommand(oldCommand, newCommand);            

            // Attaching happens even when oldCommand is null. AddCommand itself ignores a null
            // newCommand.
            AddCommand(oldCommand, newCommand);
        }

        /// <summary>
        /// Detaches the old command from the button.
        /// </summary>
        private void RemoveCommand(ICommand oldCommand, ICommand newCommand) {

            // A new delegate for the same instance method on the same target is equal to the one
            // that was added, so -= detaches it.
            var handler = new EventHandler(CanExecuteChanged);

            oldCommand.CanExecuteChanged -= handler;
        }

        /// <summary>
        /// Attaches the new command to the button.
        /// </summary>
        private void AddCommand(ICommand oldCommand, ICommand newCommand) {

            // The handler is stored in a static field, so the most recently created delegate
            // replaces any stored one, whichever instance created it.
            canExecuteChangedHandler = CanExecuteChanged;

            if (null != newCommand)
                newCommand.CanExecuteChanged += canExecuteChangedHandler;
        }

        /// <summary>
        /// Button IsEnabled method based on CanExecute.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e) {

            if (null == NavigationCompletedCommand)
                return;

            var command = NavigationCompletedCommand as RoutedCommand;

            if (null != command) {
                // A RoutedCommand needs a target for routing. Other commands take only the
                // parameter.
                if (command.CanExecute(NavigationCompletedCommandParameter, NavigationCompletedCommandTarget))
                    IsEnabled = true;
                else
                    IsEnabled = false;
            } else {
                if (NavigationCompletedCommand.CanExecute(NavigationCompletedCommandParameter))
                    IsEnabled = true;
                else
                    IsEnabled = false;
            }
        }

        #endregion // NavigationCompletedCommand

        #region NavigationErrorCommand

        /// <summary>
        /// The DependencyProperty for the NavigationErrorCommand property.
        /// Flags:              Can be used in style rules
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty NavigationErrorCommandProperty = System.Windows.DependencyProperty.Register("NavigationErrorCommand", typeof(System.Windows.Input.ICommand), typeof(WpfWebBrowserWrapper));

        /// <summary>
        /// NavigationErrorCommand casing for the NavigationErrorCommandProperty DependencyProperty.
        /// Flags:              None
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// </summary>
        public ICommand NavigationErrorCommand
        {
            get { return (ICommand)GetValue(NavigationErrorCommandProperty); }
            set { SetValue(NavigationErrorCommandProperty, value); }
        }

        #endregion // NavigationErrorCommand

        #region NavigationCompletedCommandTarget

        /// <summary>
        /// The DependencyProperty for the NavigationCompletedCommandTarget property.
        /// Flags:              Can be used in style rules
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty NavigationCompletedCommandTargetProperty = DependencyProperty.Register("NavigationCompletedCommandTarget", typeof(IInputElement), typeof(WpfWebBrowserWrapper), new PropertyMetadata(null));

        /// <summary>
        /// NavigationCompletedCommandTarget casing for the NavigationCompletedCommandTargetProperty DependencyProperty.
        /// Flags:              None
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// </summary>
        public IInputElement NavigationCompletedCommandTarget
        {
            get { return (IInputElement)GetValue(NavigationCompletedCommandTargetProperty); }

            set { SetValue(NavigationCompletedCommandTargetProperty, value); }
        }

        #endregion // NavigationCompletedCommandTarget

        #region NavigationCompletedCommandParameter

        /// <summary>
        /// The DependencyProperty for the NavigationCompletedCommandParameter property.
        /// Flags:              Can be used in style rules
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  OneWay
        /// Property changed callback: none
        /// Animatable:         false
        /// </summary>
        public static readonly DependencyProperty NavigationCompletedCommandParameterProperty = DependencyProperty.Register("NavigationCompletedCommandParameter", typeof(object), typeof(WpfWebBrowserWrapper), new PropertyMetadata(null));

        /// <summary>
        /// NavigationCompletedCommandParameter casing for the NavigationCompletedCommandParameterProperty DependencyProperty.
        /// Flags:              None
        /// Default Value:      null
        /// Read-only:          false
        /// Binding Direction:  Two-way
        /// </summary>
        public object NavigationCompletedCommandParameter
        {
            get { return GetValue(NavigationCompletedCommandParameterProperty); }

            set { SetValue(NavigationCompletedCommandParameterProperty, value); }
        }

        #endregion // NavigationCompletedCommandParameter

        #endregion // dependency Properties                                

        /// <summary>
        /// Initializes a new instance of the WpfWebBrowserWrapper class.
        /// </summary>
        public WpfWebBrowserWrapper() {

            // The inner browser is created under the shared lock, so ActiveXControl and the
            // finalizer never see it half set up.
            lock (_syncLock) {

                m_innerBrowser = new WebBrowser() {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch
                };


                // The inner WebBrowser is the only content. All sizing and layout go through it.
                Content = m_innerBrowser;

                m_innerBrowser.Navigated += m_innerBrowser_Navigated_;
                m_innerBrowser.Navigating += m_innerBrowser_Navigating_;
                m_innerBrowser.LoadCompleted += m_innerBrowser_LoadCompleted_;
                m_innerBrowser.Loaded += m_innerBrowser_Loaded_;
                m_innerBrowser.SizeChanged += m_innerBrowser_SizeChanged_;

                // Add page navigation related command bindings

                CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack,
                    BrowseBackExecuted_,
                    CanBrowseBack_));

                // Forward and back have CanExecute handlers. Refresh, stop and go-to are always
                // enabled.
                CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward,
                    BrowseForwardExecuted_,
                    CanBrowseForward_));

                CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh,
                    BrowseRefreshExecuted_));

                CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseStop,
                    BrowseStopExecuted_));

                CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage,
                    BrowseGoToPageExecuted_));


            } // end lock
        }

        /// <summary>
        /// Instance of the actual WebBrowser control.
        /// </summary>
        private readonly WebBrowser m_innerBrowser;

        /// <summary>
        /// Finalizes an instance of the WpfWebBrowserWrapper class
        /// </summary>
        ~WpfWebBrowserWrapper() {

            // The flag is checked and set before the lock is taken. The null check is repeated
            // inside the lock so that only one pass disposes the inner browser.
            if (disposing)
                return;

            disposing = true;

            if (null != m_innerBrowser) {

                lock (_syncLock) {

                    if (null != m_innerBrowser) {

                        // Exceptions from Dispose are swallowed, because an exception thrown from
                        // a finalizer would end the process.
                        try { m_innerBrowser.Dispose(); } catch (Exception) { }
                    }
                } // end lock
            }
        }

        #region Inner Browser events

        /// <summary>
        /// Method invoked to handle size changed event.
        /// </summary>
        private void m_innerBrowser_SizeChanged_(object sender, SizeChangedEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;

            // Zoom is applied again on every resize as well as on every load.
            ApplyZoom(this);
        }

        /// <summary>
        /// Method invoked to handle load event.
        /// </summary>
        private void m_innerBrowser_Loaded_(object sender, EventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            // Silent is set to false so that the browser's own script error dialogs are not
            // suppressed.
            if (ActiveXControl is InternetExplorer ie) {

                ie.Silent = false;


                if (!beforeNavigatingHandlerEnabled) {

                    ie.BeforeNavigate2 += Ie_BeforeNavigate2;
                    beforeNavigatingHandlerEnabled = true;
                }
            }

            // Loading the inner control means nothing is in flight yet. Requerying lets back and
            // forward show their first state.
            SetCurrentValue(IsNavigatingProperty, false);

            CommandManager.InvalidateRequerySuggested();
        }

        private bool forceNavigationAfterAddingHeaders;
        private bool beforeNavigatingHandlerEnabled;

        /// <summary>
        /// Adds the two custom request headers to a navigation. The first pass cancels the request
        /// and navigates again with the extended headers. That second navigation raises this
        /// handler again, and because forceNavigationAfterAddingHeaders is now true it passes
        /// through and clears the flag. Without the flag, each re-navigation would add the headers
        /// again and cancel again without end.
        /// </summary>
        private void Ie_BeforeNavigate2(
            object pDisp,
            ref object URL,
            ref object Flags,
            ref object TargetFrameName,
            ref object PostData,
            ref object Headers,
            ref bool Cancel
       ) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            var ie = ActiveXControl;

            if (ie == null)
                return;

            if (!forceNavigationAfterAddingHeaders) {

                // The browser may pass null headers. Starting from an empty string lets the custom
                // lines be appended.
                if (Headers == null)
                    Headers = string.Empty;

                // Each header line must end in CRLF, because the browser joins this block to its
                // own request headers line by line.
                Headers = $"{Headers}X-Cyletec-Liferay-OMAS-Request: true\r\n";
                Headers = $"{Headers}X-Cyletec-NDI-Schema-Versions: 5\r\n";

                forceNavigationAfterAddingHeaders = true;

                // The flag must be set and the original request cancelled before Navigate is
                // called. Navigate re-enters this handler synchronously and relies on the flag
                // already being true.
                Cancel = true;

                // Navigate takes its arguments by ref, so the ref parameters of this handler are
                // copied into locals first.
                object flags = Flags;
                object targetFrameName = TargetFrameName;
                object postData = PostData;
                object headers = Headers;

                ie.Navigate((string)URL, ref flags, ref targetFrameName, ref postData, ref headers);

                return;
            }

            forceNavigationAfterAddingHeaders = false;
        }

        /// <summary>
        /// Method invoked to handle navigation completed event.
        /// </summary>
        private void m_innerBrowser_LoadCompleted_(object sender, NavigationEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            SetCurrentValue(IsNavigatingProperty, false);

            ApplyZoom(this);

            if (ActiveXControl is InternetExplorer ie) {

                // These bars are hidden after every load because a page load can turn them back
                // on.
                ie.ToolBar = 0;
                ie.StatusBar = false;
                ie.MenuBar = false;
                ie.AddressBar = false;

                dynamic document = m_innerBrowser.Document;

                const string errorTitle = "<!-- Error title -->";

                string htmlBody = document?.Body?.InnerHtml;
                // A page whose body contains this marker comment counts as an error page. In that
                // case only NavigationErrorCommand runs. The style injection, the HTML capture,
                // the load-complete script, the NavigationCompleted event and
                // NavigationCompletedCommand are all skipped. If NavigationErrorCommand is null,
                // the page is handled like any other.
                if (htmlBody != null && htmlBody.Contains(errorTitle) && NavigationErrorCommand != null) {

                    // Execute local event if error occurs.

                    NavigationErrorCommand.Execute(string.Empty);

                    return;
                }

                // Override web content CSS to prevent the "Title and header" block 
                // and the footer block from being displayed.
                string overrideCSS = "<style> " +
                                     " .navbar{ display:none; }" +
                                     " #footer{ width:650px; } " +
                                     " .btn {" +
                                     " padding: 3px 25px;" +
                                     " } " +
                                     " .btn-primary {" +
                                     " color: #ffffff;" +
                                     " background-color: #2b8ac8;" +
                                     " border-color: #2b8ac8;" +
                                     " } " +
                                     " .btn-primary:hover," +
                                     ".btn-primary:focus," +
                                     ".btn-primary:active," +
                                     ".btn-primary.active," +
                                     ".open.dropdown-toggle.btn-primary {" +
                                     " color: #ffffff;" +
                                     " background-color: #1d98ef;" +
                                     " border-color: #1d98ef;" +
                                     " }" +
                                     " </style> ";

                // The style block is put in front of the existing body markup. Inserting it leaves
                // the existing elements in place, and these rules apply to what is already
                // shown.
                if (document?.Body != null)
                    document.Body.insertAdjacentHTML("afterBegin", overrideCSS);

                if (document != null) {

                    if (document.Body != null) {

                        // The HTML is captured after the style injection, so InnerHtml and
                        // OuterHtml begin with the injected style block.
                        InnerHtml = document.Body.InnerHtml;
                        OuterHtml = document.Body.OuterHtml;
                    }
                }

                // The script runs only when a function name has been set. JavaScriptParams is
                // passed as one argument, a List or null, not as separate arguments.
                if (!string.IsNullOrEmpty(JavaScriptNameToExecuteOnLoadComplete)) {
                    try {
                        JavaScriptResult = m_innerBrowser.InvokeScript(
                            JavaScriptNameToExecuteOnLoadComplete,
                            new object[] { JavaScriptParams });
                    } catch (ObjectDisposedException ex) {
                        // Disposal and invalid-operation failures are recorded in LastError. A
                        // COMException, which is what a missing script function raises, is ignored
                        // and leaves JavaScriptResult unchanged.
                        LastError = ex.Message;
                    } catch (InvalidOperationException ioex) {
                        LastError = ioex.Message;
                    } catch (COMException) {
                    }
                }
            }

            // The routed event is raised and command states are requeried before
            // NavigationCompletedCommand runs, so listeners see the new state first.
            RaiseEvent(new NavigationCompletedEventArgs(NavigationCompletedEvent, this));

            CommandManager.InvalidateRequerySuggested();

            if (NavigationCompletedCommand != null) {
                // A RoutedCommand is executed against NavigationCompletedCommandTarget. Any other
                // ICommand gets only the parameter.
                var command = NavigationCompletedCommand as RoutedCommand;
                if (command != null) {
                    command.Execute(NavigationCompletedCommandParameter, NavigationCompletedCommandTarget);
                } else {
                    NavigationCompletedCommand.Execute(NavigationCompletedCommandParameter);
                }
            }

        }

        /// <summary>
        /// Method invoked to handle navigating event.
        /// </summary>
        private void m_innerBrowser_Navigating_(object sender, NavigatingCancelEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            // The HTML captured from the previous page is cleared as soon as a new navigation
            // starts, so readers never see HTML left over from the page being replaced.
            SetCurrentValue(IsNavigatingProperty, true);

            InnerHtml = string.Empty;
            OuterHtml = string.Empty;

            RaiseEvent(new NavigationStartedEventArgs(NavigationStartedEvent, this));
        }

        /// <summary>
        /// Method invoked to handle navigated event.
        /// </summary>
        private void m_innerBrowser_Navigated_(object sender, NavigationEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            // The error handler is registered before CurrentUrl is updated, so script errors from
            // the new document can reach LastError.
            RegisterWindowErrorHanlder_();

            // Only CurrentUrl depends on the Uri. A navigation with a null Uri still gets its
            // error handler.
            if (null != e && null != e.Uri) {

                SetCurrentValue(CurrentUrlProperty, e.Uri.ToString());

                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the bindable source.
        /// </summary>
        public string BindableSource {

            get { return (string)GetValue(BindableSourceProperty); }
            set { SetValue(BindableSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current URL.
        /// </summary>
        public string CurrentUrl {

            get { return (string)GetValue(CurrentUrlProperty); }
            set { SetValue(CurrentUrlProperty, value); }
        }

        public string JavaScriptNameToExecuteOnLoadComplete {

            get { return (string)GetValue(JavaScriptNameToExecuteOnLoadCompleteProperty); }
            set {

                // An empty or whitespace name is rejected, so the name can never be cleared
                // through this setter. SetValue or a binding can still clear it.
                if (IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Invalid JavaScript name.");

                SetValue(JavaScriptNameToExecuteOnLoadCompleteProperty, value);
            }
        }

        public object JavaScriptResult {

            get { return GetValue(JavaScriptResultProperty); }
            set { SetValue(JavaScriptResultProperty, value); }
        }

        public List<object> JavaScriptParams {

            // The "as" cast returns null when the stored value is not a List of objects.
            get { return GetValue(JavaScriptParamsProperty) as List<object>; }
            set { SetValue(JavaScriptParamsProperty, value); }
        }

        public string LastError {

            get { return (string)GetValue(LastErrorProperty); }
            set { SetValue(LastErrorProperty, value); }
        }

        public string InnerHtml {

            get { return (string)GetValue(InnerHtmlProperty); }
            set { SetValue(InnerHtmlProperty, value); }
        }

        public string OuterHtml {

            get { return (string)GetValue(OuterHtmlProperty); }
            set { SetValue(OuterHtmlProperty, value); }
        }

        public bool IsNavigating {

            get { return (bool)GetValue(IsNavigatingProperty); }
            set { SetValue(IsNavigatingProperty, value); }
        }

        #endregion

        #region ActiveX instance helper

        /// <summary>
        /// Gets the native ActiveX object - to make it easier to work with dynamic sizes.
        /// </summary>
        public InternetExplorer ActiveXControl
        {
            get {

                // 현재 클래스를 파기 중이라면 null을 리턴한다.
                if (disposing)
                    return null;


                lock (_syncLock)
                {
                    if (null == m_innerBrowser)
                        return null;

                    // The WPF WebBrowser does not expose its IWebBrowser2 object publicly, so it
                    // is read from the private "_axIWebBrowser2" field by reflection. If that
                    // field is not found, or its value is not an InternetExplorer, the result is
                    // null and every caller skips its ActiveX work.
                    var axField = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);

                    if (null == axField)
                        return null;

                    var ax = axField.GetValue(m_innerBrowser);

                    return ax as InternetExplorer;
                } // endlock
            }
        }

        #endregion

        #region WebBrowser command event handlers

        #region Browse Forward        

        /// <summary>
        /// Event invoked when browse forward is executed.
        /// </summary>
        private void BrowseForwardExecuted_(object sender, ExecutedRoutedEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            m_innerBrowser.GoForward();
        }

        /// <summary>
        /// Event invoked when browse forward execution can be determined.
        /// </summary>
        private void CanBrowseForward_(object sender, CanExecuteRoutedEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            // IsLoaded is checked first because the history flags of the inner browser are read
            // only after it is loaded.
            e.CanExecute = m_innerBrowser.IsLoaded && m_innerBrowser.CanGoForward;
        }

        #endregion

        #region Browse Back

        /// <summary>
        /// Event invoked when browse back is executed.
        /// </summary>
        private void BrowseBackExecuted_(object sender, ExecutedRoutedEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            m_innerBrowser.GoBack();
        }

        /// <summary>
        /// Event invoked when browse back execution can be determined.
        /// </summary>
        private void CanBrowseBack_(object sender, CanExecuteRoutedEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            e.CanExecute = m_innerBrowser.IsLoaded && m_innerBrowser.CanGoBack;
        }

        #endregion

        #region Browse Refresh                

        /// <summary>
        /// Event invoked when browse refresh is executed.
        /// </summary>
        private void BrowseRefreshExecuted_(object sender, ExecutedRoutedEventArgs e){

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            try {

                // Refresh(true) forces a reload that skips the cache. A COMException, for example
                // when no document is loaded yet, is ignored.
                m_innerBrowser.Refresh(true);
            }
            catch (COMException) {
            }

            // IsNavigating is set even when the refresh threw.
            SetCurrentValue(IsNavigatingProperty, true);
        }

        #endregion

        #region Browse Stop

        /// <summary>
        /// Event invoked when browse stop is executed.
        /// </summary>
        private void BrowseStopExecuted_(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            // Stop is reached only through the ActiveX object, so it does nothing while
            // ActiveXControl is null.
            if (ActiveXControl is InternetExplorer ie)
                ie.Stop();
        }

        #endregion

        #region Browse Go To

        /// <summary>
        /// Event invoked when browse go to is executed.
        /// </summary>
        private void BrowseGoToPageExecuted_(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;


            // Only a string parameter navigates. Any other parameter type, or null, is ignored.
            var navigateToUrl = executedRoutedEventArgs.Parameter as string;

            if (null != navigateToUrl) {

                m_innerBrowser.Navigate(navigateToUrl);
            }
        }


        #endregion

        #endregion        

        /// <summary>
        /// BindableSource property changed callback
        /// </summary>
        private static void BindableSourcePropertyChanged_(DependencyObject o, DependencyPropertyChangedEventArgs e) {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if ((o as WpfWebBrowserWrapper)?.disposing == true)
                return;


            var temp = (WpfWebBrowserWrapper)o;

            if (null == temp || null == temp.m_innerBrowser)
                return;

            var browserControl = temp.m_innerBrowser;

            if(null != browserControl) {

                string newUriString = e.NewValue as string;

                // Only absolute, well-formed URIs are navigated to. Null, blank or relative values
                // clear Source and set LastError.
                if (!IsNullOrWhiteSpace(newUriString) &&
                       Uri.IsWellFormedUriString(newUriString, UriKind.Absolute)) {

                    try {

                        var newUri = new Uri(newUriString);

                        browserControl.Source = newUri;
                    }
                    catch (UriFormatException) {

                        temp.LastError = "Invalid Uri.";
                    }
                }
                else {

                    // Setting Source to null shows an empty page instead of leaving the previous
                    // page in place.
                    browserControl.Source = null;
                    temp.LastError = "Invalid Uri.";
                }
            }
        }

        /// <summary>
        /// Com Visible interface to listen for error events from script.
        /// </summary>
        [ComVisible(true)]
        [ComImport]
        [TypeLibType(TypeLibTypeFlags.FHidden)]
        [Guid("3050f625-98b5-11cf-bb82-00aa00bdce0b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        private interface IIntHTMLWindowEvents2 {

            [DispId(1002)]
            bool onerror(string description, string url, int line);
        }

        /// <summary>
        /// Interface for com service
        /// </summary>
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [ComVisible(true)]
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IServiceProvider {

            [return: MarshalAs(UnmanagedType.IUnknown)]
            object QueryService(ref Guid guidService, ref Guid riid);
        }

        /// <summary>
        /// Private helper class to handle register method.
        /// </summary>
        private class HtmlWindowEvents2Impl: IIntHTMLWindowEvents2 {

            private WpfWebBrowserWrapper m_control;

            public HtmlWindowEvents2Impl(WpfWebBrowserWrapper control) {

                m_control = control;
            }


            public bool onerror(string description, string urlString, int line) {

                m_control.SetCurrentValue(LastErrorProperty, description + "@" + urlString + ": " + line);

                return true;
            }

        }

        /// <summary>
        /// Registers target web browser's window's error handler.
        /// </summary>
        private void RegisterWindowErrorHanlder_() {

            // 현재 클래스를 파기 중이라면 곧바로 리턴한다.
            if (disposing)
                return;

            dynamic document = m_innerBrowser.Document;

            // Connects a new HtmlWindowEvents2Impl to the window of the document that has just
            // been navigated to. This runs on every Navigated, so each page gets its own sink. The
            // cookie is not kept, so nothing here disconnects the sink.
            new System.Windows.Forms.AxHost.ConnectionPointCookie(
                document.parentWindow,
                new HtmlWindowEvents2Impl(this),
                typeof(IIntHTMLWindowEvents2));
        }

        private void ApplyZoom(DependencyObject src) {

            // Every failure is swallowed. This includes having no PresentationSource before the
            // control is in a window, and a null ActiveXControl before the browser has been
            // created.
            try {
                // TransformToDevice maps DIPs to device pixels. Its M11 entry is the X scale
                // factor. At 125% DPI that is 1.25, which is passed as an optical zoom of 125.
                // At 96 DPI the factor is 1, so zoom is
                // left alone.
                var m = PresentationSource.FromDependencyObject(src).CompositionTarget.TransformToDevice;

                var det = m.M11;
                if(det > 1.0) {
                    object pCtrl = det * 100;
                    object pOut = System.IntPtr.Zero;
                    ActiveXControl.ExecWB(SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref pCtrl, ref pOut);
                }
            } catch {
            }

        }
    }
}
