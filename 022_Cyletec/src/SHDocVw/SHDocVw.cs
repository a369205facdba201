/*
 * Declares embedded COM interop types for a web browser object: IWebBrowser2 extends
 * IWebBrowserApp, which extends IWebBrowser, and exposes navigation, stopping, command execution
 * through ExecWB, and toggles for the status bar, toolbar, menu bar, address bar and silent mode.
 * TypeIdentifier marks each type for type equivalence, so these declarations match the COM types
 * by GUID, or by scope and name, rather than by assembly. The GUIDs, DispIds, member order and
 * enum values must therefore match the native definitions.
 */
namespace SHDocVw
{
    /// <summary>
    /// IWebBrowser2 interface
    /// </summary>
    [System.Reflection.DefaultMemberAttribute("Name")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        /// <summary>
        /// Each optional argument is a ref object marshalled as a VARIANT, while the URL goes as a
        /// BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(104)]
        void Navigate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string URL, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object Flags, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object TargetFrameName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object PostData, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object Headers);

        [System.Runtime.InteropServices.DispIdAttribute(106)]
        void Stop();

        /// <summary>
        /// DispId 0 is the default value member, matching the DefaultMember attribute on the
        /// interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        string Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Each property carries the same DispId on its getter and setter as on the property
        /// itself.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(403)]
        bool StatusBar
        {
            [System.Runtime.InteropServices.DispIdAttribute(403)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(403)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Unlike the other bar toggles, ToolBar is typed int rather than bool.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(405)]
        int ToolBar
        {
            [System.Runtime.InteropServices.DispIdAttribute(405)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(405)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [System.Runtime.InteropServices.DispIdAttribute(406)]
        bool MenuBar
        {
            [System.Runtime.InteropServices.DispIdAttribute(406)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(406)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// pvaIn is passed in only, while pvaOut is marked In and Out so the callee can write a
        /// result back through the VARIANT; cmdexecopt takes a value of OLECMDEXECOPT below.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(502)]
        void ExecWB([System.Runtime.InteropServices.InAttribute()] OLECMDID cmdID, [System.Runtime.InteropServices.InAttribute()] SHDocVw.OLECMDEXECOPT cmdexecopt, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pvaIn, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object pvaOut);

        [System.Runtime.InteropServices.DispIdAttribute(551)]
        bool Silent
        {
            [System.Runtime.InteropServices.DispIdAttribute(551)]
            get;
            // The setter's In attribute marks the value as passed to the object only.
            [System.Runtime.InteropServices.DispIdAttribute(551)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [System.Runtime.InteropServices.DispIdAttribute(555)]
        bool AddressBar
        {
            [System.Runtime.InteropServices.DispIdAttribute(555)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(555)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

    }

    /// <summary>
    /// Base interface of IWebBrowser2, identified by its own GUID; its DefaultMember and DispId 0
    /// pair repeat the ones declared on IWebBrowser2.
    /// </summary>
    [System.Reflection.DefaultMemberAttribute("Name")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0002DF05-0000-0000-C000-000000000046")]
    public interface IWebBrowserApp : IWebBrowser
    {
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        string Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Identified by scope GUID and type name rather than a GUID attribute, since the enum carries
    /// none of its own.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.OLECMDEXECOPT")]
    public enum OLECMDEXECOPT
    {
        /// <summary>
        /// These numbers must stay as declared, since they cross to COM as the raw integer.
        /// </summary>
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3,
    }
}
