// Namespaces the 014/017 hardware-tab files import that hold nothing they use; declared here so
// the using directives resolve. Cyletec.NDI.Localization is not declared: it would hide the Localization class.
namespace Cyletec.NDI.Models { }
namespace Cyletec.NDI.UI.CommandWrapper { }
namespace Cyletec.NDI.Modules.Hardware.Hardware { }
