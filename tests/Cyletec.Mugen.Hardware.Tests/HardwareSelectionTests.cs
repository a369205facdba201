/*
 * Checks that the hardware selection page lets the user pick devices of only one platform at a
 * time. Rows are built from a small IDevice and random platform GUIDs. After each change to
 * IsSelected, the test calls OnSelectedHardwareItemsChanged, then checks which rows stay selected
 * and enabled, the SelectedHardwareItems list, and CanGoNext.
 */
using System;
using System.Linq;
using Cyletec.Mugen;
using Xunit;

/// <summary>The hardware tab's selection page: the devices picked together must be of one platform.</summary>
[Collection("kit")] // the kit loads the plug-ins before PlatformServices first looks for them
public class HardwareSelectionTests
{
    /// <summary>
    /// A minimal device whose Location repeats its Name.
    /// </summary>
    class Unit : IDevice
    {
        public string Name { get; set; }
        public string Type => "kit";
        public string Location => Name;
    }

    /// <summary>
    /// Wraps a DeviceFound that carries only a platform and a device; its other two arguments are
    /// null.
    /// </summary>
    static SelectableItem<DeviceFound> Row(Guid platform, string name) =>
        new SelectableItem<DeviceFound>(new DeviceFound(platform, null, new Unit { Name = name }, null));

    [Fact]
    public void Selection_KeepsToThePlatformPickedFirst_UntilCleared()
    {
        var page = new HardwareSelectionControlViewModel(new HardwareState(new HardwareEngine()));
        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        var a1 = Row(a, "a1"); var a2 = Row(a, "a2"); var b1 = Row(b, "b1");
        foreach (var row in new[] { a1, a2, b1 })
            page.MergedHardwareList.Add(row);
        Assert.False(page.CanGoNext);

        // a1 and b1 are picked together. The page keeps a1, unselects and disables b1 (the other
        // platform), and leaves a2 enabled.
        a1.IsSelected = b1.IsSelected = true;
        page.OnSelectedHardwareItemsChanged();
        Assert.False(b1.IsSelected);
        Assert.False(b1.IsEnabled);
        Assert.True(a2.IsEnabled);
        Assert.Equal(new[] { a1.Item }, page.SelectedHardwareItems);
        Assert.True(page.CanGoNext);

        a1.IsSelected = false;
        page.OnSelectedHardwareItemsChanged();
        // Clearing every selection enables all rows again.
        Assert.True(page.MergedHardwareList.All(r => r.IsEnabled));

        b1.IsSelected = true;
        page.OnSelectedHardwareItemsChanged();
        // Picking b1 now disables the rows of platform a.
        Assert.False(a1.IsEnabled);
        Assert.True(b1.IsEnabled);
    }
}
