/*
 * Tests two control parts without the launcher: a 10-step scale transition completes on its tenth
 * Increment, not its ninth, and a 0 to 1000 slider in a 400-pixel group follows the drag pixel for
 * pixel.
 */
using Microsoft.Xna.Framework;
using SequencerAndroid;

namespace SequencerAndroid.Tests;

/// <summary>The pieces the sequencer screen's controls are made of.</summary>
public class ControlTests
{
    [Fact]
    public void PressTransitionCompletesAfterItsSteps()
    {
        var transition = new ScaleTransition(1.2f, 10);
        for (int i = 0; i < 9; i++) transition.Increment();
        Assert.False(transition.Complete);
        transition.Increment();
        Assert.True(transition.Complete);
    }

    [Fact]
    public void SliderWithMoreStepsThanPixelsMovesAStepAPixel()
    {
        TestApp.Initialize();
        var sliders = new SliderGroup(new Rectangle(0, 0, 400, 200));
        sliders.AddSlider("Wide", 0, 0, 1000, 1);
        sliders.SetActiveSlider("Wide");
        // Dragging 10 pixels gives the value 10, one step per pixel.
        sliders.EditValue(new Vector2(0, 10));
        Assert.Equal(10, sliders.ActiveSlider.Value);
    }
}
