/*
 * Code-behind for a control that shows a progress log in a text box. When a text box's data
 * context changes, the control treats that context as an IProgressViewModel, fills the box with
 * the log so far and appends each later log message as a new line. Only the most recently rebound
 * text box receives messages, and only one view model is subscribed at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interaction logic for MultipleProgressView.xaml
    /// </summary>
    public partial class MultipleProgressView : UserControl
    {
        private IProgressViewModel _logViewModel;
        private TextBox _currentTextBox;
        public MultipleProgressView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The append is posted to the application dispatcher, so the text box is only touched on
        /// its own thread, whichever thread raises the event.
        /// </summary>
        private void OnLogMessageReceived(string message)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (_currentTextBox != null)
                {
                    _currentTextBox.AppendText(message);
                    _currentTextBox.AppendText(Environment.NewLine);
                }
            });
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = (TextBox)sender;
            // Keeps the newest line in view after every append or reload.
            textbox.ScrollToEnd();
        }

        private void TextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textbox = (TextBox)sender;
            _currentTextBox = textbox;

            // Unsubscribing first stops the previous view model from writing into this box after
            // the context changes.
            if (_logViewModel != null)
            {
                _logViewModel.LogMessageReceived -= OnLogMessageReceived;
            }

            _logViewModel = textbox.DataContext as IProgressViewModel;
            if (_logViewModel != null)
            {
                textbox.Text = _logViewModel.Log;
                _logViewModel.LogMessageReceived += OnLogMessageReceived;
            }
        }
    }
}
