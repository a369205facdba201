// Namespaces the 021 files import that hold nothing this plug-in uses; declared here so the
// using directives resolve. Cyletec.NDI.Localization is not declared: it would hide the Localization class.
namespace System.NDI.Use.SDKAccess { }
namespace Cyletec.Common.Extensions { }
namespace Cyletec.Configuration { }
namespace Cyletec.Mugen.Properties { }
namespace Cyletec.NDI.Modules.Hardware { }
namespace Cyletec.NDI.Module.Environment { }
namespace Cyletec.NDI.Diagnostics { }
namespace Cyletec.NDI.Plugins.Utilities { }
namespace Cyletec.NDI.Infrastructure.Settings { }
namespace Cyletec.NDI.Infrastructure.Preferences { }
namespace Cyletec.NDI.UI.Services { }
namespace Cyletec.NDI.UI.Services.Interfaces { }
namespace Cyletec.NDI.UI.Localized.Resources { }
namespace MugenTypes { }
// Named by xmlns declarations of the menu changer views (021 MenuChanger*.xaml), which the XAML compiler turns into
// using directives; no element of the views uses them.
namespace ExpressionDemo { }
namespace HelperNamespace { }
