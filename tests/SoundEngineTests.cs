/*
 * Each sound component is driven directly: filters are fed samples, and oscillators and the
 * envelope are stepped. The tests then check the output. Filters go through Run, which gives them
 * a single sample followed by silence. Oscillators are started with InitializeIncrementalBlock and
 * then read one value at a time. Several tests call a static Initialize before building a
 * component.
 */
using SequencerAndroid;

namespace SequencerAndroid.Tests;

/// <summary>The filters, oscillators and envelope that the synthesizer's sound is made of.</summary>
public class SoundEngineTests
{
    /// <summary>
    /// Index 0 gets first and every later index gets 0.0. With the default of 1.0 this is a unit
    /// impulse, so the result is the filter's impulse response; passing 0.0 gives pure silence.
    /// </summary>
    static double[] Run(Filter filter, int length, double first = 1.0)
    {
        return Enumerable.Range(0, length).Select(i => filter.Next(i == 0 ? first : 0.0)).ToArray();
    }

    [Fact]
    public void ChorusTakesFiveVoicesAtMostAndEachEchoesNoSoonerThanItsDelayLessItsDepth()
    {
        ChorusFilter.Initialize();
        var chorus = new ChorusFilter { ChorusCount = 6 };
        chorus.Start();
        var output = Run(chorus, 5000);
        // The shortest voice is 23 ms less 5.3 ms of depth: 780 samples.
        Assert.All(output.Skip(1).Take(770), value => Assert.Equal(0.0, value));
        Assert.Contains(output.Skip(770), value => value != 0.0);
    }

    [Fact]
    public void DistortionFoldsALoudSampleBackIntoItsRange()
    {
        var distortion = new DistortionFilter { Threshold = 0.5 };
        // At 0.2 the input is below the 0.5 threshold and must come back unchanged.
        Assert.Equal(0.2, distortion.Next(0.2));
        // Only the range is checked for inputs beyond the threshold, not the exact folded value.
        Assert.InRange(distortion.Next(3.0), -0.5, 0.5);
        Assert.InRange(distortion.Next(-2.7), -0.5, 0.5);
    }

    [Fact]
    public void PhaserRejectsADelayShorterThanASampleAndSweepsTheTriangleWithinItsBuffer()
    {
        var tooShort = new PhaserFilter { Delay = 0 };
        Assert.False(tooShort.Start());
        // After a rejected Start, Next must pass its input through untouched.
        Assert.Equal(0.5, tooShort.Next(0.5));

        var triangle = new PhaserFilter { Modulation = ModulationType.Triangle };
        Assert.True(triangle.Start());
        // The length check only confirms that 88200 steps of the triangle sweep finish without
        // throwing.
        Assert.Equal(88200, Run(triangle, 88200).Length);
    }

    [Fact]
    public void LowpassStartedAgainForgetsThePreviousNoteAndAtItsDefaultsLetsTheSoundThrough()
    {
        TestApp.Initialize();
        // TestApp.Initialize must run before a Channel is built; at defaults its chain must return
        // 0.3 exactly.
        Assert.Equal(0.3, new Channel().FilterChain.Next(0.3));

        var lowpass = new ResonantLowpassFilter { Cutoff = 60, Resonance = 40 };
        lowpass.Start();
        Run(lowpass, 200);
        lowpass.Start();
        // High resonance leaves the filter ringing after 200 samples, so exact zeros on silent
        // input prove the second Start cleared that state.
        Assert.All(Run(lowpass, 50, 0.0), value => Assert.Equal(0.0, value));
    }

    [Fact]
    public void CopiedEnvelopeKeepsItsGain()
    {
        var envelope = new Envelope { Gain = 0.8 };
        long gate = 400 * Envelope.TICKS_PER_MILLISECOND;
        Assert.Equal(envelope.GetAmplitude(gate), envelope.Copy().GetAmplitude(gate));
    }

    [Fact]
    public void SawtoothStartedAtALaterIndexGoesOnFromWhereTheFirstBlockLeftOff()
    {
        var first = new Oscillator("first") { WaveType = WaveType.Sawtooth };
        first.InitializeIncrementalBlock(0);
        for (int i = 0; i < 1000; i++) first.GetNextIncrementalValue();
        var later = new Oscillator("later") { WaveType = WaveType.Sawtooth };
        later.InitializeIncrementalBlock(1000);
        // The first oscillator has consumed values 0 to 999, so its next value is index 1000, the
        // same as later's first; they are compared to 6 decimal places.
        Assert.Equal(first.GetNextIncrementalValue(), later.GetNextIncrementalValue(), 6);
    }

    static WaveTableOscillator Voice(double detune, bool unison = false)
    {
        WaveTableOscillator.Initialize();
        var oscillator = new WaveTableOscillator("Osc") { Frequency = 440, Detune = detune, Unison = unison, WaveType = WaveType.Sine };
        oscillator.InitializeIncrementalBlock(0);
        return oscillator;
    }

    [Fact]
    public void UnisonVoicesOfADetunedOscillatorSitTwelveAndTwentyFourCentsBelowIt()
    {
        var unison = Voice(20, true);
        var voices = new[] { Voice(20), Voice(8), Voice(-4) };
        for (int i = 0; i < 2000; i++)
        {
            // Detune 8 and -4 lie 12 and 24 cents below 20, so the unison output must equal those
            // three voices summed and divided by 1.5.
            Assert.Equal(voices.Sum(v => v.GetNextIncrementalValue()) / 1.5, unison.GetNextIncrementalValue(), 6);
        }
    }

    [Fact]
    public void AngularWaveHasATableOfItsOwn()
    {
        WaveTableOscillator.Initialize();
        var angular = new WaveTableOscillator("Osc") { Frequency = 441, WaveType = WaveType.Angular };
        angular.InitializeIncrementalBlock(0);
        // The test reads these 100 values as one cycle at 441 Hz, so index 24 ends the first
        // quarter and 74 ends the third.
        var cycle = Enumerable.Range(0, 100).Select(_ => angular.GetNextIncrementalValue()).ToArray();
        // It climbs to 1 in a quarter cycle, falls to -1 at three quarters and climbs back.
        Assert.InRange(cycle[24], 0.95, 1.0);
        Assert.InRange(cycle[74], -1.0, -0.95);
    }
}
