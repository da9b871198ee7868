/*
 * Each check builds a sequence in this process, then plays it for a set time or through a callback
 * that pauses, resumes or retempos the stream. It then measures the written samples at 44100 per
 * second: Peak for loudness in a window, Frequency for pitch and Onsets for step starts. Play
 * points SEQUENCER_AUDIO_OUT at a new temp file for the whole process, so that path is shared
 * state. SequencerAssets.SoundSamples and ModifiedSoundSamples.Samples, reached through their
 * types, are shared across tests too.
 */
using SequencerAndroid;

namespace SequencerAndroid.Tests;

/// <summary>
/// Plays sequences through SequenceStream into the stand-in AudioTrack and reads the WAV it wrote.
/// </summary>
public class PlaybackTests
{
    const int Rate = 44100;

    static short[] Play(Sequence sequence, int milliseconds, Action<SequenceStream> during = null)
    {
        // A new file name for each call keeps one play's output from mixing into the next.
        string path = Path.Combine(Path.GetTempPath(), "seq-" + Guid.NewGuid() + ".wav");
        Environment.SetEnvironmentVariable("SEQUENCER_AUDIO_OUT", path);
        var stream = new SequenceStream { Sequence = sequence };
        stream.UpdateTempo(sequence.Tempo);
        stream.Play(TimeSpan.Zero);
        if (during != null) during(stream);
        else Thread.Sleep(milliseconds);
        stream.Pause();
        // Waits 150 ms after pausing before the file is read.
        Thread.Sleep(150);
        return ReadWav(path);
    }

    internal static short[] ReadWav(string path)
    {
        var bytes = File.ReadAllBytes(path);
        // Reads the 44-byte header layout WriteWav produces: the data size at offset 40 and 16-bit
        // samples from offset 44.
        int dataBytes = BitConverter.ToInt32(bytes, 40);
        var samples = new short[dataBytes / 2];
        Buffer.BlockCopy(bytes, 44, samples, 0, dataBytes);
        return samples;
    }

    /// <summary>Largest absolute sample between two times in milliseconds.</summary>
    internal static int Peak(short[] samples, int fromMs, int toMs)
    {
        // Converts milliseconds to sample indexes, for example 40 ms to 1764. The upper bound is
        // clamped to the data's length but the lower one is not.
        int from = fromMs * Rate / 1000, to = Math.Min(samples.Length, toMs * Rate / 1000);
        int peak = 0;
        for (int i = from; i < to; i++) peak = Math.Max(peak, Math.Abs((int)samples[i]));
        return peak;
    }

    /// <summary>The frequency of a tone, from its rising zero crossings between two times.</summary>
    static double Frequency(short[] samples, int fromMs, int toMs)
    {
        int from = fromMs * Rate / 1000, to = toMs * Rate / 1000, crossings = 0;
        for (int i = from + 1; i < to; i++) if (samples[i - 1] < 0 && samples[i] >= 0) crossings++;
        // Rising crossings per millisecond, times 1000, give Hz. A 441 Hz tone over 100 ms gives
        // 44 or 45 crossings, so 440 or 450.
        return crossings * 1000.0 / (toMs - fromMs);
    }

    static short[] Sine(double frequency, int length)
    {
        return Enumerable.Range(0, length).Select(i => (short)(20000 * Math.Sin(2 * Math.PI * frequency * i / Rate))).ToArray();
    }

    [Fact]
    public void SampledStepsSoundAtTheirTimesUnlessMutedOrOutsideSolo()
    {
        var sequence = TestApp.NewSequence(4, 2);
        sequence.Channels[0].GetStepAtIndex(0).Active = true;
        sequence.Channels[0].GetStepAtIndex(4).Active = true;
        // With 125 ms steps, step 0 sounds at 0 ms and step 4 at 500 ms; each sound must be over
        // before the next window begins.
        var samples = Play(sequence, 700);
        Assert.True(Peak(samples, 0, 40) > 10000);
        Assert.Equal(0, Peak(samples, 50, 495));
        Assert.True(Peak(samples, 500, 540) > 10000);
        Assert.Equal(0, Peak(samples, 550, 700));

        sequence.Channels[0].Mute = true;
        Assert.Equal(0, Peak(Play(sequence, 300), 0, 300));

        sequence.Channels[0].Mute = false;
        sequence.Channels[1].GetStepAtIndex(2).Active = true;
        sequence.Channels[1].Solo = true;
        // Both the channel's Solo and the sequence's SoloMode are set. Channel 0's step at 0 ms is
        // then silent, and only channel 1's step 2 at 250 ms sounds.
        sequence.SoloMode = true;
        samples = Play(sequence, 400);
        Assert.Equal(0, Peak(samples, 0, 245));
        Assert.True(Peak(samples, 250, 290) > 10000);
    }

    [Fact]
    public void SynthesizedStepSoundsItsPitchUnderItsEnvelopeAndAnOctaveUpWhenShifted()
    {
        var sequence = TestApp.NewSequence(4, 1);
        var channel = sequence.Channels[0];
        channel.SoundMode = SoundMode.Synth;
        channel.ApplyPreset(PresetDefinitions.Presets["Sine"]);
        channel.GetStepAtIndex(0).Active = true;
        channel.GetStepAtIndex(8).Active = true;
        channel.GetStepAtIndex(8).Shift = 12;
        var samples = Play(sequence, 1700);

        Assert.InRange(Frequency(samples, 200, 400), 250, 275);
        Assert.True(Peak(samples, 0, 20) < Peak(samples, 200, 300) / 2, "the attack rises");
        // The step at 0 ms must have faded out before step 8 at 1000 ms.
        Assert.True(Peak(samples, 700, 990) < 200, "the release has ended");
        // Shift 12 must double the measured pitch, from the 250 to 275 range to 500 to 550.
        Assert.InRange(Frequency(samples, 1200, 1400), 500, 550);
    }

    static Sequence SineNote()
    {
        var sequence = TestApp.NewSequence(4, 1);
        sequence.Channels[0].SoundMode = SoundMode.Synth;
        sequence.Channels[0].ApplyPreset(PresetDefinitions.Presets["Sine"]);
        sequence.Channels[0].GetStepAtIndex(0).Active = true;
        return sequence;
    }

    [Fact]
    public void SynthChannelReadBackFromXmlPlaysItsWholeEnvelope()
    {
        var sequence = SineNote();
        sequence.Channels[0].Synthesizer.Envelope.GateTime = 2000;
        sequence.Channels[0].Synthesizer.Invalidate();

        var samples = Play(Sequence.LoadXml(Sequence.GetXml(sequence)), 1500);
        // Only a gate time of 2000 that survived the XML round trip keeps the note sounding at
        // 1000 to 1400 ms.
        Assert.True(Peak(samples, 1000, 1400) > 5000, "the note goes on past the default envelope");
    }

    [Fact]
    public void LfoSwitchedOffLeavesTheNoteAsWithoutIt()
    {
        int plain = Peak(Play(SineNote(), 500), 200, 500);
        var sequence = SineNote();
        var synth = sequence.Channels[0].Synthesizer;
        synth.Lfo1.Target = LfoTarget.Volume;
        synth.Lfo1.Amount = 1.0;
        synth.Lfo1.Rate = 2.5;
        synth.SetLfoActive("LFO 1", true);
        synth.ApplyLfoTargets();
        // A quarter of the LFO's cycle, as the mix reads it while the LFO is on.
        for (int i = 0; i < Rate / 10; i++) synth.ReadNext();
        synth.SetLfoActive("LFO 1", false);
        synth.ApplyLfoTargets();
        synth.Invalidate();

        // Allows 5% either way of the peak the note has when no LFO was ever set.
        Assert.InRange(Peak(Play(sequence, 500), 200, 500), plain * 0.95, plain * 1.05);
    }

    [Fact]
    public void EverySynthChannelPlayingTogetherFillsItsCache()
    {
        var sequence = TestApp.NewSequence(2, 2);
        foreach (var channel in sequence.Channels)
        {
            channel.SoundMode = SoundMode.Synth;
            channel.ApplyPreset(PresetDefinitions.Presets["Sine"]);
            for (int i = 0; i < 8; i++) channel.GetStepAtIndex(i).Active = true;
        }
        Play(sequence, 1500);
        // Eight steps on both synth channels at once must leave every channel's AudioCache
        // complete.
        Assert.All(sequence.Channels, channel => Assert.True(channel.Synthesizer.AudioCache.Complete));
    }

    [Fact]
    public void ShiftedSampledStepPlaysThePitchShiftedCopy()
    {
        // Registers a 441 Hz tone under the name Snare 2, so the pitch can be measured.
        TestApp.AddSample("Snare 2", Sine(441, 8000));
        var sequence = TestApp.NewSequence(4, 1);
        var channel = sequence.Channels[0];
        channel.SoundSample = SequencerAssets.SoundSamples["Snare 2"];
        channel.GetStepAtIndex(0).Active = true;
        channel.GetStepAtIndex(4).Active = true;
        channel.GetStepAtIndex(4).Shift = 12;
        var samples = Play(sequence, 800);

        Assert.InRange(Frequency(samples, 20, 120), 430, 450);
        // Shift 12 at step 4 (500 ms) must play about 882 Hz, and the copy is kept under the key
        // built from the name and the shift.
        Assert.InRange(Frequency(samples, 510, 580), 870, 895);
        Assert.True(ModifiedSoundSamples.Samples.ContainsKey(ModifiedSoundSample.GenerateKey("Snare 2", 12)));
        Assert.Equal(0, Peak(samples, 600, 800));
    }

    /// <summary>The times in milliseconds where sound starts after at least 20 ms of silence.</summary>
    internal static List<int> Onsets(short[] samples)
    {
        var onsets = new List<int>();
        // Starting at int.MaxValue makes sound at sample 0 count as an onset. The counter is not
        // incremented from there, so it cannot overflow.
        int silent = int.MaxValue;
        for (int i = 0; i < samples.Length; i++)
        {
            if (samples[i] == 0) { silent = silent == int.MaxValue ? silent : silent + 1; continue; }
            // Rate / 50 is 882 samples, 20 ms. Times are rounded down to whole milliseconds.
            if (silent >= Rate / 50) onsets.Add(i * 1000 / Rate);
            silent = 0;
        }
        return onsets;
    }

    [Fact]
    public void PauseStopsTempoChangesStepLengthAndLockLoopRepeats()
    {
        var sequence = TestApp.NewSequence(2, 1);
        for (int i = 0; i < 8; i++) sequence.Channels[0].GetStepAtIndex(i).Active = true;
        string path = null;
        int pausedLength = 0;
        var samples = Play(sequence, 0, stream =>
        {
            path = Environment.GetEnvironmentVariable("SEQUENCER_AUDIO_OUT");
            stream.UpdateTempo(30);
            stream.UpdateTempo(180);
            // UpdateTempo changes the stream's tempo only; the sequence keeps its 120.
            Assert.Equal(120, sequence.Tempo);
            Thread.Sleep(400);
            stream.Pause();
            Thread.Sleep(150);
            pausedLength = ReadWav(path).Length;
            Thread.Sleep(300);
            // The file must not grow while paused.
            Assert.Equal(pausedLength, ReadWav(path).Length);
            stream.UpdateTempo(60);
            stream.Play(TimeSpan.Zero);
            Thread.Sleep(1000);
        });
        var onsets = Onsets(samples);
        var before = onsets.Where(t => t < pausedLength * 1000 / Rate).ToList();
        var after = onsets.Where(t => t > pausedLength * 1000 / Rate + 300).ToList();
        // A step sounds from the first 10 ms block at or after its time.
        Assert.Equal(new[] { 0, 130, 250 }, before.Take(3));
        Assert.True(after.Count >= 2);
        // After resuming at 60 BPM a step is 60000 / 60 / 4 = 250 ms.
        Assert.All(after.Zip(after.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 240, 260));
        // Playing went on for at least 0.75 s (33075 samples) after the resume.
        Assert.True(samples.Length > pausedLength + Rate * 3 / 4);

        // Played again at once, the steps keep their length: one thread mixes them.
        var resumed = Onsets(Play(sequence, 0, stream =>
        {
            Thread.Sleep(300);
            stream.Pause();
            stream.Play(TimeSpan.Zero);
            Thread.Sleep(1000);
        }));
        Assert.All(resumed.Zip(resumed.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 240, 260));

        var locked = TestApp.NewSequence(2, 1);
        locked.Channels[0].GetStepAtIndex(4).Active = true;
        locked.Lock(new Loop { Active = true, StartStepIndex = 4, EndStepIndex = 7 });
        // Only step 4 is set and the loop covers steps 4 to 7. So it sounds at 4 × 125 = 500 ms,
        // and again 500 ms later when the four-step loop comes round.
        Assert.Equal(new[] { 500, 1000 }, Onsets(Play(locked, 1250)).Take(2));
    }

    [Fact]
    public void EqualizerShowsTheToneInItsBandAndZeroInSilence()
    {
        TestApp.AddSample("Equalizer tone", Sine(1000, 20000));
        var sequence = TestApp.NewSequence(4, 1);
        sequence.Channels[0].SoundSample = SequencerAssets.SoundSamples["Equalizer tone"];
        sequence.Channels[0].GetStepAtIndex(0).Active = true;
        byte[] during = null, after = null;
        Play(sequence, 0, stream =>
        {
            Thread.Sleep(300);
            stream.SyncEqualizerFrame();
            during = (byte[])stream.FrequencyPeaks.Clone();
            Thread.Sleep(500);
            stream.SyncEqualizerFrame();
            after = (byte[])stream.FrequencyPeaks.Clone();
        });
        // 1000 Hz is bin 10 of a 441-sample block (100 Hz a bin); the low bands take a bin each,
        // so bin 10 lies in band 9.
        Assert.Equal(9, Array.IndexOf(during, during.Max()));
        Assert.True(during.Max() > 200);
        // The 20000-sample tone lasts about 454 ms, so every band must read zero by 800 ms.
        Assert.All(after, level => Assert.Equal(0, level));
    }
}
