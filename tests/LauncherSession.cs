/*
 * Gives each session a fresh home folder, while all sessions in the test process share one
 * prepared copy of the app, built on first use. Run starts a new launcher process on each call,
 * passes every command at once on standard input, waits for it to exit and returns its standard
 * output. Any text on standard error fails the test. Audio reads back the WAV that the launcher
 * leaves in the home folder.
 */
using System.Diagnostics;

namespace SequencerAndroid.Tests;

/// <summary>
/// Runs the launcher as a user would, with commands on its standard input, in a home folder of
/// its own (isolated storage and the audio file live there), so a second run is a restart. The
/// app runs from a copy of the build whose Kick 1 (a short click), Snare 1 (a long noise) and
/// Snare 2 (a 441 Hz tone) samples are audible.
/// </summary>
public sealed class LauncherSession
{
    const int Rate = 44100;

    /// <summary>
    /// Built once per test process. It copies every file under the test's base directory into a new
    /// temp folder, then writes the three test samples over the copied ones.
    /// </summary>
    static readonly Lazy<string> AppFolder = new Lazy<string>(() =>
    {
        string folder = Directory.CreateTempSubdirectory("seq-app").FullName;
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        string audio = Path.Combine(folder, "Assets", "Content", "Audio", "Standard");
        WriteWav(Path.Combine(audio, "kick-1.wav"), TestApp.Click(2000));
        WriteWav(Path.Combine(audio, "snare-1.wav"), TestApp.Click(20000));
        // 8000 samples is about 181 ms of tone. At 441 Hz each cycle is exactly 100 samples.
        WriteWav(Path.Combine(audio, "snare-2.wav"), Enumerable.Range(0, 8000).Select(i => (short)(20000 * Math.Sin(2 * Math.PI * 441 * i / Rate))).ToArray());
        return folder;
    });

    /// <summary>
    /// Each instance gets its own temp folder. State the app saves there lasts across Run calls on
    /// the same instance.
    /// </summary>
    public string Home { get; } = Directory.CreateTempSubdirectory("seq-home").FullName;

    public string AudioPath { get { return Path.Combine(Home, "audio-out.wav"); } }

    /// <summary>Starts the app, types the commands, and returns what it printed.</summary>
    public string Run(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppFolder.Value, "Launcher.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Home,
        };
        start.Environment["HOME"] = Home;
        // Removed so the child does not inherit a path that PlaybackTests sets on this test
        // process, which would send its audio away from AudioPath.
        start.Environment.Remove("XDG_DATA_HOME");
        start.Environment.Remove("SEQUENCER_AUDIO_OUT");
        using var process = Process.Start(start);
        // Both output streams are read asynchronously before input is written, so the child cannot
        // block on a full pipe while the test is still writing.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        // Closing standard input marks the end of the commands.
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(120000), "the launcher did not exit");
        Assert.Equal("", error.Result);
        return output.Result;
    }

    public short[] Audio()
    {
        return PlaybackTests.ReadWav(AudioPath);
    }

    /// <summary>
    /// Writes the canonical 44-byte header for 16-bit mono PCM at 44100 Hz: byte rate 88200 and
    /// block align 2. PlaybackTests.ReadWav depends on this layout. For 8000 samples the data size
    /// is 16000 and the RIFF size 16036.
    /// </summary>
    static void WriteWav(string path, short[] samples)
    {
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8.ToArray());
        writer.Write(36 + samples.Length * 2);
        writer.Write("WAVEfmt "u8.ToArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(Rate);
        writer.Write(Rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8.ToArray());
        writer.Write(samples.Length * 2);
        foreach (var sample in samples) writer.Write(sample);
    }

    #region Where the sequencer screen's controls are, in screen pixels

    public const string Play = "tap 64 32";
    public const string TempoUp = "tap 38 82";
    public const string TempoDown = "tap 90 82";
    public const string Lock = "tap 38 156";
    public const string Reset = "tap 90 156";
    public const string Edit = "tap 64 204";
    public const string Load = "tap 38 252";
    public const string Save = "tap 90 252";
    public const string Settings = "tap 38 300";
    public const string Help = "tap 90 300";

    /// <summary>
    /// Block tabs are 48 px apart: Block(2) taps 294,24.
    /// </summary>
    public static string Block(int block) { return "tap " + (246 + 48 * (block - 1)) + " 24"; }
    public static string Heading(int channel) { return "tap 176 " + (78 + 61 * (channel - 1)); }
    /// <summary>
    /// Cells are 36 px wide and rows 61 px apart: StepCell(2, 1) taps 242,139.
    /// </summary>
    public static string StepCell(int channel, int step) { return "tap " + (242 + 36 * (step - 1)) + " " + (78 + 61 * (channel - 1)); }

    #endregion
}
