/*
 * Checks the SavedSequences name index. Names are matched without regard to case, saving a taken
 * name replaces its data but keeps the stored spelling, and a removal is written back to the file.
 */
using System.IO.IsolatedStorage;
using SequencerAndroid;

namespace SequencerAndroid.Tests;

public class SavedSequencesTests
{
    [Fact]
    public void SequencesAreStoredListedAndRemoved()
    {
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        {
            // Deletes any earlier saved-sequences.xml so Initialize starts from an empty list.
            if (store.FileExists("saved-sequences.xml")) store.DeleteFile("saved-sequences.xml");
        }
        SavedSequences.Initialize();
        var sequence = TestApp.NewSequence(4, 1);
        sequence.Name = "First";
        SavedSequences.SaveSequence("First", Sequence.GetXml(sequence));
        sequence.Name = "Second";
        SavedSequences.SaveSequence("Second", Sequence.GetXml(sequence));
        // "first" matches the existing "First", so the key stays "First" but its XML now carries
        // the name "Second".
        SavedSequences.SaveSequence("first", Sequence.GetXml(sequence));

        Assert.Equal(new[] { "First", "Second" }, SavedSequences.SequencesSaveData.Keys);
        Assert.Equal("Second", Sequence.GetSequenceNameFromXml(SavedSequences.SequencesSaveData["First"]));

        // Removal also ignores case, so "SECOND" deletes "Second".
        SavedSequences.RemoveSequence("SECOND");
        Assert.Equal(new[] { "First" }, SavedSequences.SequencesSaveData.Keys);
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        using (var reader = new StreamReader(store.OpenFile("saved-sequences.xml", FileMode.Open)))
        {
            var text = reader.ReadToEnd();
            // Only one <sequence> is left, and it holds the name Second, so the name First no
            // longer appears in the file.
            Assert.DoesNotContain("<name>First</name>", text);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "<sequence>"));
        }
    }
}
