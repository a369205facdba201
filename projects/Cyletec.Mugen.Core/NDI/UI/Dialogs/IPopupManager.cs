using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Dialogs
{
    /// <summary>
    /// Shows popups and keeps track of the ones being displayed.
    /// </summary>
    public interface IPopupManager
    {
        /// <summary>
        /// Show a popup.
        /// </summary>
        /// <typeparam name="TPopup">The type of popup to show.</typeparam>
        /// <returns>A task to an PopupResult.</returns>
        Task<PopupResult> Show<TPopup>() where TPopup : StandardPopup;

        /// <summary>
        /// Show a popup.
        /// </summary>
        /// <typeparam name="TPopup">The type of popup to show.</typeparam>
        /// <param name="args">A parameter list of Args.</param>
        /// <returns>A task to an PopupResult.</returns>
        Task<PopupResult> Show<TPopup>(params Tuple<string, object>[] args) where TPopup : StandardPopup;

        /// <summary>
        /// Show a generic Popup.
        /// </summary>
        /// <typeparam name="TPopup">The type of popup.</typeparam>
        /// <typeparam name="TResult">The return value.</typeparam>
        /// <returns>A task to the result.</returns>
        Task<TResult> Show<TPopup, TResult>() where TPopup : Popup<TResult>;

        /// <summary>
        /// Show a popup.
        /// </summary>
        /// <param name="popup">The popup.</param>
        /// <returns>A task to an PopupResult.</returns>
        Task<PopupResult> Show(StandardPopup popup);

        /// <summary>
        /// Show a generic Popup.
        /// </summary>
        /// <typeparam name="TResult">The return type.</typeparam>
        /// <param name="popup">The popup to display.</param>
        /// <returns>A task to the result</returns>
        Task<TResult> Show<TResult>(Popup<TResult> popup);

        /// <summary>
        /// Gets the popups being shown.
        /// </summary>
        ReadOnlyObservableCollection<Popup> Popups { get; }
    }

    /// <summary>
    /// The buttons that are visible.
    /// </summary>
    public enum PopupButtons
    {
        /// <summary>
        /// OK
        /// </summary>
        OK,

        /// <summary>
        /// OK and Cancel
        /// </summary>
        OKCancel,

        /// <summary>
        /// Yes and No
        /// </summary>
        YesNo,

        /// <summary>
        /// Yes, No, and Cancel
        /// </summary>
        YesNoCancel,

        // Names other files use for the same buttons.
        Ok = OK,
        OkCancel = OKCancel,
        YN = YesNo,
        Close = OK
    }

    /// <summary>
    /// What icon to display in the popup.
    /// </summary>
    public enum PopupIcon
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        None,

        /// <summary>
        /// OK image.
        /// </summary>
        OK,

        /// <summary>
        /// Info image (i).
        /// </summary>
        Info,

        /// <summary>
        /// Warning image.
        /// </summary>
        Warning,

        /// <summary>
        /// Error image.
        /// </summary>
        Error,

        /// <summary>
        /// Question
        /// </summary>
        Question,

        // Names other files use for the same icons.
        INFO = Info,
        Information = Info,
        Notice = Info,
        Exclamation = Warning,
        Success = OK
    }

    /// <summary>
    /// The result of popup.
    /// </summary>
    public enum PopupResult
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// OK.
        /// </summary>
        OK,

        /// <summary>
        /// Cancel.
        /// </summary>
        Cancel,

        /// <summary>
        /// Yes.
        /// </summary>
        Yes,

        /// <summary>
        /// No.
        /// </summary>
        No,

        // Names other files use for the same results.
        Ok = OK,
        Okay = OK,
        Success = OK,
        Accept = OK,
        Cancelled = Cancel,
        YesVerify = Yes,
        NoButton = No
    }
}
