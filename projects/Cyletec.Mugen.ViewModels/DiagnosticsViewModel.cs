/*
 * Gathers text from each diagnostics provider into one string shown in a popup, and can open a
 * mail message with that text. The constructor snapshots the providers, renames the first button
 * to Done and loads the text right away. LoadDiagnostics can be called again to rebuild the text
 * from the same snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.UI.Dialogs;
using System.Text;
using System;
using System.Windows;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.UI;

namespace Cyletec.Mugen
{
    public class DiagnosticsViewModel : OKPopup
    {
        private readonly IEnumerable<IDiagnostics> _diagnostics;

        public DiagnosticsViewModel(IEnumerable<IDiagnostics> diagnostics)
        {
            Argument.ValidateNotNull(() => diagnostics);

            // ToList snapshots the providers, so later changes to the source sequence do not reach
            // this popup.
            _diagnostics = diagnostics.ToList();

            Buttons.First().Text = Localization.Labels_Done;

            Title = Localization.Messages_Diagnostics;

            LoadDiagnostics();
        }

        public void LoadDiagnostics()
        {
            StringBuilder output = new StringBuilder();

            foreach (var diagnostic in _diagnostics)
            {
                // Each provider's text is followed by a blank line to separate the sections.
                output.AppendLine(diagnostic.GetDiagnosticInformation());
                output.AppendLine();
            }

            Diagnostics = output.ToString();
        }

        public void SendDiagnosticsEmail()
        {
            try
            {
                // Only newlines and tabs are percent-encoded; for example a, tab, b becomes a%09b,
                // and all other characters pass through unchanged.
                string diagnosticsMessage = Diagnostics.Replace(Environment.NewLine, "%0D%0A").Replace("\t", "%09");

                // The mailto link has no recipient, so the user fills that in the mail client.
                System.Diagnostics.Process.Start(string.Format("mailto:?subject=Environment Information&body={0}", diagnosticsMessage));
            }
            catch (Exception e)
            {
                // Any failure to start the mail client is shown as an error popup and not
                // rethrown.
                PopupManager.ShowError(e);
            }
        }

        private string _output;

        public string Diagnostics
        {
            get { return _output; }
            set { SetProperty(ref _output, value); }
        }
    }
}
