/*
 * Keeps the user's pins in the "Pins" setting and exposes them as an observable read-only
 * collection. The constructor builds the collection on the WPF UI thread when an application
 * exists. Each change takes one lock, edits the collection, then writes the whole list back to
 * settings. Launching and validity checks go to the launcher that the factory picks by each pin's
 * LaunchType.
 */
using Cyletec.Mugen;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Cyletec.NDI.UI.Pinning
{
#pragma warning disable 1591 // don't require public type comments
  public class PinService : IPinService
  {
    private const string PinsSetting = "Pins";
    private readonly IMugenSettings _settings;
    private readonly object _pinLock = new object();
    private readonly IPinLauncherFactory _pinLauncherFactory;
    private NDISynchronizedObservableCollection<Pin> _pins;
    private SynchronizationContext uiContext;

    public PinService(IMugenSettings settings, IPinLauncherFactory pinLauncherFactory)
    {
      Argument.ValidateNotNull(() => settings);
      Argument.ValidateNotNull(() => pinLauncherFactory);

      _settings = settings;
      _pinLauncherFactory = pinLauncherFactory;

      LoadService();
    }

    public NDIReadOnlyObservableCollection<Pin> Pins { get; private set; }

    public void Pin(Pin pin)
    {
      lock (_pinLock)
      {
        Argument.ValidateNotNull(() => pin);

        // Each call gives the pin a new id, even if the same object was pinned before.
        pin.PinId = Guid.NewGuid();
        _pins.Add(pin);
        SavePins();
      }
    }

    public void Unpin(Pin pin)
    {
      lock (_pinLock)
      {
        _pins.Remove(pin);
        pin.PinId = Guid.Empty;
        SavePins();
      }
    }

    public void UnpinAll()
    {
      lock (_pinLock)
      {
        _pins.Clear();
        SavePins();
      }
    }

    public void UnpinInvalidPins()
    {
      lock (_pinLock)
      {
        if (_pins.Any())
        {
          // ToList collects the invalid pins first, because Unpin removes from _pins and changing
          // a collection while it is being enumerated would throw. Unpin takes the same lock
          // again, which C# lock allows on the owning thread.
          foreach (var pin in _pins.Where(pin => !_pinLauncherFactory.GetLauncher(pin.LaunchType).IsPinValid(pin).Result).ToList())
          {
            Unpin(pin);
          }
          SavePins();
        }
      }
    }

    public Task LaunchPinAsync(Pin pin)
    {
      Argument.ValidateNotNull(() => pin);
      return _pinLauncherFactory.GetLauncher(pin.LaunchType).LaunchAsync(pin);
    }

    private void LoadService()
    {
      lock (_pinLock)
      {
        var createPins = new Action(() =>
        {
          _pins = new NDISynchronizedObservableCollection<Pin>(LoadPins(), SynchronizationContext.Current);
          Pins = new NDIReadOnlyObservableCollection<Pin>(_pins);
          uiContext = SynchronizationContext.Current;
        });
        if (Application.Current != null)
        {
          // Wait blocks until the delegate has run on the UI thread, so
          // SynchronizationContext.Current there is the dispatcher's context and Pins is set when
          // the constructor returns.
          Application.Current.Dispatcher.InvokeAsync(createPins).Wait();
        }
        else
        {
          // Without a WPF application the collection is built on the calling thread with its
          // current context, which may be null.
          createPins();
        }
      }
    }

    private IEnumerable<Pin> LoadPins()
    {
      // A missing setting gives an empty sequence; otherwise the stored list is read, with an
      // empty list as the fallback.
      return _settings.ContainsSetting(PinsSetting) ? _settings.GetSettingValue(PinsSetting, new List<Pin>().ToList()) : Enumerable.Empty<Pin>();
    }

    private void SavePins()
    {
      _settings.AddOrUpdateSetting(PinsSetting, _pins.ToList());
    }

#pragma warning disable 169 // Disable warning CS0169 "field never used"

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    private void SynchronizedAdd(Pin pin)
    {
      uiContext.Send(x => _pins.Add(pin), null);
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    private void SynchronizedRemove(Pin pin)
    {
      uiContext.Send(x => _pins.Remove(pin), null);
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    private void SynchronizedClear()
    {
      uiContext.Send(x => _pins.Clear(), null);
    }

#pragma warning restore 169
  }
#pragma warning restore 1591 // restore comment requirement
}
