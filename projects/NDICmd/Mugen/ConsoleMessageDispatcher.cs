/*
 * Answers the app's message and popup requests on the console; every method completes
 * synchronously through Task.FromResult. In interactive mode, prompts read from the keyboard.
 * Otherwise Prompt answers by itself: it first tries an interceptor registered for the message id,
 * then answers Yes to Yes/No questions and OK to everything else. Without interactive mode, Log
 * prints nothing and GetDirectoryAsync returns an empty string.
 */
using System;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.NDI.UI.Dialogs;
using static Cyletec.NDI.UI.Dialogs.MessageWithSubMessagesPopup;

namespace Cyletec.Mugen
{
    public class ConsoleMessageDispatcher : IMessageDispatcher
    {
        readonly IGlobalAppState _gs;
        /// <summary>
        /// Maps message ids to functions that supply the answer in non-interactive mode; id 0 is
        /// never looked up.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<int, Func<string, PopupResult>> _interceptors
                = new System.Collections.Generic.Dictionary<int, Func<string, PopupResult>>();


        public ConsoleMessageDispatcher(IGlobalAppState gs)
        {
            _gs = gs;
        }

        public Task<string> GetDirectoryAsync()
        {
            if (_gs.InteractiveMode)
            {
                System.Console.WriteLine("Enter a directory: ");
                return Task.FromResult(System.Console.ReadLine());
            }
            else
            {
                return Task.FromResult(string.Empty);
            }
        }

        public void Log(string message)
        {
            if (_gs.InteractiveMode)
            {
                System.Console.WriteLine(message);
            }
        }

        public void RegisterInterceptor(int id, Func<string, PopupResult> action)
        {
            // Registering an id that is already present replaces its earlier function.
            _interceptors[id] = action;
        }

        public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0)
        {
            // Show prints its message in either mode; the title and icon are not printed.
            System.Console.WriteLine(message);
            return Task.FromResult(Prompt(buttons, message, id));
        }

        public Task<PopupResult> ShowError(System.Exception ex, int id = 0)
        {
            return ShowError(ex.GetMessage(), id);
        }

        public Task<PopupResult> ShowError(string message, int id = 0)
        {
            // The message is printed here only in interactive mode, so a non-interactive
            // run shows nothing unless an interceptor writes it.
            Log(message);
            // Interactive mode still waits for ENTER after an error.
            return Task.FromResult(Prompt(PopupButtons.OK, message, id));
        }

        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, System.Collections.Generic.IEnumerable<SubMessage> subMessages, System.Collections.Generic.IEnumerable<PopupButton> buttons, PopupIcon icon)
        {
            if (!string.IsNullOrEmpty(message))
                System.Console.WriteLine(message);

            PrintSubMessages(subMessages);

            // This overload always prompts with OK buttons, and neither overload passes a message
            // or id, so interceptors are never consulted for sub-message popups.
            return Task.FromResult(Prompt(PopupButtons.OK));
        }

        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, System.Collections.Generic.IEnumerable<SubMessage> subMessages, PopupButtons buttons, PopupIcon icon)
        {
            if (!string.IsNullOrEmpty(message))
                System.Console.WriteLine(message);

            PrintSubMessages(subMessages);

            return Task.FromResult(Prompt(buttons));
        }

        void PrintSubMessages(System.Collections.Generic.IEnumerable<SubMessage> subMessages)
        {
            foreach (var sub in subMessages)
            {
                if (!string.IsNullOrEmpty(sub.Title))
                    System.Console.WriteLine(sub.Title);

                if (!string.IsNullOrEmpty(sub.Message))
                    System.Console.WriteLine(sub.Message);

                System.Console.WriteLine();
            }
        }

        PopupResult Prompt(PopupButtons buttons, string message = null, int id = 0)
        {
            if (!_gs.InteractiveMode)
            {
                // An interceptor is used only when the message is non-empty, the id is non-zero
                // and registered. Example: ShowError("disk full", 7) with id 7 registered returns
                // whatever that function returns.
                if (!string.IsNullOrEmpty(message) && id != 0 && _interceptors.ContainsKey(id))
                {
                    return _interceptors[id](message);
                }
                else if (buttons == PopupButtons.YesNo)
                {
                    // The automatic Yes is echoed as Y on the console.
                    System.Console.WriteLine("Y");
                    return PopupResult.Yes;
                }
                else
                {
                    return PopupResult.OK;
                }
            }


            // An interactive OK waits for a whole line of input.
            if (buttons == PopupButtons.OK)
            {
                System.Console.WriteLine("Press ENTER to continue.");
                System.Console.ReadLine();
                return PopupResult.OK;
            }
            else if (buttons == PopupButtons.YesNo)
            {
                // Loops until Y or N is pressed. Enter prompts again with no extra newline, while
                // any other key adds a newline before the next prompt.
                while (true)
                {
                    System.Console.Write("Y or N: ");
                    ConsoleKeyInfo info = System.Console.ReadKey();
                    if (info.Key == ConsoleKey.Y)
                    {
                        System.Console.Write(Environment.NewLine);
                        return PopupResult.Yes;
                    }
                    else if (info.Key == ConsoleKey.N)
                    {
                        System.Console.Write(Environment.NewLine);
                        return PopupResult.No;
                    }
                    else if (info.Key != ConsoleKey.Enter)
                    {
                        System.Console.WriteLine();
                    }
                }
            }

            // In interactive mode, button sets other than OK and YesNo return OK without waiting.
            return PopupResult.OK;
        }
    }
}
