/*
 * Builds an EditChannelPopup directly, not through the launcher, feeds it layout-space taps, and
 * reads what it draws. This checks that wave pages and preset groups grow only after Purchases
 * reports the pro pack as owned. After each tap the popup commits its changes and clears its
 * selection, then draws into a fresh 800×480 device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SequencerAndroid;

namespace SequencerAndroid.Tests;

public class PurchaseTests
{
    /// <summary>Taps a popup in layout space, then lists what it draws.</summary>
    static List<string> TapAndDraw(EditChannelPopup popup, float x, float y)
    {
        popup.TapUpdate(new Vector2(x, y));
        popup.CommitChanges();
        popup.ClearSelected();
        var device = new GraphicsDevice(800, 480);
        popup.Draw(new SpriteBatch(device));
        // Each drawn record is reduced to its text, or to its texture name when it has no text.
        return device.LastFrame.Select(r => r.Text ?? r.Texture).ToList();
    }

    /// <summary>Pages Osc 1's waves up until a page repeats; returns how many pages there are.</summary>
    static int WavePages(EditChannelPopup popup)
    {
        // A tap at 400,300 comes before the paging loop; its own draw output is discarded.
        TapAndDraw(popup, 400, 300);
        var pages = new List<string>();
        while (true)
        {
            string page = string.Join(",", TapAndDraw(popup, 340, 680).Where(t => t.StartsWith("wave-")));
            // The loop stops at the first page signature seen before and returns the number of
            // distinct pages. It ends only if the pages cycle.
            if (pages.Contains(page)) return pages.Count;
            pages.Add(page);
        }
    }

    static EditChannelPopup NewPopup()
    {
        var channel = TestApp.NewSequence(4, 1).Channels[0];
        channel.SoundMode = SoundMode.Synth;
        return new EditChannelPopup(480, 800) { SelectedChannel = channel };
    }

    [Fact]
    public void ProPackPagesOnlyOnceTheStoreSaysOwned()
    {
        TestApp.Initialize();
        // Starts with the pro pack not owned, which the assertion below checks.
        Purchases.Initialize();
        Assert.False(Purchases.ProPack);
        var popup = NewPopup();
        Assert.Equal(2, WavePages(popup));
        Assert.Contains("Bass 1", TapAndDraw(popup, 400, 200));
        // Both preset group taps still show only the basic group: Bass 1, and no Bagpipe 1.
        foreach (var drawn in new[] { TapAndDraw(popup, 20, 340), TapAndDraw(popup, 20, 180) })
        {
            Assert.Contains("Bass 1", drawn);
            Assert.DoesNotContain("Bagpipe 1", drawn);
        }

        // Marking the pack owned takes effect only after PollLicenseInfo, and the checks after it
        // use a newly built popup.
        Store.BillingService.MarkOwnedForTest(Purchases.ProPackKey);
        Purchases.PollLicenseInfo();
        popup = NewPopup();
        Assert.Equal(4, WavePages(popup));
        TapAndDraw(popup, 400, 200);
        Assert.Contains("Bagpipe 1", TapAndDraw(popup, 20, 340));
        Assert.Contains("Presets 1", TapAndDraw(popup, 20, 340));
        Assert.Contains("Presets 2", TapAndDraw(popup, 20, 180));
        Assert.Contains("Presets 1", TapAndDraw(popup, 20, 180));
    }
}
