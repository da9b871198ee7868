/*
 * Runs the sequencer screen as a MonoGame game loop. LoadContent keeps or builds the active
 * sequence and binds it to a SequenceStream. Update follows any newly activated sequence, turns
 * touch gestures into control presses, step toggles, channel selection and pitch shifts, then
 * advances the stream on a clock that leaves out paused time. Draw renders the controls, the top
 * strip, the channel rows, the timing bar and the equalizer from that state. Touch points are
 * rotated into a 480 by 800 layout space, where the same rectangles serve hit-testing and drawing.
 * The grid shows one block of four bars at a time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace SequencerAndroid
{
    /// <summary>
    /// The sequencer screen: the grid of channels and steps of the shown block, the controls on
    /// the left and the block selectors along the top. Controls are laid out and hit-tested in the
    /// rotated layout space (layout X = (height - y) * 480 / height, layout Y = x * 800 / width) and
    /// drawn through Tools.TranslateRectangle.
    /// </summary>
    public class SequencerGame : Game
    {
        #region Constants

        /// <summary>
        /// Channel rows drawn, each ROW_HEIGHT deep; 7 × 61 = 427 fits below the top strip, which
        /// starts at 432.
        /// </summary>
        private const int MAX_ROWS = 7;
        private const int ROW_HEIGHT = 61;
        /// <summary>
        /// Depth of the top strip, which covers layout X 432 to 480; channel row 0 starts just
        /// below it.
        /// </summary>
        private const int GRID_TOP = 48;
        /// <summary>
        /// Layout Y where channel headings start; the controls and equalizer lie below it, and
        /// popup taps must land at or beyond it.
        /// </summary>
        private const int HEADING_LEFT = 128;
        /// <summary>
        /// Layout Y where step cells, block selectors and the shift strip start; STEPS_LEFT +
        /// STEPS_WIDTH = 800, the layout's full length.
        /// </summary>
        private const int STEPS_LEFT = 224;
        private const int STEPS_WIDTH = 576;
        /// <summary>
        /// Largest semitone shift either way, giving 2 × 12 + 1 = 25 cells in the shift strip.
        /// </summary>
        private const int SHIFT_RANGE = 12;
        /// <summary>
        /// Keys looked up in SequencerAssets.SoundSamples for a new sequence, one channel per name.
        /// </summary>
        private static readonly string[] DEFAULT_SAMPLES = { "Kick 1", "Snare 1", "Closed 1", "Open 1", "Clap 1", "Tom 1" };

        #endregion

        #region Fields

        private SpriteBatch _spriteBatch;
        private EditChannelPopup _popup;
        private Sequence _sequence;
        private SequenceStream _stream;
        /// <summary>
        /// Zero-based index of the shown block; Update pulls it back when the sequence has fewer
        /// blocks.
        /// </summary>
        private int _blockIndex;
        /// <summary>
        /// Set by QueuePlay and consumed at the start of the next Update, where a GameTime is at
        /// hand for Play.
        /// </summary>
        private bool _queuePlay;
        /// <summary>
        /// False until the first Play, so time before any playback is not added to _pausedTime.
        /// </summary>
        private bool _started;
        private bool _popupOpen;
        /// <summary>
        /// While true, tapping a step picks it for pitch editing instead of toggling it.
        /// </summary>
        private bool _stepEditing;
        /// <summary>
        /// The single step in EditMode, or null; while set, the top strip shows the shift controls
        /// instead of block selectors.
        /// </summary>
        private Step _editStep;
        /// <summary>
        /// Game time spent paused since the first Play, subtracted from TotalGameTime before the
        /// stream sees it.
        /// </summary>
        private TimeSpan _pausedTime;
        /// <summary>
        /// Key of the last tapped control; it is drawn pressed while _pressTransition's scale
        /// differs from 1.
        /// </summary>
        private string _pressedControl;
        private ScaleTransition _pressTransition;
        private Dictionary<string, Rectangle> _controls;

        #endregion

        #region Start-up

        protected override void Initialize()
        {
            // Screen size in pixels, read by ToLayout and by Tools to map between screen and
            // layout space.
            Tools.DisplayWidth = Window.ClientBounds.Width;
            Tools.DisplayHeight = Window.ClientBounds.Height;
            // HandleGesture acts only on these three gesture types.
            TouchPanel.EnabledGestures = GestureType.Tap | GestureType.FreeDrag | GestureType.DragComplete;
            _pressTransition = new ScaleTransition(1.2f, 10);

            // Control areas in layout space: X runs up the screen from its bottom edge, Y along it
            // from the left.
            _controls = new Dictionary<string, Rectangle>()
            {
                { "play", new Rectangle(420, 16, 56, 96) },
                { "tempo-up", new Rectangle(380, 16, 36, 44) },
                { "tempo-down", new Rectangle(380, 68, 36, 44) },
                { "lock", new Rectangle(304, 16, 40, 44) },
                { "reset", new Rectangle(304, 68, 40, 44) },
                { "edit", new Rectangle(256, 16, 40, 96) },
                { "load", new Rectangle(208, 16, 40, 44) },
                { "save", new Rectangle(208, 68, 40, 44) },
                { "settings", new Rectangle(160, 16, 40, 44) },
                { "help", new Rectangle(160, 68, 40, 44) }
            };
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            // Textures, fonts and samples must be loaded before NewSequence or
            // FollowActiveSequence look samples up by name.
            SequencerAssets.LoadContent(Content);
            _popup = new EditChannelPopup(Tools.DisplayHeight, Tools.DisplayWidth);

            // An existing active sequence is kept; a new one is built only when none is set.
            if (SavedSequences.ActiveSequence == null)
            {
                SavedSequences.ActiveSequence = NewSequence();
            }

            _stream = new SequenceStream();
            // Shared through SavedSequences alongside ActiveSequence.
            SavedSequences.ActiveStream = _stream;
            FollowActiveSequence();
        }

        /// <summary>
        /// A sequence from the settings' bar count, step count and tempo, a channel on each default
        /// Drum Kit sample.
        /// </summary>
        private Sequence NewSequence()
        {
            var sequence = new Sequence(SequencerSettings.BarCount, SequencerSettings.StepCount);
            sequence.Name = "New Sequence";
            sequence.Tempo = SequencerSettings.Tempo;

            // Adds one channel per default sample and sets channel i's sample and name; the name
            // lets FollowActiveSequence reattach the sample later.
            for (int i = 0; i < DEFAULT_SAMPLES.Length; i++)
            {
                sequence.AddChannel();
                sequence.Channels[i].SoundSample = SequencerAssets.SoundSamples[DEFAULT_SAMPLES[i]];
                sequence.Channels[i].SampleName = DEFAULT_SAMPLES[i];
            }

            return sequence;
        }

        /// <summary>
        /// Points the stream and the grid at the active sequence. A sequence read before the
        /// samples were loaded gets them here by name.
        /// </summary>
        private void FollowActiveSequence()
        {
            _sequence = SavedSequences.ActiveSequence;

            foreach (Channel channel in _sequence.Channels)
            {
                // Only a channel lacking a sample, whose name is a loaded sample key, is filled;
                // an unknown name leaves SoundSample null.
                if (channel.SoundSample == null && channel.SampleName != null && SequencerAssets.SoundSamples.ContainsKey(channel.SampleName))
                {
                    channel.SoundSample = SequencerAssets.SoundSamples[channel.SampleName];
                }
            }

            _stream.Sequence = _sequence;
            // The stream takes the sequence's tempo through UpdateTempo, the same path the tempo
            // buttons use.
            _stream.UpdateTempo(_sequence.Tempo);
            // The view starts over on the first block, with no edited step and the popup closed,
            // because the old ones belonged to the previous sequence.
            _blockIndex = 0;
            _editStep = null;
            _popupOpen = false;
        }

        /// <summary>
        /// Starts playback at the next frame.
        /// </summary>
        public void QueuePlay()
        {
            _queuePlay = true;
        }

        #endregion

        #region Update

        protected override void Update(GameTime gameTime)
        {
            // Reference comparison: a sequence swapped into SavedSequences.ActiveSequence
            // elsewhere is picked up on the next frame.
            if (SavedSequences.ActiveSequence != _sequence)
            {
                FollowActiveSequence();
            }

            // Keeps the block index in range: index 1 with BarCount 4 gives 1 block, so the index
            // drops to 0.
            if (_blockIndex >= BlockCount())
            {
                _blockIndex = BlockCount() - 1;
            }

            // Copied every frame, so a changed setting reaches the mixer by the next frame.
            _stream.MixingOptions.VolumeAdjustmentMode = SequencerSettings.VolumeAdjustmentMode;

            // RunningTime counts only the time spent playing, so the timing bar stays on the
            // heard step after a pause. It runs before a queued play, so the time spent away from
            // the screen is left out too.
            if (_started && _stream.State == SequenceStreamState.Paused)
            {
                _pausedTime += gameTime.ElapsedGameTime;
            }

            if (_queuePlay)
            {
                _queuePlay = false;
                Play(gameTime);
            }

            // Every queued gesture is handled before the stream updates, so a play tap or tempo
            // change counts in this frame.
            while (TouchPanel.IsGestureAvailable)
            {
                HandleGesture(TouchPanel.ReadGesture(), gameTime);
            }

            // The stream's clock is total game time minus paused time; 30 s elapsed with 8 s
            // paused gives 22 s.
            _stream.Update(gameTime.TotalGameTime - _pausedTime);

            if (_stream.State == SequenceStreamState.Playing)
            {
                // SyncEqualizerFrame is skipped while paused; Draw still draws whatever
                // FrequencyPeaks holds.
                _stream.SyncEqualizerFrame();
            }

            // Advances the press animation once per frame, after the input that may have reset it.
            _pressTransition.Increment();
        }

        private void Play(GameTime gameTime)
        {
            // The stream starts at raw TotalGameTime; _started then lets Update begin counting
            // paused time.
            _stream.Play(gameTime.TotalGameTime);
            _started = true;
        }

        private static Vector2 ToLayout(Vector2 screen)
        {
            // The screen's bottom edge becomes layout X 0 and its top becomes 480, and its width
            // maps to layout Y 0 to 800; on a 1600 × 960 screen a touch at (800, 960) becomes (0,
            // 400).
            return new Vector2((Tools.DisplayHeight - screen.Y) * 480f / Tools.DisplayHeight, screen.X * 800f / Tools.DisplayWidth);
        }

        private void HandleGesture(GestureSample gesture, GameTime gameTime)
        {
            Vector2 point = ToLayout(gesture.Position);

            if (gesture.GestureType == GestureType.Tap)
            {
                // With the popup open, taps at or beyond the heading column go to the popup and
                // are committed at once; taps further left still reach the controls.
                if (_popupOpen && point.Y >= HEADING_LEFT)
                {
                    _popup.TapUpdate(point);
                    _popup.CommitChanges();
                    _popup.ClearSelected();
                }
                else
                {
                    TapGrid(point, gameTime);
                }
            }
            else if (gesture.GestureType == GestureType.FreeDrag)
            {
                // The drag delta rotates like a position but without the offset, so screen Y
                // movement becomes negative layout X.
                var delta = new Vector2(-gesture.Delta.Y * 480f / Tools.DisplayHeight, gesture.Delta.X * 800f / Tools.DisplayWidth);

                if (_popupOpen)
                {
                    _popup.DragUpdate(point, delta);
                }
                else if (_editStep != null && SequencerSettings.StepEditMode == StepEditMode.Slider && point.X >= 480 - GRID_TOP)
                {
                    // A drag along the top strip in slider mode moves the edited step's shift to
                    // the semitone under the finger.
                    SetShift(ShiftAt(point.Y));
                }
            }
            else if (gesture.GestureType == GestureType.DragComplete && _popupOpen)
            {
                // Ends a popup drag by committing what DragUpdate changed and clearing the
                // selection, as a tap does.
                _popup.CommitChanges();
                _popup.ClearSelected();
            }
        }

        private void TapGrid(Vector2 point, GameTime gameTime)
        {
            // Controls come first: the first rectangle containing the point is pressed and the tap
            // ends there.
            foreach (var control in _controls)
            {
                if (control.Value.Contains(point))
                {
                    _pressedControl = control.Key;
                    _pressTransition.Reset();
                    PressControl(control.Key, gameTime);
                    return;
                }
            }

            // The row along the top: the shift strip while a step is edited, else the blocks.
            if (point.X >= 480 - GRID_TOP && point.Y >= STEPS_LEFT)
            {
                // With a step being edited, a tap sets its shift; otherwise it picks the block
                // drawn there, 48 units per selector: Y 280 gives (280 - 224) / 48 = 1, the second
                // block.
                if (_editStep != null)
                {
                    SetShift(ShiftAt(point.Y));
                }
                else if ((int)(point.Y - STEPS_LEFT) / 48 < BlockCount())
                {
                    _blockIndex = (int)(point.Y - STEPS_LEFT) / 48;
                }
                return;
            }

            // Rows count down from the top strip: X 400 gives (432 - 400) / 61 = 0, and X 300
            // gives 2.
            int row = (int)((480 - GRID_TOP - point.X) / ROW_HEIGHT);

            // Rejects taps on the top strip, on rows without a channel and left of the headings.
            if (point.X >= 480 - GRID_TOP || row >= _sequence.Channels.Count || point.Y < HEADING_LEFT)
            {
                return;
            }

            // A tap on a channel heading opens that channel's edit popup instead of touching
            // steps.
            if (point.Y < STEPS_LEFT)
            {
                SelectChannel(row);
                return;
            }

            // With 16 steps per block each cell is 576 / 16 = 36 wide, so Y 300 is column 2 of the
            // shown block.
            Step step = _sequence.Channels[row].GetStepAtIndex(BlockStart() + (int)((point.Y - STEPS_LEFT) / CellWidth()));

            if (step == null)
            {
                return;
            }

            // In step editing only one step holds EditMode, so the previous one is cleared before
            // the tapped one is marked; otherwise the tap toggles the step.
            if (_stepEditing)
            {
                if (_editStep != null)
                {
                    _editStep.EditMode = false;
                }
                _editStep = step;
                _editStep.EditMode = true;
            }
            else
            {
                step.Active = !step.Active;
            }
        }

        private void PressControl(string name, GameTime gameTime)
        {
            // Read once before the switch; only the lock case uses it.
            Loop lockLoop = _sequence.LockLoop;

            switch (name)
            {
                case "play":
                    if (_stream.State == SequenceStreamState.Playing)
                    {
                        _stream.Pause();
                    }
                    else
                    {
                        Play(gameTime);
                    }
                    break;
                case "tempo-up":
                    // Tempo moves by one per tap and goes through the stream.
                    _stream.UpdateTempo(_sequence.Tempo + 1);
                    break;
                case "tempo-down":
                    _stream.UpdateTempo(_sequence.Tempo - 1);
                    break;
                case "lock":
                    // Lock toggles: an active lock loop is removed, otherwise the shown block's
                    // steps, BlockStart to BlockEnd inclusive, become the loop.
                    if (lockLoop != null && lockLoop.Active)
                    {
                        _sequence.Unlock();
                    }
                    else
                    {
                        _sequence.Lock(new Loop() { Active = true, StartStepIndex = BlockStart(), EndStepIndex = BlockEnd() });
                    }
                    break;
                case "reset":
                    // Resets only the steps of the shown block.
                    _sequence.ResetSteps(BlockStart(), BlockEnd());
                    break;
                case "edit":
                    // Closes the popup; with it closed, switches step pitch editing on or off.
                    if (_popupOpen)
                    {
                        _popupOpen = false;
                    }
                    else
                    {
                        _stepEditing = !_stepEditing;
                        if (_editStep != null)
                        {
                            _editStep.EditMode = false;
                            _editStep = null;
                        }
                    }
                    break;
                case "load":
                    // Load, save, settings and help each start a separate Android activity by
                    // type.
                    Activity.StartActivity(typeof(ActivityLoadSequence));
                    break;
                case "save":
                    Activity.StartActivity(typeof(ActivitySaveSequence));
                    break;
                case "settings":
                    Activity.StartActivity(typeof(ActivitySettings));
                    break;
                case "help":
                    Activity.StartActivity(typeof(ActivityHelp));
                    break;
            }
        }

        private void SelectChannel(int index)
        {
            // The chosen index is saved with the settings at once and also drives the heading
            // highlight in DrawChannel.
            SequencerSettings.SelectedChannelIndex = index;
            SequencerSettings.SaveSettings();
            _popup.SelectedChannel = _sequence.Channels[index];
            _popupOpen = true;
        }

        /// <summary>
        /// The semitone under a point of the top strip: 25 cells, -12 on the left to +12.
        /// </summary>
        private int ShiftAt(float layoutY)
        {
            // Each cell is 576 / 25 = 23 after integer division; Y 500 gives (500 - 224) / 23 =
            // 12, shift 0, and Y 800 gives 25, clamped to 24, shift +12.
            int cell = (int)((layoutY - STEPS_LEFT) / (STEPS_WIDTH / (2 * SHIFT_RANGE + 1)));
            return Math.Min(Math.Max(cell, 0), 2 * SHIFT_RANGE) - SHIFT_RANGE;
        }

        /// <summary>
        /// Sets the edited step's shift; a sampled step gets its pitch-shifted sample loaded.
        /// </summary>
        private void SetShift(int shift)
        {
            _editStep.Shift = shift;

            // The pitch-shifted copy is built at most once per SampleKey, and only for a nonzero
            // shift on a step with a sample.
            if (_editStep.Shift != 0 && _editStep.Sample != null && !ModifiedSoundSamples.Samples.ContainsKey(_editStep.SampleKey))
            {
                ModifiedSoundSamples.LoadSampleSemitone(_editStep.SampleKey, _editStep.Sample.Name, _editStep.Shift);
            }
        }

        #endregion

        #region Layout

        private int BlockCount()
        {
            // One block holds four bars; BarCount 8 gives 2 blocks, and fewer than 4 bars still
            // give 1.
            return Math.Max(1, _sequence.BarCount / 4);
        }

        private int StepsPerBlock()
        {
            // Four bars of StepCount steps, so 4 × 4 = 16.
            return 4 * _sequence.StepCount;
        }

        private int BlockStart()
        {
            return _blockIndex * StepsPerBlock();
        }

        private int BlockEnd()
        {
            // Last step of the shown block, inclusive, cut at the sequence's end: block 1 of 16
            // steps ends at 31 when TotalSteps is at least 32.
            return Math.Min(BlockStart() + StepsPerBlock(), _sequence.TotalSteps) - 1;
        }

        private float CellWidth()
        {
            // A float width lets the block fill STEPS_WIDTH exactly; 16 steps give 36.
            return STEPS_WIDTH / (float)StepsPerBlock();
        }

        /// <summary>
        /// A layout rectangle of the grid: channel row, and the span along the screen's width.
        /// </summary>
        private static Rectangle RowArea(int row, float left, float width)
        {
            // Row 0 occupies X 371 to 432, just under the top strip, and each further row lies 61
            // lower in X.
            return new Rectangle(480 - GRID_TOP - (row + 1) * ROW_HEIGHT, (int)left, ROW_HEIGHT, (int)width);
        }

        private static Rectangle TopArea(float left, float width)
        {
            // Spans layout X 432 to 480, the top strip.
            return new Rectangle(480 - GRID_TOP, (int)left, GRID_TOP, (int)width);
        }

        private static Color ActiveHighlight()
        {
            // Cyan, and any other value, falls to the default (0, 255, 255).
            switch (SequencerSettings.HighlightColor)
            {
                case SequencerAndroid.HighlightColor.BrightGreen: return new Color(102, 255, 0);
                case SequencerAndroid.HighlightColor.Magenta: return new Color(255, 0, 255);
                case SequencerAndroid.HighlightColor.Orange: return new Color(255, 165, 0);
                case SequencerAndroid.HighlightColor.Red: return new Color(255, 0, 0);
                default: return new Color(0, 255, 255);
            }
        }

        /// <summary>
        /// The flat index of the step being heard, from the stream's timing.
        /// </summary>
        private int PlayingStepIndex()
        {
            double running = _stream.RunningTime.TotalMilliseconds;
            double start = _stream.SequenceStartTime.TotalMilliseconds;

            // When SequenceStartTime lies ahead of RunningTime, LastSequenceStartTime is measured
            // from instead.
            if (running < start)
            {
                start = _stream.LastSequenceStartTime.TotalMilliseconds;
            }

            // Running 10,300 ms from a start of 10,000 ms at 125 ms per step gives step 2.
            return (int)((running - start) / _stream.StepSizeMilliseconds);
        }

        #endregion

        #region Draw

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Color highlight = ActiveHighlight();
            _spriteBatch.Begin();

            _spriteBatch.Draw(SequencerAssets.Textures["dark-heading-background"], Tools.TranslateRectangle(new Rectangle(0, 0, 480, HEADING_LEFT)), Color.White);
            DrawControls();
            DrawTopRow(highlight);

            // Channels past the seventh are not drawn.
            for (int row = 0; row < Math.Min(MAX_ROWS, _sequence.Channels.Count); row++)
            {
                DrawChannel(row, highlight);
            }

            if (_stream.State == SequenceStreamState.Playing && SequencerSettings.TimingBarMode == TimingBarMode.Step)
            {
                // The column is relative to BlockStart, and the bar shows only when the heard step
                // lies in the shown block.
                int column = PlayingStepIndex() - BlockStart();
                if (column >= 0 && column < StepsPerBlock())
                {
                    _spriteBatch.Draw(SequencerAssets.Textures["timing-bar"], Tools.TranslateRectangle(new Rectangle(0, (int)(STEPS_LEFT + column * CellWidth()), 480 - GRID_TOP, 4)), Color.White);
                }
            }

            // The equalizer: 25 bands, low on the left, along the bottom of the control strip.
            for (int band = 0; band < _stream.FrequencyPeaks.Length; band++)
            {
                // A peak of 255 gives 140 units and 128 gives 70; zero heights are not drawn.
                int height = _stream.FrequencyPeaks[band] * 140 / 255;
                if (height > 0)
                {
                    // Bands step 4 units along layout Y from Y 8, each 3 wide, growing from layout
                    // X 4.
                    _spriteBatch.Draw(SequencerAssets.Textures["bar"], Tools.TranslateRectangle(new Rectangle(4, 8 + band * 4, height, 3)), highlight);
                }
            }

            if (_popupOpen)
            {
                // The popup takes the current highlight each frame, since the setting can change.
                _popup.ActiveColor = highlight;
                _popup.Draw(_spriteBatch);
            }

            _spriteBatch.End();
        }

        private void DrawControls()
        {
            foreach (var control in _controls)
            {
                string texture = control.Key;
                // Texture names come from the control key: play becomes pause while playing, lock
                // uses the lock-small set, and all but the tempo buttons take an -active or
                // -inactive suffix.
                if (texture == "play" && _stream.State == SequenceStreamState.Playing)
                {
                    texture = "pause";
                }
                else if (texture == "lock")
                {
                    texture = "lock-small";
                }

                // Lock and edit are also drawn active while their mode is on, not only while
                // pressed.
                bool pressed = control.Key == _pressedControl && _pressTransition.Scale != 1;
                bool on = (control.Key == "lock" && _sequence.LockLoop != null && _sequence.LockLoop.Active) || (control.Key == "edit" && _stepEditing);
                Rectangle area = Tools.TranslateRectangle(control.Value);

                // A pressed control grows and shrinks back about its centre.
                if (pressed)
                {
                    // At scale 1.2 a 40 × 44 area becomes 48 × 52 and moves back 4 on each axis,
                    // keeping its centre.
                    int width = (int)(area.Width * _pressTransition.Scale), height = (int)(area.Height * _pressTransition.Scale);
                    area = new Rectangle(area.X - (width - area.Width) / 2, area.Y - (height - area.Height) / 2, width, height);
                }

                if (!texture.StartsWith("tempo"))
                {
                    texture += pressed || on ? "-active" : "-inactive";
                }

                _spriteBatch.Draw(SequencerAssets.Textures[texture], area, Color.White);
            }

            // Label and value are placed directly in screen coordinates, not through
            // TranslateRectangle.
            _spriteBatch.DrawString(SequencerAssets.Fonts["TempoHeadingFont"], "Tempo", new Vector2(16, 104), Color.White);
            _spriteBatch.DrawString(SequencerAssets.Fonts["TempoFont"], _sequence.Tempo.ToString(), new Vector2(72, 104), Color.White);
        }

        private void DrawTopRow(Color highlight)
        {
            _spriteBatch.Draw(SequencerAssets.Textures["heading-background"], Tools.TranslateRectangle(TopArea(HEADING_LEFT, 800 - HEADING_LEFT)), Color.White);

            // Without an edited step the strip shows one numbered selector per block, 48 apart and
            // 44 wide, with the shown block tinted.
            if (_editStep == null)
            {
                for (int block = 0; block < BlockCount(); block++)
                {
                    Rectangle area = Tools.TranslateRectangle(TopArea(STEPS_LEFT + block * 48, 44));
                    _spriteBatch.Draw(SequencerAssets.Textures["step-box"], area, block == _blockIndex ? highlight : Color.White);
                    _spriteBatch.DrawString(SequencerAssets.Fonts["SequenceBlockFont"], (block + 1).ToString(), new Vector2(area.X + 16, area.Y + 10), Color.White);
                }
                return;
            }

            // The edited step's shift, on a piano strip of semitones or on a slider.
            float cell = STEPS_WIDTH / (2 * SHIFT_RANGE + 1);

            // The cell is 576 / 25 = 23 by integer division before it becomes a float, matching
            // ShiftAt, so drawn cells line up with tap cells.
            if (SequencerSettings.StepEditMode == StepEditMode.Piano)
            {
                for (int shift = -SHIFT_RANGE; shift <= SHIFT_RANGE; shift++)
                {
                    // The key for shift s starts at 224 + (s + 12) × 23 and is one unit narrower
                    // than its cell to leave a gap.
                    Rectangle key = Tools.TranslateRectangle(TopArea(STEPS_LEFT + (shift + SHIFT_RANGE) * cell, cell - 1));
                    _spriteBatch.Draw(SequencerAssets.Textures["step-box"], key, shift == _editStep.Shift ? highlight : Color.White);
                }
            }
            else
            {
                _spriteBatch.Draw(SequencerAssets.Textures["bar-off"], Tools.TranslateRectangle(TopArea(STEPS_LEFT, STEPS_WIDTH)), Color.White);
                // The slider knob sits in the current shift's cell: shift -12 at 224, shift 0 at
                // 500.
                _spriteBatch.Draw(SequencerAssets.Textures["edit-sample-slider"], Tools.TranslateRectangle(TopArea(STEPS_LEFT + (_editStep.Shift + SHIFT_RANGE) * cell, cell)), highlight);
            }

            // The format signs nonzero shifts, giving +5, -3 and 0.
            _spriteBatch.DrawString(SequencerAssets.Fonts["StepFont"], "Shift " + _editStep.Shift.ToString("+0;-0;0"), new Vector2(HEADING_LEFT + 4, 14), Color.White);
        }

        private void DrawChannel(int row, Color highlight)
        {
            Channel channel = _sequence.Channels[row];
            Rectangle heading = Tools.TranslateRectangle(RowArea(row, HEADING_LEFT, STEPS_LEFT - HEADING_LEFT - 2));
            bool selected = row == SequencerSettings.SelectedChannelIndex;
            // A synth channel shows its preset name, or Synth when that is null; other channels
            // show their sample's name.
            string name = channel.SoundMode == SoundMode.Synth ? (channel.Synthesizer.PresetName ?? "Synth") : channel.SoundSample.Name;
            // M for mute and S for solo, both when both are set; an empty status draws no second
            // line.
            string status = (channel.Mute ? "M " : "") + (channel.Solo ? "S" : "");

            _spriteBatch.Draw(SequencerAssets.Textures["heading-background"], heading, selected ? highlight : Color.White);
            _spriteBatch.DrawString(SequencerAssets.Fonts["ChannelNameFont"], name, new Vector2(heading.X + 4, heading.Y + 8), Color.White);
            if (status.Length > 0)
            {
                _spriteBatch.DrawString(SequencerAssets.Fonts["ChannelStatusFont"], status, new Vector2(heading.X + 4, heading.Y + 36), Color.White);
            }

            // One cell per step of the shown block; a null from GetStepAtIndex leaves a gap.
            for (int column = 0; column < StepsPerBlock(); column++)
            {
                Step step = channel.GetStepAtIndex(BlockStart() + column);

                if (step != null)
                {
                    Rectangle cell = Tools.TranslateRectangle(RowArea(row, STEPS_LEFT + column * CellWidth(), CellWidth() - 2));
                    // The edited step gets its own texture, and any active step is tinted with the
                    // highlight.
                    string texture = step.EditMode ? "step-editing" : "step-box";
                    _spriteBatch.Draw(SequencerAssets.Textures[texture], cell, step.Active ? highlight : Color.White);
                }
            }
        }

        #endregion
    }
}
