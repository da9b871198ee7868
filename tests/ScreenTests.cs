/*
 * Drives the Android activities through LauncherSession scripts and checks the text of each
 * "screen" dump. The tests cover the main menu, the credits and help pages, settings, and saving,
 * loading and deleting sequences. Several tests run a second script on the same session; each Run
 * starts the app again from its menu, so these show what was kept on disk between launches.
 * Outputs are split on "screen " and the first chunk is skipped, so index 0 is the first snapshot.
 * Views are addressed by id or by a "#n" view number, and dialogs are answered with "dialog OK".
 */
namespace SequencerAndroid.Tests;

/// <summary>The Android screens, driven through the launcher.</summary>
public class ScreenTests
{
    [Fact]
    public void StartShowsTheMenu()
    {
        string output = new LauncherSession().Run("screen");
        Assert.StartsWith("screen ActivityMain", output);
        Assert.Contains("Button buttonStartSequencer \"Start\"", output);
        Assert.Contains("Button buttonCredits \"Credits\"", output);
        Assert.Contains("Button buttonHelp \"Help\"", output);
        Assert.Contains("TextView tvRateThisApp \"Rate this app\"", output);
    }

    [Fact]
    public void CreditsAndHelpOpenFromTheMenuAndBackReturns()
    {
        // Back from Credits and from Help each return to the menu, which the third snapshot
        // confirms.
        string[] screens = new LauncherSession().Run("click buttonCredits", "screen", "back", "click buttonHelp", "screen", "back", "screen").Split("screen ").Skip(1).ToArray();
        Assert.StartsWith("ActivityCredits", screens[0]);
        Assert.Contains("tvSequencerActivity \"Sequencer", screens[0]);
        Assert.Contains("tvFont \"Fonts", screens[0]);
        Assert.StartsWith("ActivityHelp", screens[1]);
        Assert.Contains("Tap a step", screens[1]);
        Assert.StartsWith("ActivityMain", screens[2]);
    }

    [Fact]
    public void SettingsShowAndChangeTheSettingsAndKeepThemAfterARestart()
    {
        var session = new LauncherSession();
        // screens[0] is taken before any select, so it shows the defaults. screens[1] comes after
        // back from settings, which returns to the game screen.
        string[] screens = session.Run("click buttonStartSequencer", LauncherSession.Settings, "screen",
            "select highlightSpinner 2", "select blocksSpinner 1", "select stepEditModeSpinner 0", "back", "wait 50", "screen").Split("screen ").Skip(1).ToArray();
        Assert.Contains("Spinner highlightSpinner [Cyan]", screens[0]);
        Assert.Contains("Spinner blocksSpinner [1]", screens[0]);
        Assert.Contains("Spinner stepEditModeSpinner [Piano]", screens[0]);
        Assert.StartsWith("ActivityGame", screens[1]);
        // Blocks index 1 shows as "2", and highlight index 2 shows as Magenta, which is why the
        // step box is drawn in FF00FF.
        Assert.Contains("text \"2\" at 288,10", screens[1]);
        Assert.Contains("texture \"step-box\" at 224,0 color FF00FF", screens[1]);

        // The second run is a fresh launch, so these values must have been stored by the first
        // run.
        string restarted = session.Run("click buttonStartSequencer", LauncherSession.Settings, "screen");
        Assert.Contains("Spinner highlightSpinner [Magenta]", restarted);
        // Step edit index 0 shows as Slider, replacing the default Piano.
        Assert.Contains("Spinner stepEditModeSpinner [Slider]", restarted);
        Assert.Contains("Spinner blocksSpinner [2]", restarted);
    }

    [Fact]
    public void SaveStoresListsAsksBeforeOverwritingAndDeletes()
    {
        // The script saves Beat, saves Beat again to get the overwrite prompt, tries to save with
        // an empty name, then asks to delete through view #10. Each snapshot is taken while a
        // dialog is open.
        string[] screens = new LauncherSession().Run("click buttonStartSequencer", LauncherSession.Save,
            "type tbSequenceName Beat", "click btnSaveSequence", "screen",
            "click btnSaveSequence", "screen", "dialog OK",
            "type tbSequenceName", "click btnSaveSequence", "screen", "dialog OK",
            "click #10", "screen", "dialog OK", "screen").Split("screen ").Skip(1).ToArray();
        Assert.Contains("#10 ImageView", screens[0]);
        Assert.Contains("#11 TextView \"Beat\"", screens[0]);
        Assert.Contains("dialog \"Overwrite?\": Overwrite existing saved sequence Beat ? [OK] [Cancel]", screens[1]);
        Assert.Contains("dialog \"Can't Save\": Sequence requires a name. [OK]", screens[2]);
        // After the overwrite, Beat is listed once, not twice.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(screens[2], "\"Beat\""));
        Assert.Contains("dialog \"Delete?\": Delete saved sequence Beat ? [OK] [Cancel]", screens[3]);
        Assert.DoesNotContain("Beat", screens[4]);
    }

    [Fact]
    public void LoadListsAfterARestartMakesTheSequenceActiveAndDeletes()
    {
        var session = new LauncherSession();
        // The first run saves a sequence with step 3 of channel 1 active. Reset clears the grid in
        // the second run, so the highlighted box shown after loading can only come from the saved
        // copy.
        session.Run("click buttonStartSequencer", LauncherSession.StepCell(1, 3), LauncherSession.Save, "type tbSequenceName Beat", "click btnSaveSequence");
        string[] screens = session.Run("click buttonStartSequencer", LauncherSession.Reset, LauncherSession.Load, "screen", "click #6", "wait 50", "screen",
            LauncherSession.Load, "click #5", "dialog OK", "screen").Split("screen ").Skip(1).ToArray();
        Assert.StartsWith("ActivityLoadSequence", screens[0]);
        Assert.Contains("#6 TextView \"Beat\"", screens[0]);
        Assert.StartsWith("ActivityGame", screens[1]);
        Assert.Contains("texture \"step-box\" at 296,48 color 00FFFF", screens[1]);
        Assert.StartsWith("ActivityLoadSequence", screens[2]);
        Assert.DoesNotContain("Beat", screens[2]);
    }

    [Fact]
    public void SavedSequencesStayListedAndKeptWhenTheActiveSequenceFileIsCut()
    {
        var session = new LauncherSession();
        session.Run("click buttonStartSequencer", LauncherSession.Save, "type tbSequenceName Beat", "click btnSaveSequence");
        string active = Directory.GetFiles(Path.Combine(session.Home, ".local"), "active-sequence.xml", SearchOption.AllDirectories).Single();
        // Cuts the active sequence file partway through an element, so it is no longer valid XML.
        File.WriteAllText(active, "<sequence><name>Be");
        string output = session.Run("click buttonStartSequencer", LauncherSession.Save, "type tbSequenceName Groove", "click btnSaveSequence", "back",
            LauncherSession.Load, "screen");
        // Beat, saved before the cut, and Groove, saved after it, are both still listed.
        Assert.Contains("TextView \"Beat\"", output);
        Assert.Contains("TextView \"Groove\"", output);
    }

    [Fact]
    public void NamesWithMarkupCharactersAreSavedListedAndLoadedAfterARestart()
    {
        var session = new LauncherSession();
        // The second name contains &, <, > and both kinds of quote. These must survive saving,
        // listing and loading after a restart.
        session.Run("click buttonStartSequencer", LauncherSession.StepCell(1, 3), LauncherSession.Save, "type tbSequenceName good",
            "click btnSaveSequence", "type tbSequenceName Rock & Roll <\"x\"> 'y'", "click btnSaveSequence");
        string[] screens = session.Run("click buttonStartSequencer", LauncherSession.Reset, LauncherSession.Load, "screen", "click #9", "wait 50", "screen")
            .Split("screen ").Skip(1).ToArray();
        Assert.Contains("#6 TextView \"good\"", screens[0]);
        // The list shows the name exactly as it was typed, with no escaping.
        Assert.Contains("#9 TextView \"Rock & Roll <\"x\"> 'y'\"", screens[0]);
        // Clicking the second entry restores the step 3 highlight, which only that sequence had
        // active.
        Assert.Contains("texture \"step-box\" at 296,48 color 00FFFF", screens[1]);
    }
}
