/*
 * A tab module's settings page with load and unload, async validation, saving, and a focus request
 * that the host acknowledges.
 */
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>Settings page that belongs to a tab module.</summary>
    public interface IMugenTabModuleSettings
    {
        void SetFocusRequestSuccessful();

        bool FocusRequested { get; }

        void Unload();

        void Load();

        Task<bool> ValidateModuleSettings();

        void SaveModuleSettings();

        bool IsEnabled { get; }

        string ToolTip { get; }

        string Header { get; }
    }
}
