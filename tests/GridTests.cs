/*
 * Drives the sequencer screen end to end through LauncherSession. Each test types launcher
 * commands: clicks, taps at the control positions LauncherSession defines, waits, screen dumps,
 * back and spinner selections. Screen dumps are cut out of the printed text and searched for
 * textures and text drawn at given pixel positions and colors. Sound is checked from the WAV the
 * launcher wrote into the session's home, reduced to onset times in milliseconds. Calling Run
 * again on the same session restarts the app in the same home, and the save-and-return test
 * depends on that.
 */
using static SequencerAndroid.Tests.LauncherSession;

namespace SequencerAndroid.Tests;

/// <summary>The sequencer screen, driven through the launcher.</summary>
public class GridTests
{
    /// <summary>
    /// Returns the times, in milliseconds, where the session's recorded audio starts after at least
    /// 20 ms of silence.
    /// </summary>
    static List<int> Onsets(LauncherSession session)
    {
        return PlaybackTests.Onsets(session.Audio());
    }

    /// <summary>
    /// The text printed before the first "screen " is dropped, so element 0 is the first dump and
    /// each element runs up to the next one.
    /// </summary>
    static string[] Screens(string output)
    {
        return output.Split("screen ").Skip(1).ToArray();
    }

    static string[] Repeat(string command, int times)
    {
        return Enumerable.Repeat(command, times).ToArray();
    }

    [Fact]
    public void StartOpensTheGridAndHelpComesBackToIt()
    {
        string[] screens = Screens(new LauncherSession().Run("click buttonStartSequencer", "wait 50", "screen", Help, "screen", "back", "screen"));
        Assert.StartsWith("ActivityGame", screens[0]);
        // 120 is the tempo the grid starts with, shown at 72,104.
        Assert.Contains("text \"120\" at 72,104", screens[0]);
        Assert.Contains("text \"1\" at 240,10", screens[0]);
        Assert.Contains("text \"Kick 1\"", screens[0]);
        Assert.Contains("text \"Tom 1\"", screens[0]);
        // The count is six channel rows of 16 steps plus one more step-box; the second-block test
        // finds that extra one in the top row over the shown block.
        Assert.Equal(6 * 16 + 1, System.Text.RegularExpressions.Regex.Matches(screens[0], "\"step-box\"").Count);
        Assert.StartsWith("ActivityHelp", screens[1]);
        Assert.StartsWith("ActivityGame", screens[2]);
    }

    [Fact]
    public void TappedStepsPlayAtTheirTimesUntilPaused()
    {
        var session = new LauncherSession();
        // Step 3 is tapped twice, which turns it on and off again, so only steps 1 and 5 are left
        // active.
        string output = session.Run("click buttonStartSequencer", StepCell(1, 1), StepCell(1, 5), StepCell(1, 3), StepCell(1, 3), "screen",
            Play, "wait 1200", Play, "wait 400");
        // Each tap lands 18 px right of and 30 px below the drawn cell: StepCell(1, 5) taps 386,78
        // and the cell is drawn at 224 + 36 * 4 = 368, 48.
        Assert.Contains("\"step-box\" at 224,48 color 00FFFF", output);
        Assert.Contains("\"step-box\" at 368,48 color 00FFFF", output);
        // The newline right after the position shows the cell toggled off is drawn with no color.
        Assert.Contains("\"step-box\" at 296,48\n", output);
        var onsets = Onsets(session);
        // At 120 BPM a step is 60000 / 120 / 4 = 125 ms, so steps 1 and 5 are 500 ms apart. The
        // 16-step sequence lasts 2000 ms, so step 1 does not come round again before the second
        // Play pauses at about 1200 ms.
        Assert.InRange(onsets.Count, 2, 2);
        Assert.InRange(onsets[1] - onsets[0], 490, 510);
        // The file stops growing at the pause, so it holds between 1 and 1.5 seconds of samples
        // (44100 to 66150).
        Assert.InRange(session.Audio().Length, 44100, 44100 * 3 / 2);
    }

    [Fact]
    public void TempoButtonsChangeTheTempoWithin31To179()
    {
        var session = new LauncherSession();
        // 100 presses down from 120 and 160 presses up are more than enough to reach both ends, so
        // the display must stop at 31 and 179. Adjacent steps 1 and 2 make the onset gap one step
        // long.
        string[] commands = new[] { "click buttonStartSequencer", StepCell(1, 1), StepCell(1, 2) }
            .Concat(Repeat(TempoDown, 100)).Concat(new[] { "screen", Play, "wait 700", Play })
            .Concat(Repeat(TempoUp, 160)).Concat(new[] { "screen" }).ToArray();
        string[] screens = Screens(session.Run(commands));
        Assert.Contains("text \"31\" at 72,104", screens[0]);
        Assert.Contains("text \"179\" at 72,104", screens[1]);
        var onsets = Onsets(session);
        // 31 BPM: a step is 60000 / 31 / 4 = 483 ms.
        Assert.InRange(onsets[1] - onsets[0], 475, 495);
    }

    [Fact]
    public void SecondBlockShowsBarsFiveToEightAndPlaysAfterTheFirst()
    {
        var session = new LauncherSession();
        // Choosing item 1 of blocksSpinner on the settings screen makes a second block, which
        // Block(2) (a tap at 294,24) then shows. Step 1 is set in each block.
        string[] screens = Screens(session.Run("click buttonStartSequencer", Settings, "select blocksSpinner 1", "back",
            StepCell(1, 1), Block(2), StepCell(1, 1), "wait 50", "screen", Play, "wait 2300", Play));
        Assert.Contains("texture \"step-box\" at 272,0 color 00FFFF", screens[0]);
        // The block 2 label sits 48 px right of block 1's label at 240,10.
        Assert.Contains("text \"2\" at 288,10", screens[0]);
        Assert.Contains("\"step-box\" at 224,48 color 00FFFF", screens[0]);
        var onsets = Onsets(session);
        Assert.Equal(2, onsets.Count);
        // The two onsets are 16 steps of 125 ms apart, which is one block.
        Assert.InRange(onsets[1] - onsets[0], 1990, 2010);
    }

    [Fact]
    public void LockRepeatsTheShownBlockUnlockGoesOnAndResetClearsTheShownBlock()
    {
        var session = new LauncherSession();
        // 59 presses up take the tempo from 120 to 179. Lock is pressed while block 1 is shown,
        // and pressed again during the loop to unlock.
        string[] commands = new[] { "click buttonStartSequencer", Settings, "select blocksSpinner 1", "back" }
            .Concat(Repeat(TempoUp, 59))
            .Concat(new[] { StepCell(1, 1), LauncherSession.Lock, Play, "wait 1700", LauncherSession.Lock, "wait 2200", Play, "wait 300",
                Block(2), StepCell(2, 1), Block(1), Reset, "screen", Block(2), "wait 50", "screen" }).ToArray();
        string[] screens = Screens(session.Run(commands));
        var onsets = Onsets(session);
        // 179 BPM: a step is 83 ms, a block of 16 steps 1328 ms; unlocked, the sequence is 2656 ms.
        Assert.InRange(onsets[1] - onsets[0], 1318, 1338);
        // After unlocking, playback goes on through the empty second block, so the next onset
        // comes only when block 1 comes round again.
        Assert.DoesNotContain(onsets, t => t > onsets[1] + 200 && t < onsets[1] + 2600);
        Assert.Contains(onsets, t => t > onsets[1] + 2600);
        // Reset cleared block 1 while it was shown, so its step 1 cell has no color, while channel
        // 2 of block 2 keeps the step set before.
        Assert.DoesNotContain("\"step-box\" at 224,48 color", screens[0]);
        // 109 is 48 + 61, the row of channel 2.
        Assert.Contains("\"step-box\" at 224,109 color 00FFFF", screens[1]);
    }

    [Fact]
    public void LeavingSavesTheSequenceAndPlaybackGoesOnAfterComingBack()
    {
        var session = new LauncherSession();
        // The same session is reused below, so its second Run restarts the app in this home and
        // finds the sequence saved when the app was left.
        session.Run("click buttonStartSequencer", StepCell(1, 1), Play, "wait 300", Settings, "wait 300", "back", "wait 2000");
        Assert.True(Onsets(session).Count >= 2, "playback went on after the settings screen");

        string output = session.Run("click buttonStartSequencer", "wait 50", "screen");
        Assert.Contains("\"step-box\" at 224,48 color 00FFFF", output);
    }

    [Fact]
    public void TimingBarMovesAndEqualizerShowsTheSound()
    {
        // All 16 steps of channel 2 (Snare 1, a long noise) are set, so there is sound at both
        // screen dumps, taken 300 ms apart.
        string[] commands = new[] { "click buttonStartSequencer" }
            .Concat(Enumerable.Range(1, 16).Select(step => StepCell(2, step)))
            .Concat(new[] { Play, "wait 400", "screen", "wait 300", "screen" }).ToArray();
        string[] screens = Screens(new LauncherSession().Run(commands));
        // Takes the x of the first timing-bar drawn in each dump. int.Parse throws when a dump has
        // no timing bar.
        int[] bars = screens.Select(s => int.Parse(System.Text.RegularExpressions.Regex.Match(s, "\"timing-bar\" at (\\d+)").Groups[1].Value)).ToArray();
        Assert.True(bars[1] > bars[0], "the timing bar moved on");
        Assert.Contains("texture \"bar\"", screens[1]);
    }

    [Fact]
    public void TimingBarStandsOnTheHeardStepAfterComingBackWhilePlaying()
    {
        string output = new LauncherSession().Run("click buttonStartSequencer", StepCell(1, 1), Play, "wait 500", "back", "wait 1500",
            "click buttonStartSequencer", "wait 200", "screen");
        // 700 ms played is step 6, whose bar is at 224 + 36 * 5.
        var bar = System.Text.RegularExpressions.Regex.Match(output, "\"timing-bar\" at (\\d+)");
        Assert.True(bar.Success, "the timing bar is drawn");
        // The range runs from step 6 at 404 to step 7 at 440, allowing one step of lag.
        Assert.InRange(int.Parse(bar.Groups[1].Value), 404, 440);
    }
}
