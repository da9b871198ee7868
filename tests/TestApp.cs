using System.IO.IsolatedStorage;
using SequencerAndroid;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SequencerAndroid.Tests;

/// <summary>
/// Runs, once per test process, the shared initializers that the app's classes need, and gives
/// the tests samples with audio they make themselves (the shipped samples are silent).
/// </summary>
public static class TestApp
{
    static bool _initialized;

    public static void Initialize()
    {
        if (_initialized) return;
        Android.Content.Res.AssetManager.Root = Path.Combine(AppContext.BaseDirectory, "Assets");
        SequencerAssets.AssetManager = Android.Content.Res.AssetManager.Instance;
        SequencerAssets.Initialize();
        AudioReference.Initialize();
        WaveTableOscillator.Initialize();
        PresetDefinitions.Initialize();
        ModifiedSoundSamples.Initialize();
        AddSample("Kick 1", Click(2000));
        AddSample("Snare 2", Click(2000));
        Tools.DisplayWidth = 800;
        Tools.DisplayHeight = 480;
        SequencerAssets.LoadContent(new Microsoft.Xna.Framework.Content.ContentManager());
        _initialized = true;
    }

    public static void AddSample(string name, short[] data)
    {
        var sample = new SoundSample("Audio/Standard/test.wav") { Name = name, GroupName = "Drum Kit", BaseAudioData = data };
        SequencerAssets.AddSoundSample(name, sample);
        SequencerAssets.SoundSamples[name].BaseAudioData = data;
    }

    /// <summary>A burst of full-scale noise, easy to find in the output.</summary>
    public static short[] Click(int length)
    {
        var random = new Random(1);
        return Enumerable.Range(0, length).Select(_ => (short)random.Next(-20000, 20000)).ToArray();
    }

    /// <summary>A sequence with the given channels on Kick 1, 4 steps a bar.</summary>
    public static Sequence NewSequence(int barCount, int channelCount, int tempo = 120)
    {
        Initialize();
        var sequence = new Sequence(barCount, 4) { Name = "Test", Tempo = tempo };
        for (int i = 0; i < channelCount; i++)
        {
            sequence.AddChannel();
            sequence.Channels[i].SoundSample = SequencerAssets.SoundSamples["Kick 1"];
            sequence.Channels[i].SampleName = "Kick 1";
        }
        return sequence;
    }
}
