/*
 * Bindable description of one popup button: its text, its command, and whether it is the default
 * or a secondary choice. Each setter raises change notification through Prism's SetProperty.
 */
using Cyletec.Mugen;
using Prism.Mvvm;
using System;
using System.Windows.Input;

namespace Cyletec.NDI.UI.Dialogs
{
  public class PopupButton : BindableBase
  {
    private string _text;
    private bool _isDefault;
    private ICommand _command;
    private bool _isSecondary;

    /// <summary>
    /// Leaves Command null; the sub-message Show overload supplies a closing command for such
    /// buttons.
    /// </summary>
    public PopupButton()
    {
    }

    /// <summary>
    /// The two-argument form makes the button the default.
    /// </summary>
    public PopupButton(string text, Action action) : this(text, action, true)
    {
    }

    /// <summary>
    /// Wraps the action in a RelayCommand.
    /// </summary>
    public PopupButton(string text, Action action, bool isDefault) : this(text, new RelayCommand(action), isDefault)
    {
    }

    public PopupButton(string text, ICommand command, bool isDefault)
    {
      Text = text;
      Command = command;
      IsDefault = isDefault;
    }

    public string Text
    {
      get { return _text; }
      set { SetProperty(ref _text, value); }
    }

    public bool IsDefault
    {
      get { return _isDefault; }
      set { SetProperty(ref _isDefault, value); }
    }

    public ICommand Command
    {
      get { return _command; }
      set { SetProperty(ref _command, value); }
    }

    public bool IsSecondary
    {
      get { return _isSecondary; }
      set { SetProperty(ref _isSecondary, value); }
    }
  }
}
