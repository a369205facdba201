using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cyletec.Mugen
{
    public class ErrorHelpers
    {
        #region Public Declarations 

        public System.Timers.Timer _errorMessageDelay;

        public List<string> errors = new List<string>();

        #endregion

        #region Private Declarations
        /// <summary>
        /// The ViewModel that owns the IErrorHelpersUser instance.
        /// </summary>
        private IErrorHelpersUser User { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Ctor
        /// </summary>
        public ErrorHelpers(IErrorHelpersUser User)
        {
            this.User = User;
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Helps to set/remove an error condition and update the error message. 
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="error"></param>
        /// <param name="bNoAdd"></param>
        /// <param name="bRemoveAll"></param>
        /// <returns></returns>
        public bool SetErrorString(bool condition, string error, bool bNoAdd = false, bool bRemoveAll = false)
        {
            if (!string.IsNullOrEmpty(error))
            {
                if (condition)
                {
                    addorsetError(error, bNoAdd);
                }
                else
                {
                    removeError(error, bRemoveAll);
                }
            }
            // The condition is returned unchanged, so callers can test it and record the error in
            // one expression. A null or empty error changes nothing.
            return condition;
        }

        /// <summary>
        /// Add or set an error string in the error message system.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="bNoAdd"></param>
        public void addorsetError(string error, bool bNoAdd = false)
        {
            lock (errors)
            {
                if (_errorMessageDelay == null)
                {
                    _errorMessageDelay = new System.Timers.Timer();
                }
                // Disabling the timer on every add stops any pending delayed-message tick; it is
                // created here when needed.
                _errorMessageDelay.Enabled = false;

                // With bNoAdd set, the list is cleared so this error becomes the only message.
                // Without it, a duplicate returns early and sends no update.
                if (bNoAdd)
                {
                    errors.Clear();
                }
                else if (errors.Contains(error))
                    return;

                errors.Add(error);
                sendErrorMessage();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Remove an error string in the error message system.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="bRemoveAll"></param>
        private void removeError(string error, bool bRemoveAll = false)
        {
            bool update = false;
            lock (errors)
            {
                if (bRemoveAll)
                {
                    errors.Clear();
                    update = true;
                }
                else if (errors.Contains(error))
                {
                    errors.Remove(error);
                    update = true;
                }
            }

            // The message is pushed outside the lock; sendErrorMessage reads the count without
            // locking, and getErrorString takes the lock again.
            if (update)
                sendErrorMessage();
        }

        /// <summary>
        /// Set the error message.
        /// </summary>
        private void sendErrorMessage()
        {
            string message = string.Empty;
            if (errors.Count != 0)
            {
                message = getErrorString();
            }
            // Every error is joined on its own line; an empty list sends an empty string so the
            // displayed message is cleared.
            if (User != null)
                User.ErrorMessage = message;
        }

        /// <summary>
        /// Remove all the error strings.
        /// </summary>
        public void removeAllErrors()
        {
            lock (errors)
            {
                errors.Clear();
            }
            sendErrorMessage();
        }

        /// <summary>
        /// Return the error string.
        /// </summary>
        /// <returns></returns>
        private string getErrorString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            lock (errors)
            {
                if (errors.Count == 0)
                {
                    return string.Empty;
                }

                for (int i = 0; i < errors.Count; ++i)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }
                    sb.Append(errors[i]);
                }
            }

            return sb.ToString();
        }

        #endregion

        #endregion
    }
}
