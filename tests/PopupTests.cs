/*
 * Drives the sequencer through LauncherSession scripts to exercise the channel popup, which is
 * opened by tapping a channel heading. Each test checks the result in up to three places: the text
 * and texture lines of "screen" snapshots, the pitch or onsets of the recorded audio, and the
 * active-sequence XML that the app writes under the session home. Screens cuts one script's output
 * into per-snapshot chunks. SavedChannel reads one channel back from the saved XML file. Frequency
 * estimates pitch from the recorded samples. Tap coordinates are screen pixels, and each constant
 * is named for the control it hits.
 */
using System.Text;
using System.Xml.Linq;
using static SequencerAndroid.Tests.LauncherSession;

namespace SequencerAndroid.Tests;

/// <summary>The channel popup and step pitch editing on the sequencer screen, through the launcher.</summary>
public class PopupTests
{
    const string SampleSnare2 = "tap 290 340";
    const string SampleGroupUp = "tap 340 450";
    const string SynthMode = "tap 720 30";
    const string PresetSine = "tap 422 346";

    /// <summary>
    /// Splitting on "screen " leaves whatever was printed before the first snapshot in element 0,
    /// so Skip(1) makes index 0 the first snapshot.
    /// </summary>
    static string[] Screens(string output)
    {
        return output.Split("screen ").Skip(1).ToArray();
    }

    /// <summary>The active sequence the app saved when it was left.</summary>
    static XElement SavedChannel(LauncherSession session, int channel)
    {
        // Single throws unless exactly one active-sequence.xml exists anywhere below .local, so a
        // missing save or a duplicate file fails the test here.
        string path = Directory.GetFiles(Path.Combine(session.Home, ".local"), "active-sequence.xml", SearchOption.AllDirectories).Single();
        // The file is read as UTF-16 (Encoding.Unicode). The channel argument is 1-based, so
        // SavedChannel(session, 2) returns the second channel element.
        return XElement.Parse(File.ReadAllText(path, Encoding.Unicode)).Element("channels").Elements("channel").ElementAt(channel - 1);
    }

    static double Frequency(short[] samples, int fromMs, int toMs)
    {
        // Milliseconds become sample indexes at 44.1 samples per ms. For example, 10..150 ms gives
        // indexes 441..6615.
        int from = fromMs * 441 / 10, to = toMs * 441 / 10, crossings = 0;
        // Counts only rising zero crossings (negative to non-negative), so each waveform cycle
        // adds one.
        for (int i = from + 1; i < to; i++) if (samples[i - 1] < 0 && samples[i] >= 0) crossings++;
        // Divides the crossings by the window length in seconds. A 440 Hz tone over 140 ms gives
        // about 61.6 crossings, so 61 or 62, which is about 436 to 443 Hz.
        return crossings * 1000.0 / (toMs - fromMs);
    }

    [Fact]
    public void HeadingOpensThePopupWhoseSampleTabPicksTheSampleTheChannelPlays()
    {
        var session = new LauncherSession();
        // The first snapshot is taken as soon as the popup opens. The second follows the Snare 2
        // pick and a group change. The step on channel 2 is then played for 300 ms so its audio
        // can be measured.
        string[] screens = Screens(session.Run("click buttonStartSequencer", Heading(2), "screen", SampleSnare2, SampleGroupUp, "screen",
            Edit, StepCell(2, 1), Play, "wait 300", Play));
        Assert.Contains("text \"Edit Channel\"", screens[0]);
        Assert.Contains("texture \"heading-background\" at 128,109 color 00FFFF", screens[0]);
        Assert.Contains("text \"Instruments\"", screens[1]);
        Assert.Contains("text \"Accord 1\"", screens[1]);
        Assert.Contains("text \"Snare 2\" at 132,117", screens[1]);
        // The window starts at 10 ms and ends before 300 ms, so it falls inside the step that was
        // just played.
        Assert.InRange(Frequency(session.Audio(), 10, 150), 430, 450);
    }

    [Fact]
    public void SynthModeAndAPresetMakeTheChannelPlayThePreset()
    {
        var session = new LauncherSession();
        // Picking the Sine preset in synth mode replaces the sample, and the final Play stop ends
        // the recording before the audio is read.
        string output = session.Run("click buttonStartSequencer", Heading(2), SynthMode, PresetSine, Edit, StepCell(2, 1), "screen", Play, "wait 600", Play);
        Assert.Contains("text \"Sine\" at 132,117", output);
        // The audio is measured from 200 to 400 ms, a later window than the sample test's 10 to
        // 150 ms.
        Assert.InRange(Frequency(session.Audio(), 200, 400), 250, 275);
        var synthesizer = SavedChannel(session, 2).Element("synthesizer");
        Assert.Equal("Sine", synthesizer.Element("preset-name").Value);
        Assert.Equal("200", synthesizer.Element("envelope").Element("attack").Value);
    }

    [Fact]
    public void SlidersAndWavesChangeTheSynthesizerAndFilters()
    {
        var session = new LauncherSession();
        // Each group is a tab tap followed by a control action, then a snapshot, so screens[0..3]
        // belong in turn to the attack slider, the cutoff tap and the two wave taps.
        string[] screens = Screens(session.Run("click buttonStartSequencer", Heading(2), SynthMode, PresetSine,
            "tap 500 60", "drag 200 322 100 0", "screen",
            "tap 620 60", "tap 200 178", "screen",
            "tap 300 60", "tap 350 140", "screen",
            "tap 400 60", "tap 350 140", "screen"));
        Assert.Contains("text \"Attack: 400.00\"", screens[0]);
        Assert.Contains("text \"Cutoff: 99.50\"", screens[1]);
        Assert.Contains("texture \"medium-gray-background\" at 328,112", screens[2]);
        Assert.Contains("texture \"medium-gray-background\" at 328,112", screens[3]);

        var channel = SavedChannel(session, 2);
        Assert.Equal("400", channel.Element("synthesizer").Element("envelope").Element("attack").Value);
        // Oscillators and LFOs are told apart by their name element, not by their position in the
        // XML.
        var osc1 = channel.Descendants("oscillator").First(o => o.Element("name").Value == "Osc 1");
        Assert.Equal(((int)WaveType.Sawtooth).ToString(), osc1.Element("wave-type").Value);
        var lfo1 = channel.Descendants("lfo").First(o => o.Element("name").Value == "LFO 1");
        // The LFO is expected to be active ("1") as well as set to sawtooth; the wave type is
        // stored as the enum's integer value.
        Assert.Equal(("1", ((int)WaveType.Sawtooth).ToString()), (lfo1.Element("active").Value, lfo1.Element("wave-type").Value));
        Assert.Equal("99.5", channel.Descendants("filter").First().Element("cutoff").Value);
    }

    [Fact]
    public void LfoTabOpensForAChannelReadBackWithoutAnLfoWave()
    {
        var session = new LauncherSession();
        // This first run only creates and saves the synth channel that the test then edits on
        // disk.
        session.Run("click buttonStartSequencer", Heading(2), SynthMode, PresetSine);
        string path = Directory.GetFiles(Path.Combine(session.Home, ".local"), "active-sequence.xml", SearchOption.AllDirectories).Single();
        var sequence = XElement.Parse(File.ReadAllText(path, Encoding.Unicode));
        // ElementAt(1) is channel 2. Its first LFO's wave type is overwritten with None, and the
        // file is written back as UTF-16 to match how it is read.
        sequence.Element("channels").Elements("channel").ElementAt(1).Descendants("lfo").First().Element("wave-type").Value = ((int)WaveType.None).ToString();
        File.WriteAllText(path, sequence.ToString(), Encoding.Unicode);

        // The second Run starts the app again, so it reads the edited file; the LFO tab must still
        // draw its "LFO 1:" label.
        string output = session.Run("click buttonStartSequencer", Heading(2), "tap 418 60", "screen");
        Assert.Contains("text \"LFO 1:\"", output);
    }

    [Fact]
    public void VolumeTabSetsVolumeMuteAndSolo()
    {
        var muted = new LauncherSession();
        // Channel 1 has a step at 1 and channel 2 has a step at 3. On channel 1's volume tab, one
        // tap changes the volume and another sets mute.
        string output = muted.Run("click buttonStartSequencer", StepCell(1, 1), StepCell(2, 3), Heading(1), "tap 300 60", "tap 380 330",
            "tap 260 140", Edit, "screen", Play, "wait 500", Play);
        Assert.Contains("text \"M \" at 132,84", output);
        // Onsets are rounded down to tens of ms. Only channel 2's step sounds (at 250), because
        // channel 1 is muted.
        Assert.Equal(new[] { 250 }, PlaybackTests.Onsets(muted.Audio()).Select(t => t / 10 * 10));
        Assert.Equal("1.03", SavedChannel(muted, 1).Element("volume").Value);

        var soloed = new LauncherSession();
        // The same two steps, but with channel 1 soloed. Only its onset at 0 remains, so the solo
        // silences channel 2.
        soloed.Run("click buttonStartSequencer", StepCell(1, 1), StepCell(2, 3), Heading(1), "tap 300 60", "tap 260 204", Edit, Play, "wait 500", Play);
        Assert.Equal(new[] { 0 }, PlaybackTests.Onsets(soloed.Audio()));
    }

    [Fact]
    public void ClosingThePopupReturnsTapsToTheGridAndTheSelectedChannelStays()
    {
        var session = new LauncherSession();
        // The second Edit closes the popup, so the StepCell tap after it reaches the grid and
        // highlights that step.
        string output = session.Run("click buttonStartSequencer", Heading(3), Edit, StepCell(3, 2), "screen");
        Assert.DoesNotContain("Edit Channel", output);
        Assert.Contains("\"step-box\" at 260,170 color 00FFFF", output);
        // The relaunch shows that channel 3's heading is still highlighted, so the selected
        // channel outlasts a restart.
        output = session.Run("click buttonStartSequencer", "wait 50", "screen");
        Assert.Contains("texture \"heading-background\" at 128,170 color 00FFFF", output);
    }

    [Fact]
    public void StepShiftedSevenPlaysAFifthHigherInPianoAndSliderModes()
    {
        // Both step edit modes run through the same script: spinner value "1" sets the shift with
        // a tap, and "0" sets it with a slider drag.
        foreach (var (mode, setShift) in new[] { ("1", "tap 672 24"), ("0", "drag 500 24 172 0") })
        {
            var session = new LauncherSession();
            // Steps 1 and 5 of channel 2 are activated. Edit is then toggled so the next tap on
            // step 5 opens it for pitch editing, and the shift is set while it is open.
            string output = session.Run("click buttonStartSequencer", Settings, "select stepEditModeSpinner " + mode, "back",
                Heading(2), SampleSnare2, Edit, StepCell(2, 1), StepCell(2, 5), Edit, StepCell(2, 5), setShift, "screen", Edit,
                Play, "wait 800", Play);
            Assert.Contains("texture \"step-editing\" at 368,109", output);
            Assert.Contains("text \"Shift +7\"", output);
            var audio = session.Audio();
            Assert.InRange(Frequency(audio, 10, 150), 430, 450);
            // Step 5 should sound 7 semitones above step 1: 440 × 2^(7/12) ≈ 659 Hz, which lies in
            // the 640 to 680 range.
            Assert.InRange(Frequency(audio, 505, 600), 640, 680);
        }
    }

    [Fact]
    public void WithoutThePackThePopupHasTwoWavePagesAndOnlyPresets1()
    {
        string[] screens = Screens(new LauncherSession().Run("click buttonStartSequencer", Heading(2), SynthMode, "screen",
            "tap 300 60", "screen", "tap 670 150", "screen", "tap 670 150", "screen"));
        Assert.Contains("text \"Bass 1\"", screens[0]);
        Assert.DoesNotContain("Presets 1", screens[0]);
        Assert.DoesNotContain("Bagpipe 1", screens[0]);
        // Picks the first wave texture drawn at y 136 as a fingerprint of the page being shown.
        string FirstWave(string screen) => screen.Split('\n').First(l => l.Contains("\"wave-") && l.Contains(",136"));
        Assert.NotEqual(FirstWave(screens[1]), FirstWave(screens[2]));
        // The third page matches the first, so paging cycles through exactly two pages.
        Assert.Equal(FirstWave(screens[1]), FirstWave(screens[3]));
    }
}
