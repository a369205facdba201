/*
 * Pairs a settings UI object with the IMugenTabModuleSettings that loads, validates and saves it,
 * plus a header label. The content and settings interface are required; the header may be null.
 * All three values are assigned only by the constructor.
 */
using System;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    public class MugenTabModuleSettingsContent
    {
        public MugenTabModuleSettingsContent(object ContentControl, IMugenTabModuleSettings SettingsInterface, string header)
        {
            if (ContentControl == null)
                throw new ArgumentNullException("ContentControl");
            if (SettingsInterface == null)
                throw new ArgumentNullException("SettingsInterface");
            this.ContentControl = ContentControl;
            this.SettingsInterface = SettingsInterface;
            this.Header = header;
        }

        public object ContentControl { get; private set; }
        public IMugenTabModuleSettings SettingsInterface { get; private set; }
        public string Header { get; private set; }
    }
}
