/*
 * Unit tests on the Sequence and Channel model. They cover an XML round trip of every saved field,
 * preset application, the independence of Copy, and the rules that keep all channels the same
 * shape when channels are added or removed and when bar and step counts change.
 * TestApp.NewSequence builds each sequence: the arguments used here give bars, channels and, where
 * passed, tempo.
 */
using SequencerAndroid;

namespace SequencerAndroid.Tests;

public class SequenceTests
{
    [Fact]
    public void XmlRoundTripKeepsTheWholeSequence()
    {
        var sequence = TestApp.NewSequence(8, 2, 97);
        sequence.Name = "Round trip";
        // With 8 bars, StepCount 5 gives TotalSteps 40, so step index 39 is the last step.
        sequence.StepCount = 5;
        var synth = sequence.Channels[1];
        synth.SoundSample = SequencerAssets.SoundSamples["Snare 2"];
        synth.SoundMode = SoundMode.Synth;
        synth.ApplyPreset(PresetDefinitions.Presets["Wobble 1"]);
        synth.Mute = true;
        synth.Volume = 0.5f;
        sequence.Channels[0].Solo = true;
        sequence.Channels[0].GetStepAtIndex(3).Active = true;
        sequence.Channels[0].GetStepAtIndex(3).Shift = -5;
        sequence.Channels[0].GetStepAtIndex(39).Volume = 0.25f;
        // The locked loop spans indexes 20 to 39, which is the last four bars.
        sequence.Lock(new Loop { Active = true, StartStepIndex = 20, EndStepIndex = 39 });

        var loaded = Sequence.LoadXml(Sequence.GetXml(sequence));

        Assert.Equal(("Round trip", 97, 8, 5, 40), (loaded.Name, loaded.Tempo, loaded.BarCount, loaded.StepCount, loaded.TotalSteps));
        // SoloMode is not set directly: it comes back true because channel 0 was saved with Solo.
        Assert.True(loaded.SoloMode);
        Assert.Equal("Snare 2", loaded.Channels[1].SoundSample.Name);
        Assert.Equal((SoundMode.Synth, true, false, 0.5f), (loaded.Channels[1].SoundMode, loaded.Channels[1].Mute, loaded.Channels[1].Solo, loaded.Channels[1].Volume));
        Assert.True(loaded.Channels[0].Solo);
        Assert.Equal((true, -5), (loaded.Channels[0].GetStepAtIndex(3).Active, loaded.Channels[0].GetStepAtIndex(3).Shift));
        Assert.Equal(0.25f, loaded.Channels[0].GetStepAtIndex(39).Volume);
        // Across both channels only step 3 is active. Setting step 39's volume did not make it
        // active.
        Assert.Equal(1, loaded.Channels.Sum(c => Enumerable.Range(0, 40).Count(i => c.GetStepAtIndex(i).Active)));
        var loadedSynth = loaded.Channels[1].Synthesizer;
        Assert.Equal("Wobble 1", loadedSynth.PresetName);
        // These values come from the Wobble 1 preset, which is applied after the sample and sound
        // mode are set.
        Assert.Equal((200, 300), (loadedSynth.Envelope.Attack, loadedSynth.Envelope.GateTime));
        Assert.Equal((true, WaveType.SineHalfDelayed), (loadedSynth.Oscillators["Osc 1"].Active, loadedSynth.Oscillators["Osc 1"].WaveType));
        Assert.False(loadedSynth.Oscillators["Osc 2"].Active);
        Assert.Equal((true, WaveType.Square, 5.0), (loadedSynth.Lfo1.Active, loadedSynth.Lfo1.WaveType, loadedSynth.Lfo1.Rate));
        Assert.Equal(100, loaded.Channels[1].FilterChain.LowpassFilter.Cutoff);
        Assert.Equal((true, 20, 39), (loaded.LockLoop.Active, loaded.LockLoop.StartStepIndex, loaded.LockLoop.EndStepIndex));
    }

    [Fact]
    public void PresetSetsEnvelopeOscillatorsLfoAndFilter()
    {
        var channel = TestApp.NewSequence(4, 1).Channels[0];
        channel.ApplyPreset(PresetDefinitions.Presets["Bass 1"]);
        // Wobble 1 is applied over Bass 1, and every value checked below is Wobble 1's, so nothing
        // from Bass 1 remains.
        channel.ApplyPreset(PresetDefinitions.Presets["Wobble 1"]);

        var synth = channel.Synthesizer;
        Assert.Equal((200, 0, 1.0, 200, 300), (synth.Envelope.Attack, synth.Envelope.Decay, synth.Envelope.Sustain, synth.Envelope.Release, synth.Envelope.GateTime));
        Assert.Equal((261.63, WaveType.SineHalfDelayed, false), (synth.Oscillator1.Frequency, synth.Oscillator1.WaveType, synth.Oscillator1.Unison));
        // Only Osc 1 is active after Wobble 1, which is why the count is 1.
        Assert.Equal(1, synth.ActiveOscillatorCount);
        Assert.Equal((true, LfoTarget.Pitch, 0.2), (synth.Lfo1.Active, synth.Lfo1.Target, synth.Lfo1.Amount));
        Assert.True(synth.Oscillator1.FrequencyModulation);
        Assert.Equal((100.0, 0.0), (channel.FilterChain.LowpassFilter.Cutoff, channel.FilterChain.LowpassFilter.Resonance));
        // Applying a preset leaves the synthesizer's cache marked invalid.
        Assert.True(synth.CacheInvalidated);
        Assert.Equal("Presets 1", PresetDefinitions.Presets["Wobble 1"].GroupName);
    }

    [Fact]
    public void CopyChangesApartFromTheOriginal()
    {
        var sequence = TestApp.NewSequence(4, 2);
        sequence.Channels[1].GetStepAtIndex(2).Active = true;
        sequence.Channels[1].Synthesizer.PresetName = "Wobble 1";
        sequence.Lock(new Loop { Active = true, StartStepIndex = 0, EndStepIndex = 3 });

        // After the copy, a step, the loop end and the envelope are changed only on the copy; the
        // original must keep its values.
        var copy = sequence.Copy();
        copy.Channels[1].GetStepAtIndex(2).Active = false;
        copy.LockLoop.EndStepIndex = 7;
        copy.Channels[1].Synthesizer.Envelope.Attack = 999;

        Assert.True(sequence.Channels[1].GetStepAtIndex(2).Active);
        Assert.Equal(3, sequence.LockLoop.EndStepIndex);
        Assert.NotEqual(999, sequence.Channels[1].Synthesizer.Envelope.Attack);
        // The sound sample is the same instance in both, not a duplicate.
        Assert.Same(sequence.Channels[1].SoundSample, copy.Channels[1].SoundSample);
        // The copy's PresetName is null even though the original's was set to "Wobble 1".
        Assert.Null(copy.Channels[1].Synthesizer.PresetName);
    }

    [Fact]
    public void ChannelsAndCountsReshapeEveryChannel()
    {
        var sequence = TestApp.NewSequence(4, 1);
        // Eight adds to a one-channel sequence leave 7 channels, so additions past 7 have no
        // effect.
        for (int i = 0; i < 8; i++) sequence.AddChannel();
        Assert.Equal(7, sequence.Channels.Count);

        sequence.RemoveChannel(0);
        // Index 10 is out of range, so this call leaves the count at 6.
        sequence.RemoveChannel(10);
        Assert.Equal(6, sequence.Channels.Count);

        sequence.BarCount = 8;
        sequence.StepCount = 3;
        // Setting StepCount to 6 does not take effect: bars keep 3 steps, so TotalSteps is 8 × 3 =
        // 24.
        sequence.StepCount = 6;
        Assert.Equal(24, sequence.TotalSteps);
        Assert.All(sequence.Channels, c => Assert.Equal(8, c.Bars.Count));
        Assert.All(sequence.Channels.SelectMany(c => c.Bars), b => Assert.Equal(3, b.Steps.Count));

        sequence.Channels[2].GetStepAtIndex(23).Active = true;
        // The range is inclusive at its end, so step 23 is cleared.
        sequence.ResetSteps(20, 23);
        Assert.False(sequence.Channels[2].GetStepAtIndex(23).Active);
    }
}
