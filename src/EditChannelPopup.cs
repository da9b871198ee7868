/*
 * Runs a channel-editing popup for a sequencer. It draws a tabbed panel for the selected channel
 * and turns taps and drags into changes to that channel's sample, synthesizer, filters, volume,
 * mute and solo. Hit testing uses fixed rectangles in a touch frame with X up to 480 and Y up to
 * 800. Drawing uses pixel positions scaled from an 800-by-480 reference layout, recomputed at
 * construction and by RefreshDisplayScale. TapUpdate and DragUpdate route by the shown tab to
 * Update methods; slider groups hold the editable values, and Apply methods copy them onto the
 * channel. CommitChanges reads per-gesture flags that ClearSelected resets, so it only acts when
 * called before ClearSelected at the end of a gesture.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace SequencerAndroid
{
    /// <summary>
    /// Holds all popup state: the shown tab, slider groups that mirror the channel's settings, the
    /// wave-type page shown per oscillator and LFO, and per-gesture selection flags. Rectangles
    /// named ...Area are hit boxes tested directly against translated tap points. The matching
    /// ...DisplayArea copies come from Tools.TranslateRectangle and are used only for drawing, so a
    /// moved hit box moves its drawn highlight too.
    /// </summary>
    public class EditChannelPopup
    {
        /// <summary>
        /// Starting level of the envelope Sustain slider, whose range is 0 to 1.
        /// </summary>
        private const double GAIN_SCALE = 0.70;
        /// <summary>
        /// Top of the LFO Delay slider and the divisor in _lfoSliderScale. Changing it changes how
        /// stored delays map back onto the slider.
        /// </summary>
        private const int MAX_LFO_DELAY = 2000;

        /// <summary>
        /// Shown tab. It picks the draw method and the tap and drag handlers, and is kept to a view
        /// listed for the channel's sound mode.
        /// </summary>
        private ChannelEditView _channelEditView;
        private Color _activeColor;
        private Color _modeColor;
        private Color _popupColor;
        private Color _tabColor;
        /// <summary>
        /// Factor between LFO Delay slider units and the stored delay. It is set once in the
        /// constructor.
        /// </summary>
        private double _lfoSliderScale;
        /// <summary>
        /// Pixel positions and sizes for drawing, filled by the Calculate...Scale methods from the
        /// 800 by 480 reference layout. None of these fields is read by hit testing.
        /// </summary>
        private int _envelopeDisplayHeight;
        private int _envelopeDisplayWidth;
        private int _envelopeStartX;
        private int _envelopeStartY;
        private int _lfoDownX;
        private int _lfoDownOffsetY;
        private int _lfoOffsetY;
        private int _lfoStartY;
        private int _lfoTextX;
        private int _lfoTextOffsetY;
        private int _lfoWaveTypeStartX;
        private int _lfoWaveTypeSelectedOffsetX;
        private int _lfoWaveTypeSelectedOffsetY;
        private int _lfoWaveTypeSelectedWidth;
        private int _lfoWaveTypeSelectedHeight;
        private int _lfoWaveImageOffsetY;
        private int _lfoUpOffsetY;
        private int _lfoOffOffsetX;
        private int _lfoOffOffsetY;
        private int _lfoOffsetWidth;
        private int _lfoTextOffOffsetY;
        private int _lfoTargetTextOffsetY;
        private int _lfoTargetCutoffX;
        private int _lfoTargetLabelX;
        private int _lfoTargetPitchX;
        private int _lfoTargetVolumeX;
        private int _lfoTargetSelectedWidth;
        private int _lfoTargetSelectedHeight;
        private int _lfoTargetSelectedOffsetY;
        private int _lfoTargetCutoffSelectedX;
        private int _lfoTargetPitchSelectedX;
        private int _lfoTargetVolumeSelectedX;
        private int _oscillatorDownX;
        private int _oscillatorDownOffsetY;
        private int _oscillatorOffsetY;
        private int _oscillatorOffOffsetX;
        private int _oscillatorOffOffsetY;
        private int _oscillatorOffsetWidth;
        private int _oscillatorStartY;
        private int _oscillatorTextX;
        private int _oscillatorTextOffOffsetY;
        private int _oscillatorTextOffsetY;
        private int _oscillatorUnisonOffsetY;
        private int _oscillatorUpOffsetY;
        private int _oscillatorWaveImageOffsetY;
        private int _oscillatorWaveTypeSelectedWidth;
        private int _oscillatorWaveTypeSelectedHeight;
        private int _oscillatorWaveTypeSelectedOffsetX;
        private int _oscillatorWaveTypeSelectedOffsetY;
        private int _oscillatorWaveTypeStartX;
        private int _presetOffsetX;
        private int _presetOffsetY;
        private int _presetStartX;
        private int _presetStartY;
        private int _presetSelectedOffsetX;
        private int _presetSelectedOffsetY;
        private int _sampleOffsetX;
        private int _sampleOffsetY;
        private int _sampleSelectedOffsetX;
        private int _sampleSelectedOffsetY;
        private int _sampleStartX;
        private int _sampleStartY;
        private int _tabSelectedHeight;
        private int _tabSelectedOffsetWidth;
        private int _tabSelectedOffsetX;
        private int _tabSelectedOffsetY;
        private int _tabStartX;
        private int _tabStartY;
        private int _tabTextOffsetY;
        /// <summary>
        /// The 64-unit pitch between wave-type items in the unscaled touch frame, used to turn a
        /// tap offset into an item index. The Scaled copy is the same spacing converted to display
        /// pixels for drawing the icons.
        /// </summary>
        private int _xOffsetWaveType;
        private int _xOffsetWaveTypeScaled;
        /// <summary>
        /// Minus a quarter turn. It is applied to every arrow and wave icon so they are drawn
        /// turned to match the rotated layout.
        /// </summary>
        private float _iconRotation;
        private Texture2D _lineTexture;
        /// <summary>
        /// Set by every drag step and cleared by ClearSelected. CommitChanges skips its one-step
        /// change while it is set, so a drag never also counts as a tap.
        /// </summary>
        private Boolean _dragGestureOccurred;
        /// <summary>
        /// True while an envelope drag that started inside the diagram is running. The drag deltas
        /// are then reshaped by TransposeEnvelopeSliderDelta before editing.
        /// </summary>
        private bool _envelopeDiagramEditMode;
        /// <summary>
        /// Guards the one-time creation of the 1x1 line texture in DrawLine.
        /// </summary>
        private Boolean _initializedTextures;
        /// <summary>
        /// Set when a tap or drag arms a slider. Together with _lastSelectedSlider it lets
        /// CommitChanges apply a single step after a plain tap.
        /// </summary>
        private bool _selectedSlider;
        /// <summary>
        /// Also the source rectangle for the 8-by-8 connection-point marks in DrawEnvelope. Its
        /// width sets the scaled size of the point display area.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle _envelopePointArea;
        private Microsoft.Xna.Framework.Rectangle _envelopeDiagramArea;
        private Microsoft.Xna.Framework.Rectangle _envelopePointDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _headingArea;
        private Microsoft.Xna.Framework.Rectangle _headingDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _modeArea;
        private Microsoft.Xna.Framework.Rectangle _modeDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _lfo1TargetArea;
        private Microsoft.Xna.Framework.Rectangle _lfo1TypeArea;
        private Microsoft.Xna.Framework.Rectangle _lfo2TypeArea;
        private Microsoft.Xna.Framework.Rectangle _muteOffArea;
        private Microsoft.Xna.Framework.Rectangle _muteOffDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _muteOnArea;
        private Microsoft.Xna.Framework.Rectangle _muteOnDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _oscillator1TypeArea;
        private Microsoft.Xna.Framework.Rectangle _oscillator2TypeArea;
        private Microsoft.Xna.Framework.Rectangle _oscillator3TypeArea;
        private Microsoft.Xna.Framework.Rectangle _popupArea;
        private Microsoft.Xna.Framework.Rectangle _popupCloseArea;
        private Microsoft.Xna.Framework.Rectangle _presetSelectionArea;
        private Microsoft.Xna.Framework.Rectangle _sampleGroupDownArea;
        private Microsoft.Xna.Framework.Rectangle _sampleGroupUpArea;
        private Microsoft.Xna.Framework.Rectangle _sampleSelectionArea;
        private Microsoft.Xna.Framework.Rectangle _selectSampleArea;
        private Microsoft.Xna.Framework.Rectangle _selectSynthArea;
        private Microsoft.Xna.Framework.Rectangle _selectSampleModeArea;
        private Microsoft.Xna.Framework.Rectangle _selectSynthModeArea;
        private Microsoft.Xna.Framework.Rectangle _selectSampleModeDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _selectSynthModeDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _settingsArea;
        private Microsoft.Xna.Framework.Rectangle _soloOffArea;
        private Microsoft.Xna.Framework.Rectangle _soloOffDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _soloOnArea;
        private Microsoft.Xna.Framework.Rectangle _soloOnDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _tabArea;
        private Microsoft.Xna.Framework.Rectangle _waveTypeDownArea;
        private Microsoft.Xna.Framework.Rectangle _waveTypeUpArea;
        private Microsoft.Xna.Framework.Rectangle _tabDisplayArea;
        private Microsoft.Xna.Framework.Rectangle _popupDisplayArea;
        private Vector2 _editChannelHeadingPosition;
        private Vector2 _editChannelModePosition;
        private Vector2 _envelopeDurationPosition;
        private Vector2 _muteOffPosition;
        private Vector2 _muteOnPosition;
        private Vector2 _muteTextPosition;
        private Vector2 _sampleGroupDownPosition;
        private Vector2 _sampleGroupTextPosition;
        private Vector2 _sampleGroupUpPosition;
        private Vector2 _sampleModeHeadingPosition;
        private Vector2 _soloOffPosition;
        private Vector2 _soloOnPosition;
        private Vector2 _soloTextPosition;
        private Vector2 _synthModeHeadingPosition;
        /// <summary>
        /// Channel being edited. It is assigned only through SelectedChannel, so the sliders are
        /// always refreshed from the new channel.
        /// </summary>
        private Channel _selectedChannel;
        /// <summary>
        /// The group index and group name for the sample and preset pages are kept in step by the
        /// Up and Down methods. The name is the prefix of the cell keys in the display lookups.
        /// </summary>
        private int _presetGroupIndex;
        private int _sampleGroupIndex;
        /// <summary>
        /// Name of the slider group picked by the current gesture on the LFO or Waveform tab. It is
        /// emptied by ClearSelected, so the next gesture picks a group again.
        /// </summary>
        private String _lfoSliderName;
        private String _oscillatorSliderName;
        private String _presetGroupName;
        private String _sampleGroupName;
        /// <summary>
        /// Slider armed by the last tap or drag, kept for CommitChanges to step.
        /// </summary>
        private SliderControl _lastSelectedSlider;
        private SliderGroup _envelopeSliders;
        private SliderGroup _filterSliders;
        private SliderGroup _volumeSliders;
        /// <summary>
        /// Slider groups keyed by LFO and oscillator name. Only LFO 1 has a group, while the
        /// selected-page dictionaries below also hold other LFO names.
        /// </summary>
        private Dictionary<String, SliderGroup> _lfoSliders;
        private Dictionary<String, SliderGroup> _oscillatorSliders;
        /// <summary>
        /// Per LFO and per oscillator, the key of the wave-type page currently shown from
        /// _waveTypeGroups.
        /// </summary>
        private Dictionary<String, int> _lfoSelectedGroup;
        private Dictionary<String, int> _oscillatorSelectedGroup;
        /// <summary>
        /// Map a grid cell key of the form group-R&lt;row&gt;-C&lt;column&gt; to a preset or sample
        /// name. They are built once at construction and read when a cell is tapped.
        /// </summary>
        private Dictionary<String, String> _presetDisplayLookup;
        private Dictionary<String, String> _sampleDisplayLookup;
        /// <summary>
        /// Discrete slider stops: note frequencies for the oscillator Frequency sliders, and 97
        /// fractional steps for the LFO Amount slider.
        /// </summary>
        private List<SliderItem> _frequencies;
        private List<SliderItem> _modulationFrequencies;
        /// <summary>
        /// Tab widths in pixels, kept parallel by index to the view lists. The third synth tab
        /// (LFO) is narrower than the others.
        /// </summary>
        private List<int> _sampleEditViewsOffsets;
        private List<int> _synthEditViewsOffsets;
        /// <summary>
        /// Tabs available in each sound mode, in display order. The first entry is the fallback
        /// when a channel or mode change leaves the current tab unavailable.
        /// </summary>
        private List<ChannelEditView> _sampleEditViews;
        private List<ChannelEditView> _synthEditViews;
        private List<WaveType> _lfoWaveTypes;
        /// <summary>
        /// Maps each wave type to the texture name of its small icon. Every type on a page needs an
        /// entry, or drawing that page throws on the dictionary lookup.
        /// </summary>
        private Dictionary<WaveType, String> _waveTypes;
        /// <summary>
        /// _waveTypeGroups holds pages of six wave types keyed from 0 upward.
        /// _waveTypeDisplayGroups is the reverse map from a type to its page. None is on no page.
        /// </summary>
        private Dictionary<WaveType, int> _waveTypeDisplayGroups;
        private Dictionary<int, List<WaveType>> _waveTypeGroups;

        public Double DisplayHeight { get; set; }
        public Double DisplayWidth { get; set; }

        public Color ActiveColor
        {
            get
            {
                return _activeColor;
            }

            set
            {
                _activeColor = value;
            }
        }

        /// <summary>
        /// Setting it re-syncs every slider from the new channel and may switch the shown tab.
        /// </summary>
        public Channel SelectedChannel
        {
            get
            {
                return _selectedChannel;
            }

            set
            {
                SetSelectedChannel(value);
            }
        }

        /// <summary>
        /// Builds the layout, the grid lookups, the wave-type pages and the sliders. The two sizes
        /// are stored on the properties, while every layout figure comes from the Tools scaling
        /// helpers.
        /// </summary>
        public EditChannelPopup(Double displayHeight, Double displayWidth)
        {
            DisplayHeight = displayHeight;
            DisplayWidth = displayWidth;

            // The hit rectangles below are fixed coordinates in the touch frame. They are compared
            // directly against translated tap points, so they must stay in that frame and never be
            // scaled.
            _envelopePointArea = new Microsoft.Xna.Framework.Rectangle(0, 0, 8, 8);
            _envelopeDiagramArea = new Microsoft.Xna.Framework.Rectangle(240, 132, 120, 668);

            _headingArea = new Microsoft.Xna.Framework.Rectangle(432, 128, 48, 672);
            _popupArea = new Microsoft.Xna.Framework.Rectangle(0, 128, 480, 672);
            _popupCloseArea = new Microsoft.Xna.Framework.Rectangle(0, 416, 48, 96);

            // Settings overlaps the tab strip between X 384 and 400. TapUpdate tests the tabs
            // first, so that band belongs to the tabs.
            _settingsArea = new Microsoft.Xna.Framework.Rectangle(0, 128, 400, 672);
            _tabArea = new Microsoft.Xna.Framework.Rectangle(384, 128, 48, 672);

            // The mode selectors sit one above the other: Sample spans Y 568 to 668 and Synth
            // spans Y 672 to 772.
            _selectSampleArea = new Microsoft.Xna.Framework.Rectangle(420, 568, 56, 100);
            _selectSynthArea = new Microsoft.Xna.Framework.Rectangle(420, 672, 56, 100);
            _selectSampleModeArea = new Microsoft.Xna.Framework.Rectangle(436, 568, 40, 100);
            _selectSynthModeArea = new Microsoft.Xna.Framework.Rectangle(436, 672, 40, 100);

            _presetSelectionArea = new Microsoft.Xna.Framework.Rectangle(60, 128, 308, 672);
            _sampleGroupDownArea = new Microsoft.Xna.Framework.Rectangle(0, 132, 64, 100);
            _sampleGroupUpArea = new Microsoft.Xna.Framework.Rectangle(0, 296, 64, 100);
            _sampleSelectionArea = new Microsoft.Xna.Framework.Rectangle(60, 128, 308, 672);

            // The LFO target selector (X 120 to 200) overlaps the LFO 2 type column (X 148 to 208)
            // between X 148 and 200. UpdateLfos tests the target first, so the target wins there.
            _lfo1TargetArea = new Microsoft.Xna.Framework.Rectangle(120, 224, 80, 312);
            _lfo1TypeArea = new Microsoft.Xna.Framework.Rectangle(312, 224, 60, 576);
            _lfo2TypeArea = new Microsoft.Xna.Framework.Rectangle(148, 224, 60, 576);

            // Wave-type columns for the three oscillators, interleaved with their slider groups
            // from InitializeOscillatorSliders. For example, the Osc 1 sliders span X 248 to 312
            // and its types span X 312 to 372.
            _oscillator1TypeArea = new Microsoft.Xna.Framework.Rectangle(312, 136, 60, 664);
            _oscillator2TypeArea = new Microsoft.Xna.Framework.Rectangle(188, 136, 60, 664);
            _oscillator3TypeArea = new Microsoft.Xna.Framework.Rectangle(64, 136, 60, 664);

            _muteOffArea = new Microsoft.Xna.Framework.Rectangle(312, 324, 48, 80);
            _muteOnArea = new Microsoft.Xna.Framework.Rectangle(312, 224, 48, 80);
            _soloOffArea = new Microsoft.Xna.Framework.Rectangle(248, 324, 48, 80);
            _soloOnArea = new Microsoft.Xna.Framework.Rectangle(248, 224, 48, 80);

            _modeArea = new Microsoft.Xna.Framework.Rectangle(432, 480, 48, 320);

            // Y bands shared by every oscillator and LFO column: 224 to 272 pages back and 656 to
            // 704 pages forward.
            _waveTypeDownArea = new Microsoft.Xna.Framework.Rectangle(0, 224, 48, 48);
            _waveTypeUpArea = new Microsoft.Xna.Framework.Rectangle(0, 656, 48, 48);

            // Background tints over the heading-background texture: translucent black for the
            // popup and heading (alpha 220), translucent gray for the tabs (alpha 240), and opaque
            // gray for the mode band.
            _popupColor = new Color(0, 0, 0, 220);
            _tabColor = new Color(128, 128, 128, 240);
            _modeColor = new Color(108, 108, 108);

            _iconRotation = (float)(Math.PI / (-2));
            _activeColor = new Color(0, 255, 255);
            // The sample page starts on group 0, named Drum Kit, and presets start on Presets 1.
            // SetSelectedChannel may later move the sample page to the channel's group.
            _sampleGroupIndex = 0;
            _sampleGroupName = "Drum Kit";
            _presetGroupName = "Presets 1";
            _xOffsetWaveType = 64;
            _xOffsetWaveTypeScaled = Tools.RelToAbsW(_xOffsetWaveType / 800.0);

            // Volume is in both lists, so switching the sound mode while on the Volume tab keeps
            // that tab open.
            _sampleEditViews = new List<ChannelEditView> { ChannelEditView.Samples, ChannelEditView.Volume };
            _synthEditViews = new List<ChannelEditView> { ChannelEditView.Presets, ChannelEditView.Waveform, ChannelEditView.LFO, ChannelEditView.Envelope, ChannelEditView.Filter, ChannelEditView.Volume };
            _sampleEditViewsOffsets = new List<int> { Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145) };
            _synthEditViewsOffsets = new List<int> { Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.095), Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145) };

            _oscillatorSelectedGroup = new Dictionary<string, int>();
            _oscillatorSelectedGroup.Add("Osc 1", 0);
            _oscillatorSelectedGroup.Add("Osc 2", 0);
            _oscillatorSelectedGroup.Add("Osc 3", 0);

            _lfoSelectedGroup = new Dictionary<string, int>();
            _lfoSelectedGroup.Add("LFO 1", 0);
            _lfoSelectedGroup.Add("LFO 2", 0);
            _lfoSelectedGroup.Add("LFO 3", 0);

            // Until a channel is set the view is Presets. The first SetSelectedChannel call
            // replaces it with the first tab of the channel's mode.
            _channelEditView = ChannelEditView.Presets;
            int storageDiscount = 2;
            // With storageDiscount 2 the factor is 44100 × 2 / 2000 = 44.1. The Delay slider value
            // is multiplied by it when written to an LFO and divided by it when read back.
            _lfoSliderScale = 44100.0 * storageDiscount / MAX_LFO_DELAY;

            // The wave-type pages and icon names read Purchases.ProPack only here. A purchase made
            // after construction is not reflected until a new popup is built.
            CalculateDisplayScale();

            LoadPresetDisplayVariables();
            LoadSampleDisplayVariables();
            LoadWaveTypes();
            LoadWaveTypeGroups();
            InitializeSliders();
        }

        /// <summary>
        /// Recomputes every drawing position from the current display size. It runs at construction
        /// and in RefreshDisplayScale.
        /// </summary>
        private void CalculateDisplayScale()
        {
            CalculateBackgroundScale();
            CalculateTabScale();
            CalculateSampleScale();
            CalculateVolumeScale();
            CalculatePresetScale();
            CalculateOscillatorScale();
            CalculateLfoScale();
            CalculateEnvelopeScale();
        }

        /// <summary>
        /// Call this after the display size changes. It recomputes this popup's positions and asks
        /// each slider group to rescale. Only the groups created in InitializeSliders are listed,
        /// so a new group must also be added here.
        /// </summary>
        public void RefreshDisplayScale()
        {
            CalculateDisplayScale();

            _envelopeSliders.CalculateScale(false);
            _filterSliders.CalculateScale(false);
            _volumeSliders.CalculateScale(false);

            _oscillatorSliders["Osc 1"].CalculateScale(false);
            _oscillatorSliders["Osc 2"].CalculateScale(false);
            _oscillatorSliders["Osc 3"].CalculateScale(false);

            _lfoSliders["LFO 1"].CalculateScale(false);
        }

        /// <summary>
        /// Converts the LFO tab layout from the 800 by 480 reference design into pixels: widths via
        /// RelToAbsW(x/800) and heights via RelToAbsH(y/480). Each target highlight X sits 20
        /// reference units left of its label, so the highlight box starts just before the word.
        /// </summary>
        private void CalculateLfoScale()
        {
            _lfoOffsetY = Tools.RelToAbsH(124.0 / 480);
            _lfoStartY = Tools.RelToAbsH(108.0 / 480);

            _lfoTextX = Tools.RelToAbsW(148.0 / 800);
            _lfoTextOffsetY = Tools.RelToAbsH(6.0 / 480);

            _lfoDownX = Tools.RelToAbsW(224.0 / 800);
            _lfoDownOffsetY = Tools.RelToAbsH(28.0 / 480);

            _lfoWaveTypeStartX = Tools.RelToAbsW(272.0 / 800);
            _lfoWaveTypeSelectedOffsetX = Tools.RelToAbsW(8.0 / 800);
            _lfoWaveTypeSelectedOffsetY = Tools.RelToAbsH(4.0 / 480);
            _lfoWaveTypeSelectedWidth = Tools.RelToAbsW(56.0 / 800);
            _lfoWaveTypeSelectedHeight = Tools.RelToAbsH(32.0 / 480);

            _lfoWaveImageOffsetY = Tools.RelToAbsH(28.0 / 480);
            _lfoUpOffsetY = Tools.RelToAbsH(28.0 / 480);
            _lfoOffOffsetX = Tools.RelToAbsW(8.0 / 800);
            _lfoOffOffsetY = Tools.RelToAbsH(4.0 / 480);
            _lfoOffsetWidth = Tools.RelToAbsW(54.0 / 800);
            _lfoTextOffOffsetY = Tools.RelToAbsH(8.0 / 480);

            _lfoTargetTextOffsetY = Tools.RelToAbsH(200.0 / 480);
            _lfoTargetLabelX = Tools.RelToAbsW(148.0 / 800);
            _lfoTargetPitchX = Tools.RelToAbsW(252.0 / 800);
            _lfoTargetVolumeX = Tools.RelToAbsW(360.0 / 800);
            _lfoTargetCutoffX = Tools.RelToAbsW(468.0 / 800);
            _lfoTargetSelectedWidth = Tools.RelToAbsW(100.0 / 800);
            _lfoTargetSelectedHeight = Tools.RelToAbsH(48.0 / 480);
            _lfoTargetSelectedOffsetY = Tools.RelToAbsH(184.0 / 480);
            _lfoTargetPitchSelectedX = Tools.RelToAbsW(232.0 / 800);
            _lfoTargetVolumeSelectedX = Tools.RelToAbsW(340.0 / 800);
            _lfoTargetCutoffSelectedX = Tools.RelToAbsW(448.0 / 800);
        }

        /// <summary>
        /// Uses the same layout scheme as the LFO tab, plus the unison tag offset and the scaled
        /// wave-icon spacing.
        /// </summary>
        private void CalculateOscillatorScale()
        {
            _xOffsetWaveTypeScaled = Tools.RelToAbsW(_xOffsetWaveType / 800.0);
            _oscillatorOffsetY = Tools.RelToAbsH(124.0 / 480);
            _oscillatorStartY = Tools.RelToAbsH(108.0 / 480);

            _oscillatorTextX = Tools.RelToAbsW(148.0 / 800);
            _oscillatorTextOffsetY = Tools.RelToAbsH(6.0 / 480);
            _oscillatorUnisonOffsetY = Tools.RelToAbsH(30.0 / 480);

            _oscillatorDownX = Tools.RelToAbsW(224.0 / 800);
            _oscillatorDownOffsetY = Tools.RelToAbsH(28.0 / 480);

            _oscillatorWaveTypeStartX = Tools.RelToAbsW(272.0 / 800);
            _oscillatorWaveTypeSelectedOffsetX = Tools.RelToAbsW(8.0 / 800);
            _oscillatorWaveTypeSelectedOffsetY = Tools.RelToAbsH(4.0 / 480);
            _oscillatorWaveTypeSelectedWidth = Tools.RelToAbsW(56.0 / 800);
            _oscillatorWaveTypeSelectedHeight = Tools.RelToAbsH(32.0 / 480);

            _oscillatorWaveImageOffsetY = Tools.RelToAbsH(28.0 / 480);
            _oscillatorUpOffsetY = Tools.RelToAbsH(28.0 / 480);
            _oscillatorOffOffsetX = Tools.RelToAbsW(8.0 / 800);
            _oscillatorOffOffsetY = Tools.RelToAbsH(4.0 / 480);
            _oscillatorOffsetWidth = Tools.RelToAbsW(54.0 / 800);
            _oscillatorTextOffOffsetY = Tools.RelToAbsH(6.0 / 480);
        }

        /// <summary>
        /// The envelope diagram starts at 20% of the width and 50% of the height and spans 75% of
        /// the width and 25% of the height. Its Y start is the baseline, and the curve is drawn
        /// above it. The point display area is square, with both sides scaled from the width.
        /// </summary>
        private void CalculateEnvelopeScale()
        {
            //Envelope
            _envelopePointDisplayArea = new Microsoft.Xna.Framework.Rectangle(0, 0, Tools.RelToAbsW(_envelopePointArea.Width / 800.0), Tools.RelToAbsW(_envelopePointArea.Width / 800.0));
            _envelopeDisplayHeight = Tools.RelToAbsH(0.25);
            _envelopeDisplayWidth = Tools.RelToAbsW(0.75);
            _envelopeStartX = Tools.RelToAbsW(0.2);
            _envelopeStartY = Tools.RelToAbsH(0.5);
            _envelopeDurationPosition = new Vector2(_envelopeStartX + Tools.RelToAbsW(208.0 / 800), _envelopeStartY - Tools.RelToAbsH(14.0 / 480));
        }

        /// <summary>
        /// The highlight boxes reuse the mute and solo hit rectangles through TranslateRectangle,
        /// so the drawn box and the touch target stay aligned.
        /// </summary>
        private void CalculateVolumeScale()
        {
            //Volume
            _muteTextPosition = new Vector2(Tools.RelToAbsW(0.19), Tools.RelToAbsH(136.0 / 480));
            _muteOffPosition = new Vector2(Tools.RelToAbsW(0.435), Tools.RelToAbsH(136.0 / 480));
            _muteOnPosition = new Vector2(Tools.RelToAbsW(0.31), Tools.RelToAbsH(136.0 / 480));
            _soloTextPosition = new Vector2(Tools.RelToAbsW(0.19), Tools.RelToAbsH(200.0 / 480));
            _soloOffPosition = new Vector2(Tools.RelToAbsW(0.435), Tools.RelToAbsH(200.0 / 480));
            _soloOnPosition = new Vector2(Tools.RelToAbsW(0.31), Tools.RelToAbsH(200.0 / 480));

            _muteOffDisplayArea = Tools.TranslateRectangle(_muteOffArea);
            _muteOnDisplayArea = Tools.TranslateRectangle(_muteOnArea);
            _soloOffDisplayArea = Tools.TranslateRectangle(_soloOffArea);
            _soloOnDisplayArea = Tools.TranslateRectangle(_soloOnArea);
        }

        /// <summary>
        /// The group arrows sit at 95% of the height. The group name is placed 24 pixels above
        /// them, an unscaled offset.
        /// </summary>
        private void CalculateSampleScale()
        {
            //Samples
            _sampleGroupDownPosition = new Vector2(Tools.RelToAbsW(0.185), Tools.RelToAbsH(0.95));
            _sampleGroupUpPosition = new Vector2(Tools.RelToAbsW(0.395), Tools.RelToAbsH(0.95));
            // Uses the down arrow's Y, so this must run after _sampleGroupDownPosition is set.
            _sampleGroupTextPosition = new Vector2(Tools.RelToAbsW(0.23), _sampleGroupDownPosition.Y - 24);

            _sampleOffsetX = Tools.RelToAbsW(0.165);
            _sampleOffsetY = Tools.RelToAbsH(0.0958333333);
            _sampleStartX = Tools.RelToAbsW(0.185);
            _sampleStartY = Tools.RelToAbsH(0.2333333333);
            _sampleSelectedOffsetX = Tools.RelToAbsW(0.02);
            _sampleSelectedOffsetY = Tools.RelToAbsH(0.0666666667);
        }

        /// <summary>
        /// The preset grid uses exactly the same spacing as the sample grid.
        /// </summary>
        private void CalculatePresetScale()
        {
            _presetOffsetX = Tools.RelToAbsW(0.165);
            _presetOffsetY = Tools.RelToAbsH(0.0958333333);
            _presetStartX = Tools.RelToAbsW(0.185);
            _presetStartY = Tools.RelToAbsH(0.2333333333);
            _presetSelectedOffsetX = Tools.RelToAbsW(0.02);
            _presetSelectedOffsetY = Tools.RelToAbsH(0.0666666667);
        }

        /// <summary>
        /// Rebuilds the tab widths at the current display width. UpdateTabs converts these widths
        /// back into the 800-unit frame, so touch and drawing stay in step only while both use
        /// these lists.
        /// </summary>
        private void CalculateTabScale()
        {
            _sampleEditViewsOffsets = new List<int> { Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145) };
            _synthEditViewsOffsets = new List<int> { Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.095), Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145), Tools.RelToAbsW(0.145) };

            _tabDisplayArea = Tools.TranslateRectangle(_tabArea);

            _tabStartX = Tools.RelToAbsW(0.185);
            _tabStartY = _tabDisplayArea.Y + Tools.RelToAbsH(0.075);
            _tabSelectedOffsetX = Tools.RelToAbsW(0.01);
            _tabSelectedOffsetY = Tools.RelToAbsH(0.0666666667);
            _tabSelectedOffsetWidth = Tools.RelToAbsW(0.02);
            _tabSelectedHeight = Tools.RelToAbsH(0.0833333333);
            _tabTextOffsetY = Tools.RelToAbsH(0.05);
           
        }

        /// <summary>
        /// Places the heading, the Mode label and the two mode names across the top band, and
        /// translates the background and mode-selector rectangles.
        /// </summary>
        private void CalculateBackgroundScale()
        {
            _editChannelHeadingPosition = new Vector2(Tools.RelToAbsW(0.185), Tools.RelToAbsH(0.025));
            _editChannelModePosition = new Vector2(Tools.RelToAbsW(0.63), Tools.RelToAbsH(0.0291666667));
            _sampleModeHeadingPosition = new Vector2(Tools.RelToAbsW(0.73), Tools.RelToAbsH(0.0291666667));
            _synthModeHeadingPosition = new Vector2(Tools.RelToAbsW(0.8675), Tools.RelToAbsH(0.0291666667));

            _headingDisplayArea = Tools.TranslateRectangle(_headingArea);
            _modeDisplayArea = Tools.TranslateRectangle(_modeArea);
            _popupDisplayArea = Tools.TranslateRectangle(_popupArea);
            _selectSampleModeDisplayArea = Tools.TranslateRectangle(_selectSampleModeArea);
            _selectSynthModeDisplayArea = Tools.TranslateRectangle(_selectSynthModeArea);
        }

        /// <summary>
        /// Splits the wave types into pages of six keyed from 0 upward. Pages 2 and 3 exist only
        /// with the ProPack purchase. The reverse map is then filled from the pages, and
        /// Dictionary.Add throws if any type is listed on two pages.
        /// </summary>
        private void LoadWaveTypeGroups()
        {
            _waveTypeGroups = new Dictionary<int, List<WaveType>>();
            _waveTypeGroups.Add(0, new List<WaveType>() { WaveType.Sine, WaveType.Sawtooth, WaveType.Square, WaveType.Triangular, WaveType.SineHalfDelayed, WaveType.SineDoubleInvertedCenter });
            _waveTypeGroups.Add(1, new List<WaveType>() { WaveType.SineInvertedCenter, WaveType.SquareDoubleSloped, WaveType.SineDistorted, WaveType.SineTremoloDecay, WaveType.SineInvertedDistorted, WaveType.SawtoothDoubleInvertedIncreasing });

            if (Purchases.ProPack)
            {
                _waveTypeGroups.Add(2, new List<WaveType>() { WaveType.Pulse, WaveType.AlternatingSawSquare, WaveType.Log, WaveType.SineHarmonics, WaveType.ThirdLog, WaveType.SampleAndHold });
                _waveTypeGroups.Add(3, new List<WaveType>() { WaveType.SineBitcrushed, WaveType.ThreeSine, WaveType.SinePlusDoubleSine, WaveType.TwoSineIncreasing, WaveType.SquareSineSaw, WaveType.TwoSineTanh });
            }

            _waveTypeDisplayGroups = new Dictionary<WaveType, int>();

            foreach (int key in _waveTypeGroups.Keys)
            {
                foreach (WaveType waveType in _waveTypeGroups[key])
                {
                    _waveTypeDisplayGroups.Add(waveType, key);
                }
            }
        }

        /// <summary>
        /// Pulls the channel's volume into the Volume slider after it was changed elsewhere. It
        /// does nothing when no channel is set.
        /// </summary>
        public void SyncMixerChanges()
        {
            if (_selectedChannel != null)
            {
                _volumeSliders.Sliders["Volume"].Value = _selectedChannel.Volume;
            }
        }

        /// <summary>
        /// Every wave type that can appear on a page needs a texture name here, with the ProPack
        /// ones under the same flag as their pages. None has no icon.
        /// </summary>
        private void LoadWaveTypes()
        {
            _waveTypes = new Dictionary<WaveType, string>();

            _waveTypes.Add(WaveType.Sine, "wave-sine-small");
            _waveTypes.Add(WaveType.Sawtooth, "wave-sawtooth-small");
            _waveTypes.Add(WaveType.Square, "wave-square-small");
            _waveTypes.Add(WaveType.Triangular, "wave-triangular-small");
            _waveTypes.Add(WaveType.SineHalfDelayed, "wave-sine-half-delayed-small");
            _waveTypes.Add(WaveType.SineDoubleInvertedCenter, "wave-sine-double-inverted-center-small");
            _waveTypes.Add(WaveType.SineInvertedCenter, "wave-sine-inverted-center-small");
            _waveTypes.Add(WaveType.SquareDoubleSloped, "wave-square-double-sloped-small");
            _waveTypes.Add(WaveType.SineDistorted, "wave-sine-distorted-small");
            _waveTypes.Add(WaveType.SineTremoloDecay, "wave-sine-tremolo-decay-small");
            _waveTypes.Add(WaveType.SineInvertedDistorted, "wave-sine-inverted-distorted-small");
            _waveTypes.Add(WaveType.SawtoothDoubleInvertedIncreasing, "wave-sawtooth-double-inverted-decreasing-small");

            if (Purchases.ProPack)
            {
                _waveTypes.Add(WaveType.Pulse, "wave-pulse-small");
                _waveTypes.Add(WaveType.AlternatingSawSquare, "wave-saw-square-small");
                _waveTypes.Add(WaveType.Log, "wave-log-small");
                _waveTypes.Add(WaveType.SineHarmonics, "wave-sine-harmonics-small");
                _waveTypes.Add(WaveType.ThirdLog, "wave-third-log-small");
                _waveTypes.Add(WaveType.SampleAndHold, "wave-sample-and-hold-small");
                _waveTypes.Add(WaveType.SineBitcrushed, "wave-sine-bitcrushed-small");
                _waveTypes.Add(WaveType.ThreeSine, "wave-three-sine-small");
                _waveTypes.Add(WaveType.SinePlusDoubleSine, "wave-sine-plus-double-sine-small");
                _waveTypes.Add(WaveType.TwoSineTanh, "wave-two-sine-tanh-small");
                _waveTypes.Add(WaveType.TwoSineIncreasing, "wave-two-sine-increasing-small");
                _waveTypes.Add(WaveType.SquareSineSaw, "wave-square-sine-saw-small");
            }

            _lfoWaveTypes = new List<WaveType>();
            _lfoWaveTypes.Add(WaveType.Sine);
            _lfoWaveTypes.Add(WaveType.Sawtooth);
            _lfoWaveTypes.Add(WaveType.Square);
            _lfoWaveTypes.Add(WaveType.Triangular);
            _lfoWaveTypes.Add(WaveType.None);
        }

        /// <summary>
        /// InitializeFixedValues must run first, because the LFO Amount and oscillator Frequency
        /// sliders are built from the lists it creates.
        /// </summary>
        private void InitializeSliders()
        {
            InitializeFixedValues();
            InitializeEnvelopeSliders();
            InitializeFiltersSliders();
            InitializeLfoSliders();
            InitializeOscillatorSliders();
            InitializeVolumeSliders();
        }

        /// <summary>
        /// Only LFO 1 gets sliders. Delay runs from 0 to MAX_LFO_DELAY in steps of 10 and is
        /// rescaled by _lfoSliderScale when applied.
        /// </summary>
        private void InitializeLfoSliders()
        {
            _lfoSliders = new Dictionary<String, SliderGroup>();

            SliderGroup lfo1Controls = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(184, 124, 128, 672));
            // Amount snaps to the 97 fractional stops from InitializeFixedValues.
            lfo1Controls.AddSlider("Amount", 0.2, 0.0, 1.0, _modulationFrequencies);
            lfo1Controls.AddSlider("Rate", 4.0, 0.0, 5.0, 0.025);
            lfo1Controls.AddSlider("Delay", 0.0, 0.0, MAX_LFO_DELAY, 10);
            _lfoSliders.Add("LFO 1", lfo1Controls);
        }

        private void InitializeFixedValues()
        {
            _frequencies = new List<SliderItem>();
            _modulationFrequencies = new List<SliderItem>();

            // One stop per note in AudioReference.Notes, in that dictionary's enumeration order,
            // labelled with the note name.
            foreach (int key in AudioReference.Notes.Keys)
            {
                _frequencies.Add(new SliderItem() { Value = AudioReference.Notes[key].Frequency, DisplayName = AudioReference.Notes[key].Name });
            }

            // Builds 97 stops from 2^(i/96) − 1. For example, i = 0 gives 0, i = 48 gives about
            // 0.414 and i = 96 gives 1, so the steps are finer near 0 and coarser near 1.
            var octave = 96;
            for (int i = 0; i <= octave; i++)
            {
                _modulationFrequencies.Add(new SliderItem() { Value = Math.Pow(2.0, (double)i / octave) - 1.0 });
            }
        }

        /// <summary>
        /// Cutoff and Resonance span 0 to 100 in half steps, and Distortion spans 0 to 1. Cutoff
        /// starts at the top of its range.
        /// </summary>
        private void InitializeFiltersSliders()
        {
            _filterSliders = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(272, 128, 64, 672));
            _filterSliders.AddSlider("Cutoff", 100, 0.0, 100.0, 0.5);
            _filterSliders.AddSlider("Resonance", 0, 0.0, 100.0, 0.5);
            _filterSliders.AddSlider("Distortion", 0.0, 0.0, 1.0, 0.01);
        }

        /// <summary>
        /// Volume runs from 0 to 3 in steps of 0.03, starting at 1.
        /// </summary>
        private void InitializeVolumeSliders()
        {
            _volumeSliders = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(148, 128, 64, 672));
            _volumeSliders.AddSlider("Volume", 1.0, 0.0, 3.0, 0.03);
        }

        /// <summary>
        /// Gives each preset a grid key group-R&lt;row&gt;-C&lt;column&gt;, five per row, with rows
        /// counting down from 6. For example, the seventh preset of a group gets R5-C1, because R6
        /// holds items 0 to 4. SelectPreset rebuilds the same key form from a tap.
        /// </summary>
        private void LoadPresetDisplayVariables()
        {
            int rowItemAddition = 5;
            int displayColumn = 0;
            int displayRow = 0;
            String displayName = "";
            _presetDisplayLookup = new Dictionary<string, string>();
            foreach (String groupName in PresetDefinitions.PresetGroups.Keys)
            {
                displayColumn = 0;
                displayRow = 6;
                foreach (String presetName in PresetDefinitions.PresetGroups[groupName].Presets.Keys)
                {
                    displayName = groupName + "-R" + displayRow + "-C" + displayColumn;

                    // Add would throw on a repeated key, so the first name placed on a cell keeps
                    // it.
                    if (!_presetDisplayLookup.ContainsKey(displayName))
                    {
                        _presetDisplayLookup.Add(displayName, presetName);
                    }

                    if (displayColumn < rowItemAddition - 1)
                    {
                        displayColumn++;
                    }
                    else
                    {
                        displayColumn = 0;
                        displayRow--;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same grid keying as the presets, applied to each sample group.
        /// </summary>
        private void LoadSampleDisplayVariables()
        {
            int rowItemAddition = 5;
            int displayColumn = 0;
            int displayRow = 0;
            String displayName = "";
            _sampleDisplayLookup = new Dictionary<string, string>();
            foreach (String groupName in SequencerAssets.SoundSampleGroups.Keys)
            {
                displayColumn = 0;
                displayRow = 6;
                foreach (String sampleName in SequencerAssets.SoundSampleGroups[groupName].SoundSamples.Keys)
                {
                    displayName = groupName + "-R" + displayRow + "-C" + displayColumn;

                    if (!_sampleDisplayLookup.ContainsKey(displayName))
                    {
                        _sampleDisplayLookup.Add(displayName, sampleName);
                    }

                    if (displayColumn < rowItemAddition - 1)
                    {
                        displayColumn++;
                    }
                    else
                    {
                        displayColumn = 0;
                        displayRow--;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every setting of the new channel into the sliders, then chooses the tab. The tab
        /// resets to the mode's first one on the first channel, or when the mode differs from the
        /// previous channel's and the current tab is not in the new mode's list. On the Waveform or
        /// LFO tab, each shown page then jumps to the page holding that oscillator's current type.
        /// </summary>
        private void SetSelectedChannel(Channel value)
        {
            SoundMode previousSoundMode = SoundMode.Sample;
            Boolean initializeChannelEditView = false;

            if (_selectedChannel == null)
            {
                initializeChannelEditView = true;
            }
            else
            {
                previousSoundMode = _selectedChannel.SoundMode;
            }

            _selectedChannel = value;

            _envelopeSliders.Sliders["Attack"].Value = _selectedChannel.Synthesizer.Envelope.Attack;
            _envelopeSliders.Sliders["Decay"].Value = _selectedChannel.Synthesizer.Envelope.Decay;
            _envelopeSliders.Sliders["Gate Time"].Value = _selectedChannel.Synthesizer.Envelope.GateTime;
            _envelopeSliders.Sliders["Release"].Value = _selectedChannel.Synthesizer.Envelope.Release;
            _envelopeSliders.Sliders["Sustain"].Value = _selectedChannel.Synthesizer.Envelope.Sustain;

            foreach (String key in _selectedChannel.Synthesizer.Oscillators.Keys)
            {
                // Requires every oscillator name on the synthesizer to be one of the slider keys
                // Osc 1 to Osc 3.
                _oscillatorSliders[key].Sliders["Frequency"].Value = _selectedChannel.Synthesizer.Oscillators[key].Frequency;
                _oscillatorSliders[key].Sliders["Detune"].Value = _selectedChannel.Synthesizer.Oscillators[key].Detune;
            }


            foreach (String key in _selectedChannel.Synthesizer.LowFrequencyOscillators.Keys)
            {
                // LFOs without a slider group are skipped; only LFO 1 has one.
                if (_lfoSliders.ContainsKey(key))
                {
                    _lfoSliders[key].Sliders["Amount"].Value = _selectedChannel.Synthesizer.LowFrequencyOscillators[key].Amount;
                    // The stored delay is converted back to slider units, so a stored 44100 shows
                    // as 1000.
                    _lfoSliders[key].Sliders["Delay"].Value = _selectedChannel.Synthesizer.LowFrequencyOscillators[key].Delay / _lfoSliderScale;
                    _lfoSliders[key].Sliders["Rate"].Value = _selectedChannel.Synthesizer.LowFrequencyOscillators[key].Rate;
                }
            }

            _filterSliders.Sliders["Cutoff"].Value = _selectedChannel.FilterChain.LowpassFilter.Cutoff;
            _filterSliders.Sliders["Resonance"].Value = _selectedChannel.FilterChain.LowpassFilter.Resonance;
            _filterSliders.Sliders["Distortion"].Value = _selectedChannel.FilterChain.DistortionFilter.Threshold;

            _volumeSliders.Sliders["Volume"].Value = _selectedChannel.Volume;

            if (_selectedChannel.SoundMode == SoundMode.Sample)
            {
                // The sample page follows the channel's sample group only when that group name is
                // listed. Otherwise the page stays where it was.
                if (SequencerAssets.SoundSampleGroupNames.Contains(_selectedChannel.SoundSample.GroupName))
                {
                    _sampleGroupName = _selectedChannel.SoundSample.GroupName;
                    _sampleGroupIndex = SequencerAssets.SoundSampleGroupNames.IndexOf(_sampleGroupName);
                }

                // Example: going from a Synth channel on the LFO tab to a Sample channel switches
                // to Samples, but coming from the Volume tab stays on Volume.
                if (initializeChannelEditView || (previousSoundMode != _selectedChannel.SoundMode && !_sampleEditViews.Contains(_channelEditView)))
                {
                    _channelEditView = _sampleEditViews[0];
                }
            }
            else if (_selectedChannel.SoundMode == SoundMode.Synth)
            {
                if (initializeChannelEditView || (previousSoundMode != _selectedChannel.SoundMode && !_synthEditViews.Contains(_channelEditView)))
                {
                    _channelEditView = _synthEditViews[0];
                }

                if (_channelEditView == ChannelEditView.Waveform)
                {
                    foreach (string key in _selectedChannel.Synthesizer.Oscillators.Keys)
                    {
                        // None is on no page, so it is skipped; looking it up in the reverse map
                        // would throw.
                        if (_selectedChannel.Synthesizer.Oscillators[key].WaveType != WaveType.None)
                        {
                            _oscillatorSelectedGroup[key] = _waveTypeDisplayGroups[_selectedChannel.Synthesizer.Oscillators[key].WaveType];
                        }
                    }

                }
                else if (_channelEditView == ChannelEditView.LFO)
                {
                    foreach (string key in _selectedChannel.Synthesizer.LowFrequencyOscillators.Keys)
                    {
                        if (_selectedChannel.Synthesizer.LowFrequencyOscillators[key].WaveType != WaveType.None)
                        {
                            _lfoSelectedGroup[key] = _waveTypeDisplayGroups[_selectedChannel.Synthesizer.LowFrequencyOscillators[key].WaveType];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a point from a 768-tall frame into the touch frame by swapping the axes and scaling
        /// by 480/768 = 0.625. For example, (100, 668) becomes (|768 − 668| × 0.625, 100 × 0.625) =
        /// (62.5, 62.5).
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 TranslatePoint(Microsoft.Xna.Framework.Vector2 point)
        {
            Vector2 translatedPoint = new Vector2(Math.Abs(768 - point.Y) * (480.0f / 768.0f), point.X * (480.0f / 768.0f));

            return translatedPoint;
        }

        /// <summary>
        /// Handles a tap whose point is already in the touch frame. It tests the heading (mode
        /// switch) first, then the tab strip, then the shown tab's settings. Slider tabs only arm
        /// the tapped slider here; the one-step change is made later in CommitChanges.
        /// </summary>
        public void TapUpdate(Vector2 translatedPoint)
        {
            if (PointIntersectsRectangle(translatedPoint, _headingArea))
            {
                if (PointIntersectsRectangle(translatedPoint, _selectSampleArea))
                {
                    // Sets the channel's mode directly without going through SetSelectedChannel.
                    // The sliders and sample page are left as they are, and the tab changes only
                    // if the new mode does not list it.
                    _selectedChannel.SoundMode = SoundMode.Sample;
                    if (!_sampleEditViews.Contains(_channelEditView))
                    {
                        _channelEditView = _sampleEditViews[0];
                    }
                }
                else if (PointIntersectsRectangle(translatedPoint, _selectSynthArea))
                {
                    _selectedChannel.SoundMode = SoundMode.Synth;
                    if (!_synthEditViews.Contains(_channelEditView))
                    {
                        _channelEditView = _synthEditViews[0];
                    }
                }
            }
            else if (PointIntersectsRectangle(translatedPoint, _tabArea))
            {
                UpdateTabs(translatedPoint);
            }
            else if (PointIntersectsRectangle(translatedPoint, _settingsArea))
            {
                // Samples, Presets and Volume act on the tap itself. Waveform and LFO also pick
                // wave types or pages. Envelope and Filter only arm a slider.
                switch (_channelEditView)
                {
                    case ChannelEditView.Samples:
                        {
                            UpdateSamples(translatedPoint);
                            break; 
                        }
                    case ChannelEditView.Volume:
                        {
                            UpdateVolume(translatedPoint);
                            break;
                        }
                    case ChannelEditView.Presets:
                        {
                            UpdatePresets(translatedPoint);
                            break;
                        }
                    case ChannelEditView.Waveform:
                        {
                            UpdateOscillators(translatedPoint);
                            break;
                        }
                    case ChannelEditView.LFO:
                        {
                            UpdateLfos(translatedPoint);
                            break;
                        }
                    case ChannelEditView.Filter:
                        {
                            UpdateFilter(translatedPoint);
                            break;
                        }
                    case ChannelEditView.Envelope:
                        {
                            UpdateEnvelope(translatedPoint);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Handles each drag step. Marking the drag stops CommitChanges from also stepping the
        /// slider. The Samples and Presets tabs have no drag handling.
        /// </summary>
        public void DragUpdate(Vector2 translatedPoint, Vector2 translatedDelta)
        {
            _dragGestureOccurred = true;

            if (PointIntersectsRectangle(translatedPoint, _settingsArea))
            {
                switch (_channelEditView)
                {
                    case ChannelEditView.Volume:
                        {
                            UpdateVolumeSliders(translatedPoint, translatedDelta);
                            break;
                        }
                    case ChannelEditView.Waveform:
                        {
                            UpdateOscillatorSliders(translatedPoint, translatedDelta);
                            break;
                        }
                    case ChannelEditView.LFO:
                        {
                            UpdateLfoSliders(translatedPoint, translatedDelta);
                            break;
                        }
                    case ChannelEditView.Envelope:
                        {
                            UpdateEnvelopeSliders(translatedPoint, translatedDelta);
                            break;
                        }
                    case ChannelEditView.Filter:
                        {
                            UpdateFilterSliders(translatedPoint, translatedDelta);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// A tap on the envelope tab only arms the slider under the point. CommitChanges later
        /// steps it by one if no drag followed.
        /// </summary>
        private void UpdateEnvelope(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _settingsArea))
            {
                _envelopeSliders.SetActiveSlider(position);
                _lastSelectedSlider = _envelopeSliders.ActiveSlider;
                _selectedSlider = true;
            }
        }

        /// <summary>
        /// Does the same as UpdateEnvelope for the filter sliders.
        /// </summary>
        private void UpdateFilter(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _settingsArea))
            {
                _filterSliders.SetActiveSlider(position);
                _lastSelectedSlider = _filterSliders.ActiveSlider;
                _selectedSlider = true;
            }
        }

        /// <summary>
        /// The texture is created once, in white, and each call tints it with its own color. The
        /// 1×1 pixel is stretched to length × width and rotated to the segment angle.
        /// </summary>
        private void DrawLine(SpriteBatch batch, float width, Color color, Vector2 point1, Vector2 point2)
        {
            // The constructor has no graphics device, so the texture waits for the first batch
            // that supplies one.
            if (!_initializedTextures)
            {
                _lineTexture = new Texture2D(batch.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                _lineTexture.SetData<Color>(new Color[] { Color.White });
                _initializedTextures = true;
            }

            // Example: a line from (0, 0) to (30, 40) gets the angle atan2(40, 30) ≈ 0.927 rad and
            // a length of 50.
            var angle = (float)Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
            var length = Vector2.Distance(point1, point2);

            batch.Draw(_lineTexture, point1, null, color, angle, Vector2.Zero, new Vector2(length, width), SpriteEffects.None, 0);
        }

        /// <summary>
        /// On the first drag step the group is not yet Selected, so the active slider is chosen
        /// once: by envelope segment inside the diagram, or by position elsewhere. Later steps keep
        /// editing that slider until ClearSelected, even if the finger crosses other sliders. Every
        /// step writes the value to the envelope and invalidates the synthesizer.
        /// </summary>
        private void UpdateEnvelopeSliders(Vector2 position, Vector2 delta)
        {
            if (!_envelopeSliders.Selected)
            {
                if (PointIntersectsRectangle(position, _envelopeDiagramArea))
                {
                    var sliderName = GetEnvelopeDiagramSlider(position, _envelopeDiagramArea);
                    _envelopeSliders.SetActiveSlider(sliderName);
                    _envelopeDiagramEditMode = true;
                }
                else
                {
                    _envelopeSliders.SetActiveSlider(position);
                    _lastSelectedSlider = _envelopeSliders.ActiveSlider;
                    _selectedSlider = true;
                    _envelopeDiagramEditMode = false;
                }
            }

            if (_envelopeDiagramEditMode)
            {
                _envelopeSliders.EditValue(TransposeEnvelopeSliderDelta(delta));
            }
            else
            {
                _envelopeSliders.EditValue(delta);
            }
            ApplyEnvelopeUpdate(_envelopeSliders.ActiveSlider);
            _selectedChannel.Synthesizer.Invalidate();
        }

        /// <summary>
        /// Adapts a diagram drag to the slider's axis. Release inverts Y. Sustain follows the other
        /// axis, doubled and negated, so (3, 5) becomes (5, −6). Attack, Decay and Gate Time pass
        /// through unchanged.
        /// </summary>
        private Vector2 TransposeEnvelopeSliderDelta(Vector2 delta)
        {
            if (_envelopeSliders.ActiveSlider.Name == "Release")
            {
                return new Vector2(delta.X, -1 * delta.Y);
            }
            else if (_envelopeSliders.ActiveSlider.Name == "Sustain")
            {
                return new Vector2(delta.Y, -delta.X * 2);
            }

            return delta;
        }

        /// <summary>
        /// Finds the envelope segment under a diagram tap. Segment lengths in ms are scaled onto a
        /// 600-unit span, with the tap's Y measured from 160. Example with Attack 200, Decay 150,
        /// Gate 600, Release 200 and a Duration of 800: the ratio is 0.75, so the segments are 150,
        /// 112.5, 187.5 and 150. A tap at Y 400 gives 240, past 150 but within 262.5, so Decay.
        /// </summary>
        private String GetEnvelopeDiagramSlider(Vector2 tapPosition, Microsoft.Xna.Framework.Rectangle envelopeDiagramArea)
        {
            var sliderName = "Attack";
            var envelope = _selectedChannel.Synthesizer.Envelope;

            var envelopeDisplayHeight = 600;
            var envelopeDuration = (float)envelope.Duration;
            var displayY = tapPosition.Y - 160;

            var durationToDisplayRatio = envelopeDisplayHeight / envelopeDuration;
            var attackY = 1.0f;

            // A gate shorter than the attack cuts the attack at the gate. Decay then gets whatever
            // remains of the gate, or a 1-unit placeholder if nothing remains.
            if (_selectedChannel.Synthesizer.Envelope.GateTime > _selectedChannel.Synthesizer.Envelope.Attack)
            {
                attackY = (float)(envelope.Attack * durationToDisplayRatio);
            }
            else
            {
                attackY = (float)(envelope.GateTime * durationToDisplayRatio);
            }

            var decayY = 1.0f;

            if (envelope.GateTime > envelope.Attack + envelope.Decay)
            {
                decayY = (float)(envelope.Decay * durationToDisplayRatio);
            }
            else if (_selectedChannel.Synthesizer.Envelope.GateTime > _selectedChannel.Synthesizer.Envelope.Attack)
            {
                decayY = (float)((envelope.GateTime - envelope.Attack) * durationToDisplayRatio);
            }
            else
            {
                decayY = 1.0f;
            }

            // Sustain has a length only when the gate outlasts attack plus decay. Otherwise it
            // keeps the 1-unit placeholder, as does a zero release.
            var sustainY = 1.0f;

            if (envelope.GateTime > envelope.Attack + envelope.Decay)
            {
                sustainY = (float)((envelope.GateTime - envelope.Decay - envelope.Attack) * durationToDisplayRatio);
            }

            var releaseY = 1.0f;

            if (envelope.Release > 0)
            {
                releaseY = (float)(envelope.Release * durationToDisplayRatio);
            }


            // Taps above the diagram's start fall to Attack, and taps below 600 fall to Release. A
            // tap between the end of the release and 600 matches no branch and keeps the initial
            // Attack.
            if (displayY < attackY || displayY < 0)
            {
                sliderName = "Attack";
            }
            else if (displayY <= attackY + decayY)
            {
                sliderName = "Decay";
            }
            else if (displayY < (attackY + decayY + sustainY))
            {
                sliderName = "Sustain";
            }
            else if (displayY < (attackY + decayY + sustainY + releaseY) || displayY > envelopeDisplayHeight)
            {
                sliderName = "Release";
            }

            return sliderName;
        }

        /// <summary>
        /// Arms the slider under the first drag point, then applies each drag delta and pushes the
        /// value into the filter chain.
        /// </summary>
        private void UpdateFilterSliders(Vector2 position, Vector2 delta)
        {
            if (!_filterSliders.Selected)
            {
                _filterSliders.SetActiveSlider(position);
                _lastSelectedSlider = _filterSliders.ActiveSlider;
                _selectedSlider = true;
            }
            _filterSliders.EditValue(delta);
            ApplyFiltersUpdate(_filterSliders.ActiveSlider);
            _selectedChannel.Synthesizer.Invalidate();
        }

        /// <summary>
        /// Same pattern as the filter drag, but the volume is written straight to the channel
        /// without invalidating the synthesizer.
        /// </summary>
        private void UpdateVolumeSliders(Vector2 position, Vector2 delta)
        {
            if (!_volumeSliders.Selected)
            {
                _volumeSliders.SetActiveSlider(position);
                _lastSelectedSlider = _volumeSliders.ActiveSlider;
                _selectedSlider = true;
            }
            _volumeSliders.EditValue(delta);
            ApplyVolumeUpdate(_volumeSliders.ActiveSlider);
        }

        /// <summary>
        /// Finds the tapped tab along the touch Y axis, which runs along the drawn tab row. Y is
        /// measured from 148, and each tab's pixel width is converted back into the 800-unit frame
        /// by 800 / DisplayWidth before being summed. Entering Waveform or LFO also moves each
        /// shown page to the page of the current type.
        /// </summary>
        private void UpdateTabs(Vector2 position)
        {
            int selectedPosition = -1;
            var editViewTypes = new List<ChannelEditView>();

            if (_selectedChannel.SoundMode == SoundMode.Sample)
            {
                editViewTypes = _sampleEditViews;
            }
            else if (_selectedChannel.SoundMode == SoundMode.Synth)
            {
                editViewTypes = _synthEditViews;
            }

            int yOffset = 148;

            // posX must be positive, so a tap at or before Y 148 selects no tab.
            int posX = (int)position.Y - yOffset;

            if (posX > 0)
            {
                var offsetCount = 0;
                var editViewOffset = _selectedChannel.SoundMode == SoundMode.Sample ? _sampleEditViewsOffsets : _synthEditViewsOffsets;

                for (int i = 0; i < editViewTypes.Count; i++)
                {
                    // Example with widths 116, 116 and 76: Y 300 gives posX 152, which lies in 116
                    // to 232, so the second tab is chosen.
                    if (posX >= offsetCount && posX < offsetCount + editViewOffset[i] * (800d / Tools.DisplayWidth))
                    {
                        selectedPosition = i;
                        break;
                    }

                    offsetCount += (int)(editViewOffset[i] * (800d / Tools.DisplayWidth));
                }
                
                if (selectedPosition > -1 && selectedPosition < editViewTypes.Count)
                {
                    if (_channelEditView != editViewTypes[selectedPosition])
                    {
                        _channelEditView = editViewTypes[selectedPosition];

                        if (_channelEditView == ChannelEditView.Waveform)
                        {
                            SetOscillatorSelectedGroup("Osc 1");
                            SetOscillatorSelectedGroup("Osc 2");
                            SetOscillatorSelectedGroup("Osc 3");
                        }
                        else if (_channelEditView == ChannelEditView.LFO
                            && _selectedChannel.Synthesizer.LowFrequencyOscillators["LFO 1"].WaveType != WaveType.None)
                        {
                            // Requires LFO 1 to exist on the synthesizer. A None type is skipped
                            // because it is on no page.
                            _lfoSelectedGroup["LFO 1"] = _waveTypeDisplayGroups[_selectedChannel.Synthesizer.LowFrequencyOscillators["LFO 1"].WaveType];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the oscillator's shown page to the page of its current wave type. An oscillator
        /// set to None keeps its page.
        /// </summary>
        private void SetOscillatorSelectedGroup(String oscillatorName)
        {
            if (_selectedChannel.Synthesizer.Oscillators[oscillatorName].WaveType != WaveType.None)
            {
                _oscillatorSelectedGroup[oscillatorName] = _waveTypeDisplayGroups[_selectedChannel.Synthesizer.Oscillators[oscillatorName].WaveType];
            }
        }

        /// <summary>
        /// A tap in a wave-type column picks a type, a page or unison, and invalidates the
        /// synthesizer. Elsewhere in settings, the tap arms the slider group under it and stores
        /// its name, so a following drag and CommitChanges use that same group. The columns are
        /// tested first, so a tap on a shared edge such as X 312 goes to the column.
        /// </summary>
        private void UpdateOscillators(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _oscillator1TypeArea))
            {
                UpdateSelectedWaveType("Osc 1", position, _oscillator1TypeArea);
                _selectedChannel.Synthesizer.Invalidate();
            }
            else if (PointIntersectsRectangle(position, _oscillator2TypeArea))
            {
                UpdateSelectedWaveType("Osc 2", position, _oscillator2TypeArea);
                _selectedChannel.Synthesizer.Invalidate();
            }
            else if (PointIntersectsRectangle(position, _oscillator3TypeArea))
            {
                UpdateSelectedWaveType("Osc 3", position, _oscillator3TypeArea);
                _selectedChannel.Synthesizer.Invalidate();
            }
            else if (PointIntersectsRectangle(position, _settingsArea))
            {
                foreach (String key in _oscillatorSliders.Keys)
                {
                    if (PointIntersectsRectangle(position, _oscillatorSliders[key].Size))
                    {
                        _oscillatorSliders[key].SetActiveSlider(position);
                        _lastSelectedSlider = _oscillatorSliders[key].ActiveSlider;
                        _oscillatorSliderName = key;
                        _selectedSlider = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Routes a tap on the LFO tab. Whichever branch ran, the LFO targets are reapplied and the
        /// synthesizer invalidated.
        /// </summary>
        private void UpdateLfos(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _lfo1TypeArea))
            {
                UpdateSelectedLfoWaveType("LFO 1", position, _lfo1TypeArea);
            }
            else if (PointIntersectsRectangle(position, _lfo1TargetArea))
            {
                UpdateSelectedLfoTarget("LFO 1", position, _lfo1TargetArea);
            }
            else if (PointIntersectsRectangle(position, _lfo2TypeArea))
            {
                UpdateSelectedLfoWaveType("LFO 2", position, _lfo2TypeArea);
            }
            else if (PointIntersectsRectangle(position, _settingsArea))
            {
                foreach (String key in _lfoSliders.Keys)
                {
                    if (PointIntersectsRectangle(position, _lfoSliders[key].Size))
                    {
                        _lfoSliders[key].SetActiveSlider(position);
                        _lastSelectedSlider = _lfoSliders[key].ActiveSlider;
                        _lfoSliderName = key;
                        _selectedSlider = true;
                        break;
                    }
                }
            }

            _selectedChannel.Synthesizer.ApplyLfoTargets();
            _selectedChannel.Synthesizer.Invalidate();
        }

        /// <summary>
        /// Splits the hit area's height into thirds by integer division; with 312 that gives 104.
        /// Offsets below 104 pick Pitch and every other offset picks Volume. ApplyLfoTargets runs
        /// only when the target actually changes.
        /// </summary>
        private void UpdateSelectedLfoTarget(String lfoName, Vector2 position, Microsoft.Xna.Framework.Rectangle hitArea)
        {
            if (_selectedChannel.Synthesizer.LowFrequencyOscillators.ContainsKey(lfoName))
            {
                LfoTarget previousLfoTarget = _selectedChannel.Synthesizer.LowFrequencyOscillators[lfoName].Target;

                var relVal = position.Y - hitArea.Y;
                var newLfoTarget = LfoTarget.Pitch;

                if (relVal < hitArea.Height / 3)
                {
                    newLfoTarget = LfoTarget.Pitch;
                }
                else if (relVal < hitArea.Height * 2 / 3)
                {
                    newLfoTarget = LfoTarget.Volume;
                }
                else
                {
                    newLfoTarget = LfoTarget.Volume;
                }

                if (newLfoTarget != previousLfoTarget)
                {
                    _selectedChannel.Synthesizer.LowFrequencyOscillators[lfoName].Target = newLfoTarget;

                    _selectedChannel.Synthesizer.ApplyLfoTargets();
                }
            }
        }

        /// <summary>
        /// Maps a tap in an oscillator's column along Y: above 224 toggles unison, 224 to 272 pages
        /// back and 656 to 704 pages forward. Otherwise the index is (Y − area top − 136) / 64 into
        /// the shown page. With the area top at 136, Y 300 gives 28 / 64 = 0 (the first type) and Y
        /// 600 gives 5 (the last). Y 720 gives 7, which turns the oscillator off.
        /// </summary>
        private void UpdateSelectedWaveType(String oscillatorName, Vector2 position, Microsoft.Xna.Framework.Rectangle hitArea)
        {
            if(position.Y < 224)
            {
                ToggleUnison(oscillatorName);
            }
            else if ((position.Y >= _waveTypeDownArea.Y && position.Y < _waveTypeDownArea.Y + _waveTypeDownArea.Height))
            {
                MoveOscillatorTypeDown(oscillatorName);
            }
            else if ((position.Y >= _waveTypeUpArea.Y && position.Y < _waveTypeUpArea.Y + _waveTypeUpArea.Height))
            {
                MoveOscillatorTypeUp(oscillatorName);
            }
            else
            {
                var topBorder = 48; // 148 - 100;
                var bottomBorder = 88; // 224 - 136;
                // The float difference is cast to int before the integer division, so the
                // fractional part is dropped.
                var index = (int)(position.Y - hitArea.Y - topBorder - bottomBorder) / _xOffsetWaveType;

                if (_selectedChannel.Synthesizer.Oscillators.ContainsKey(oscillatorName))
                {
                    var oscillator = _selectedChannel.Synthesizer.Oscillators[oscillatorName];
                    // The type comes from the page currently shown for this oscillator, not from
                    // the page of its current type.
                    var waveTypeList = _waveTypeGroups[_oscillatorSelectedGroup[oscillator.Name]];

                    if (index < waveTypeList.Count)
                    {
                        // A valid pick also reactivates an oscillator that was switched off.
                        _selectedChannel.Synthesizer.SetOscillatorActive(oscillator.Name, true);
                        oscillator.WaveType = waveTypeList[index];
                    }
                    else
                    {
                        _selectedChannel.Synthesizer.SetOscillatorActive(oscillator.Name, false);
                    }
                }
            }
        }

        /// <summary>
        /// Flips unison for a known oscillator. Unknown names and a missing channel are ignored.
        /// </summary>
        private void ToggleUnison(String oscillatorName)
        {
            if (_selectedChannel != null && _selectedChannel.Synthesizer.Oscillators.ContainsKey(oscillatorName))
            {
                _selectedChannel.Synthesizer.Oscillators[oscillatorName].Unison = !_selectedChannel.Synthesizer.Oscillators[oscillatorName].Unison;
            }
        }

        /// <summary>
        /// Pages wrap backwards: with four pages, page 0 goes to 3, and with two pages it goes to
        /// 1.
        /// </summary>
        private void MoveOscillatorTypeDown(String oscillatorName)
        {
            var currentGroup = _oscillatorSelectedGroup[oscillatorName];

            if (currentGroup > 0)
            {
                currentGroup -= 1;
            }
            else
            {
                currentGroup = _waveTypeGroups.Count - 1;
            }

            _oscillatorSelectedGroup[oscillatorName] = currentGroup;
        }

        /// <summary>
        /// Pages wrap forwards: the last page goes back to 0.
        /// </summary>
        private void MoveOscillatorTypeUp(String oscillatorName)
        {
            var currentGroup = _oscillatorSelectedGroup[oscillatorName];

            if (currentGroup < _waveTypeGroups.Count - 1)
            {
                currentGroup += 1;
            }
            else
            {
                currentGroup = 0;
            }

            _oscillatorSelectedGroup[oscillatorName] = currentGroup;
        }

        /// <summary>
        /// Same wrapping as the oscillator pages, applied to the LFO page map; the argument is an
        /// LFO name.
        /// </summary>
        private void MoveLfoTypeDown(String oscillatorName)
        {
            var currentLfoGroup = _lfoSelectedGroup[oscillatorName];

            if (currentLfoGroup > 0)
            {
                currentLfoGroup -= 1;
            }
            else
            {
                currentLfoGroup = _waveTypeGroups.Count - 1;
            }

            _lfoSelectedGroup[oscillatorName] = currentLfoGroup;
        }

        private void MoveLfoTypeUp(String oscillatorName)
        {
            var currentLfoGroup = _lfoSelectedGroup[oscillatorName];

            if (currentLfoGroup < _waveTypeGroups.Count - 1)
            {
                currentLfoGroup += 1;
            }
            else
            {
                currentLfoGroup = 0;
            }

            _lfoSelectedGroup[oscillatorName] = currentLfoGroup;
        }

        /// <summary>
        /// Works like UpdateSelectedWaveType without the unison band, with index = (Y − area top −
        /// 48) / 64. With the LFO area top at 224, Y 400 gives 128 / 64 = 2, the third type on the
        /// page. Y 720 gives 7, which switches the LFO off.
        /// </summary>
        private void UpdateSelectedLfoWaveType(String lfoName, Vector2 position, Microsoft.Xna.Framework.Rectangle hitArea)
        {
            if ((position.Y >= _waveTypeDownArea.Y && position.Y < _waveTypeDownArea.Y + _waveTypeDownArea.Height))
            {
                MoveLfoTypeDown(lfoName);
            }
            else if ((position.Y >= _waveTypeUpArea.Y && position.Y < _waveTypeUpArea.Y + _waveTypeUpArea.Height))
            {
                MoveLfoTypeUp(lfoName);
            }
            else
            {
                var topBorder = 48; // 148 - 100;
                var index = (int)(position.Y - hitArea.Y - topBorder) / _xOffsetWaveType;

                if (_selectedChannel.Synthesizer.LowFrequencyOscillators.ContainsKey(lfoName))
                {
                    var oscillator = _selectedChannel.Synthesizer.LowFrequencyOscillators[lfoName];
                    var waveTypeList = _waveTypeGroups[_lfoSelectedGroup[oscillator.Name]];

                    if (index < waveTypeList.Count)
                    {
                        _selectedChannel.Synthesizer.SetLfoActive(oscillator.Name, true);
                        oscillator.WaveType = waveTypeList[index];
                    }
                    else
                    {
                        _selectedChannel.Synthesizer.SetLfoActive(oscillator.Name, false);
                    }
                }
            }
        }

        /// <summary>
        /// Preset paging works only with ProPack; without it the group stays put. It wraps from the
        /// last group back to 0.
        /// </summary>
        private void PresetGroupUp()
        {
            if (Purchases.ProPack)
            {
                if (_presetGroupIndex < PresetDefinitions.PresetGroupNames.Count - 1)
                {
                    _presetGroupIndex += 1;
                }
                else
                {
                    _presetGroupIndex = 0;
                }

                // The index and the name are updated together, so the grid lookup prefix matches
                // the shown page.
                _presetGroupName = PresetDefinitions.PresetGroupNames[_presetGroupIndex];
            }
        }

        private void PresetGroupDown()
        {
            if (Purchases.ProPack)
            {
                if (_presetGroupIndex > 0)
                {
                    _presetGroupIndex -= 1;
                }
                else
                {
                    _presetGroupIndex = PresetDefinitions.PresetGroupNames.Count - 1;
                }

                _presetGroupName = PresetDefinitions.PresetGroupNames[_presetGroupIndex];
            }
        }

        /// <summary>
        /// The mute and solo buttons are tested before the generic settings test because they lie
        /// inside it. A tap anywhere else arms the Volume slider for CommitChanges.
        /// </summary>
        private void UpdateVolume(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _muteOnArea))
            {
                _selectedChannel.Mute = true;
            }
            else if (PointIntersectsRectangle(position, _muteOffArea))
            {
                _selectedChannel.Mute = false;
            }
            else if (PointIntersectsRectangle(position, _soloOnArea))
            {
                _selectedChannel.Solo = true;
                ApplySequenceSoloMode();
            }
            else if (PointIntersectsRectangle(position, _soloOffArea))
            {
                _selectedChannel.Solo = false;
                ApplySequenceSoloMode();
            }
            else if (PointIntersectsRectangle(position, _settingsArea))
            {
                _volumeSliders.SetActiveSlider(position);
                _lastSelectedSlider = _volumeSliders.ActiveSlider;
                _selectedSlider = true;
            }
        }

        /// <summary>
        /// Sets the sequence's solo mode while any channel has Solo set. It is recomputed after
        /// each solo change, so turning off the last solo clears the mode.
        /// </summary>
        private void ApplySequenceSoloMode()
        {
            var soloChannels = false;

            foreach (var channel in _selectedChannel.Parent.Channels)
            {
                if (channel.Solo)
                {
                    soloChannels = true;
                    break;
                }
            }

            // Stays true as long as at least one channel is soloed, including channels other than
            // the selected one.
            _selectedChannel.Parent.SoloMode = soloChannels;
        }

        /// <summary>
        /// The selection grid covers X 60 to 368; the group arrows at X 0 to 64 lie outside it, so
        /// the order of tests does not matter here.
        /// </summary>
        private void UpdateSamples(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _sampleSelectionArea))
            {
                SelectSample(position);
            }
            else if (PointIntersectsRectangle(position, _sampleGroupDownArea))
            {
                SampleGroupDown();
            }
            else if (PointIntersectsRectangle(position, _sampleGroupUpArea))
            {
                SampleGroupUp();
            }
        }

        /// <summary>
        /// Turns the tap into a cell of a 7 × 5 grid over the selection area (cells of 44 by 134
        /// after integer division) and looks up that key. Example: a tap at (200, 400) gives the
        /// cell (140 / 44, 272 / 134) = (3, 2), so the key is &lt;group&gt;-R3-C2. After the sample
        /// changes, steps with a pitch shift whose shifted sample is not yet loaded are collected
        /// and loaded together.
        /// </summary>
        private void SelectSample(Vector2 position)
        {
            // Skipped when the page index is not below the number of sample groups.
            if (_sampleGroupIndex < SequencerAssets.SoundSampleGroups.Count)
            {
                var rowItemAddition = 7;
                var columnItemAddition = 5;
                var cellWidth = _sampleSelectionArea.Width / rowItemAddition;
                var cellHeight = _sampleSelectionArea.Height / columnItemAddition;

                var cellX = (int)(position.X - _sampleSelectionArea.X) / cellWidth;
                var cellY = (int)(position.Y - _sampleSelectionArea.Y) / cellHeight;
                // The X cell fills the R slot and the Y cell the C slot, matching the row and
                // column counters used by LoadSampleDisplayVariables.
                var cellKey = _sampleGroupName + "-R" + cellX + "-C" + cellY;

                if (_sampleDisplayLookup.ContainsKey(cellKey))
                {
                    _selectedChannel.SoundSample = SequencerAssets.SoundSamples[_sampleDisplayLookup[cellKey]];

                    var sampleList = new List<SampleData>();

                    for (var i = 0; i < _selectedChannel.Parent.TotalSteps; i++)
                    {
                        var step = _selectedChannel.GetStepAtIndex(i);

                        // Only steps with a nonzero shift need a modified sample, and keys already
                        // present in ModifiedSoundSamples are skipped.
                        if (step.Shift != 0 && !ModifiedSoundSamples.Samples.ContainsKey(step.SampleKey))
                        {
                            var sample = new SampleData() { Key = step.SampleKey, Name = step.Sample.Name, Semitone = step.Shift };
                            sampleList.Add(sample);
                        }
                    }

                    // LoadSampleSet is not called when nothing needs loading.
                    if (sampleList.Count > 0)
                    {
                        ModifiedSoundSamples.LoadSampleSet(sampleList);
                    }
                }
            }
        }

        private void UpdatePresets(Vector2 position)
        {
            if (PointIntersectsRectangle(position, _presetSelectionArea))
            {
                SelectPreset(position);
            }
            else if (PointIntersectsRectangle(position, _sampleGroupDownArea))
            {
                PresetGroupDown();
            }
            else if (PointIntersectsRectangle(position, _sampleGroupUpArea))
            {
                PresetGroupUp();
            }
        }

        /// <summary>
        /// Uses the same grid and key scheme as SelectSample. On a hit, every slider is first set
        /// from the preset so the other tabs show its values; then the synthesizer is invalidated
        /// and the preset is applied to the channel.
        /// </summary>
        private void SelectPreset(Vector2 position)
        {
            var rowItemAddition = 7;
            var columnItemAddition = 5;
            var cellWidth = _presetSelectionArea.Width / rowItemAddition;
            var cellHeight = _presetSelectionArea.Height / columnItemAddition;

            var cellX = (int)(position.X - _presetSelectionArea.X) / cellWidth;
            var cellY = (int)(position.Y - _presetSelectionArea.Y) / cellHeight;
            var cellKey = _presetGroupName + "-R" + cellX + "-C" + cellY;

            if (_presetDisplayLookup.ContainsKey(cellKey))
            {
                var preset = PresetDefinitions.Presets[_presetDisplayLookup[cellKey]];

                _envelopeSliders.Sliders["Attack"].Value = preset.Envelope.Attack;
                _envelopeSliders.Sliders["Decay"].Value = preset.Envelope.Decay;
                _envelopeSliders.Sliders["Gate Time"].Value = preset.Envelope.GateTime;
                _envelopeSliders.Sliders["Release"].Value = preset.Envelope.Release;
                _envelopeSliders.Sliders["Sustain"].Value = preset.Envelope.Sustain;

                _oscillatorSliders["Osc 1"].Sliders["Frequency"].Value = preset.Oscillator1.Frequency;
                _oscillatorSliders["Osc 1"].Sliders["Detune"].Value = preset.Oscillator1.Detune;

                _oscillatorSliders["Osc 2"].Sliders["Frequency"].Value = preset.Oscillator2.Frequency;
                _oscillatorSliders["Osc 2"].Sliders["Detune"].Value = preset.Oscillator2.Detune;

                _oscillatorSliders["Osc 3"].Sliders["Frequency"].Value = preset.Oscillator3.Frequency;
                _oscillatorSliders["Osc 3"].Sliders["Detune"].Value = preset.Oscillator3.Detune;

                _lfoSliders["LFO 1"].Sliders["Amount"].Value = preset.Lfo1.Amount;
                // The preset's delay is converted to slider units with the same 44.1 factor.
                _lfoSliders["LFO 1"].Sliders["Delay"].Value = preset.Lfo1.Delay / _lfoSliderScale;
                _lfoSliders["LFO 1"].Sliders["Rate"].Value = preset.Lfo1.Rate;

                _filterSliders.Sliders["Cutoff"].Value = preset.Filter.Cutoff;
                _filterSliders.Sliders["Resonance"].Value = preset.Filter.Resonance;
                _filterSliders.Sliders["Distortion"].Value = preset.Filter.Distortion;

                _selectedChannel.Synthesizer.Invalidate();
                _selectedChannel.ApplyPreset(preset);
            }
        }

        /// <summary>
        /// Sample pages wrap in both directions and, unlike presets, need no purchase.
        /// </summary>
        private void SampleGroupUp()
        {
            if (_sampleGroupIndex < SequencerAssets.SoundSampleGroupNames.Count - 1)
            {
                _sampleGroupIndex += 1;
            }
            else
            {
                _sampleGroupIndex = 0;
            }

            _sampleGroupName = SequencerAssets.SoundSampleGroupNames[_sampleGroupIndex];
        }

        private void SampleGroupDown()
        {
            if (_sampleGroupIndex > 0)
            {
                _sampleGroupIndex -= 1;
            }
            else
            {
                _sampleGroupIndex = SequencerAssets.SoundSampleGroupNames.Count - 1;
            }

            _sampleGroupName = SequencerAssets.SoundSampleGroupNames[_sampleGroupIndex];
        }

        /// <summary>
        /// Both far edges count as inside, so a point on the border shared by two adjacent
        /// rectangles is inside both, and the caller's earlier test wins. Example: (312, 300) lies
        /// inside both (248, 124, 64, 672) and (312, 136, 60, 664).
        /// </summary>
        private Boolean PointIntersectsRectangle(Vector2 point, Microsoft.Xna.Framework.Rectangle rectangle)
        {
            Boolean result = false;

            if (point.X >= rectangle.X && point.Y >= rectangle.Y && point.X <= rectangle.X + rectangle.Width && point.Y <= rectangle.Y + rectangle.Height)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Draws the backgrounds, the heading and the mode selector, then the tab strip and the
        /// shown tab. Only the mode highlight checks for a missing channel; DrawTabs and every tab
        /// read the channel, so one must be set before drawing.
        /// </summary>
        public void Draw(SpriteBatch batch)
        {
            batch.Draw(SequencerAssets.Textures["heading-background"], _popupDisplayArea, _popupColor);
            batch.Draw(SequencerAssets.Textures["heading-background"], _headingDisplayArea, _popupColor);

            batch.Draw(SequencerAssets.Textures["heading-background"], _modeDisplayArea, _modeColor);

            batch.DrawString(SequencerAssets.Fonts["PopupHeadingFont"], "Edit Channel", _editChannelHeadingPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Mode:", _editChannelModePosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            if (_selectedChannel != null)
            {
                batch.Draw(SequencerAssets.Textures["medium-gray-background"], (_selectedChannel.SoundMode == SoundMode.Sample) ? _selectSampleModeDisplayArea : _selectSynthModeDisplayArea, _activeColor);
            }

            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Sample", _sampleModeHeadingPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Synth", _synthModeHeadingPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            DrawTabs(batch);

            switch (_channelEditView)
            {
                case ChannelEditView.Samples:
                    {
                        DrawSamples(batch);
                        break;
                    }
                case ChannelEditView.Volume:
                    {
                        DrawVolume(batch);
                        break;
                    }
                case ChannelEditView.Presets:
                    {
                        DrawPresets(batch);
                        break;
                    }
                case ChannelEditView.Waveform:
                    {
                        DrawOscillators(batch);
                        break;
                    }
                case ChannelEditView.LFO:
                    {
                        DrawLfos(batch);
                        break;
                    }
                case ChannelEditView.Filter:
                    {
                        DrawFilter(batch);
                        break;
                    }
                case ChannelEditView.Envelope:
                    {
                        DrawEnvelope(batch);
                        break;
                    }
            }
        }

        /// <summary>
        /// Draws one row per LFO that has sliders: the name, a back arrow, the six icons of the
        /// shown page with the active type highlighted, a forward arrow, Off (highlighted when
        /// inactive), its sliders and the target choice. Rows are spaced by _lfoOffsetY.
        /// </summary>
        private void DrawLfos(SpriteBatch batch)
        {
            var yOffset = _lfoOffsetY;
            var yValue = _lfoStartY;

            foreach (LowFrequencyOscillator lfo in _selectedChannel.Synthesizer.LowFrequencyOscillators.Values)
            {
                if (_lfoSliders.ContainsKey(lfo.Name))
                {
                    batch.DrawString(SequencerAssets.Fonts["PopupFont"], lfo.Name + ":", new Vector2(_lfoTextX, yValue + _lfoTextOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    batch.Draw(SequencerAssets.Textures["popup-down"], new Vector2(_lfoDownX, yValue + _lfoDownOffsetY), null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

                    var waveTypeX = _lfoWaveTypeStartX;
                    var displayPosX = waveTypeX;
                    var selectedGroup = _lfoSelectedGroup[lfo.Name];
                    var waveTypeList = _waveTypeGroups[selectedGroup];

                    foreach (WaveType waveType in waveTypeList)
                    {
                        if (_waveTypeDisplayGroups[waveType] == selectedGroup)
                        {
                            if ((lfo.WaveType == waveType && lfo.Active) || (waveType == WaveType.None && !lfo.Active))
                            {
                                var lfoSelectedRect = new Microsoft.Xna.Framework.Rectangle(displayPosX - _lfoWaveTypeSelectedOffsetX, yValue + _lfoWaveTypeSelectedOffsetY, _lfoWaveTypeSelectedWidth, _lfoWaveTypeSelectedHeight);
                                batch.Draw(SequencerAssets.Textures["medium-gray-background"], lfoSelectedRect, _activeColor);
                            }

                            batch.Draw(SequencerAssets.Textures[_waveTypes[waveType]], new Vector2(displayPosX, yValue + _lfoWaveImageOffsetY), null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                            displayPosX += _xOffsetWaveTypeScaled;
                        }
                    }

                    // The forward arrow is placed after six icon slots whatever the page holds, so
                    // the Off label always lands in the same place.
                    displayPosX = waveTypeX + (_xOffsetWaveTypeScaled * 6);
                    batch.Draw(SequencerAssets.Textures["popup-up"], new Vector2(displayPosX, yValue + _lfoUpOffsetY), null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    displayPosX += _lfoOffsetWidth;

                    if (!lfo.Active)
                    {
                        var lfoOffSelectedRect = new Microsoft.Xna.Framework.Rectangle(displayPosX - _lfoOffOffsetX, yValue + _lfoOffOffsetY, _lfoWaveTypeSelectedWidth, _lfoWaveTypeSelectedHeight);
                        batch.Draw(SequencerAssets.Textures["medium-gray-background"], lfoOffSelectedRect, _activeColor);
                    }

                    batch.DrawString(SequencerAssets.Fonts["PopupHeadingFont"], "Off", new Vector2(displayPosX, yValue + _lfoTextOffOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    if (_lfoSliders.ContainsKey(lfo.Name))
                    {
                        _lfoSliders[lfo.Name].Draw(batch);
                    }

                    batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Target:", new Vector2(_lfoTargetLabelX, yValue + _lfoTargetTextOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    // Only Volume and Pitch get a highlight box.
                    switch (lfo.Target)
                    {
                        case LfoTarget.Volume:
                            {                                
                                batch.Draw(SequencerAssets.Textures["medium-gray-background"], new Microsoft.Xna.Framework.Rectangle(_lfoTargetVolumeSelectedX, yValue + _lfoTargetSelectedOffsetY, _lfoTargetSelectedWidth, _lfoTargetSelectedHeight), _activeColor);
                                break;
                            }
                        case LfoTarget.Pitch:
                            {                                
                                batch.Draw(SequencerAssets.Textures["medium-gray-background"], new Microsoft.Xna.Framework.Rectangle(_lfoTargetPitchSelectedX, yValue + _lfoTargetSelectedOffsetY, _lfoTargetSelectedWidth, _lfoTargetSelectedHeight), _activeColor);
                                break;
                            }
                    }

                    batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Pitch", new Vector2(_lfoTargetPitchX, yValue + _lfoTargetTextOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Volume", new Vector2(_lfoTargetVolumeX, yValue + _lfoTargetTextOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    
                    yValue += yOffset;
                }
            }
        }

        /// <summary>
        /// Lays out the presets five per row from the top, in the same order used to build the
        /// preset keys. The highlight box starts one row height above the text line, moved down by
        /// _presetSelectedOffsetY, so that it surrounds the name.
        /// </summary>
        private void DrawPresets(SpriteBatch batch)
        {
            var yOffset = _presetOffsetY;
            var xOffset = _presetOffsetX;
            var xValue = _presetStartX;
            var startX = xValue;
            var yValue = _presetStartY;
            int rowItemAddition = 5;
            int displayItem = 0;

            if (PresetDefinitions.PresetGroups.ContainsKey(_presetGroupName))
            {
                foreach (String presetKey in PresetDefinitions.PresetGroups[_presetGroupName].Presets.Keys)
                {
                    if (_selectedChannel.Synthesizer.PresetName == presetKey)
                    {
                        Microsoft.Xna.Framework.Rectangle presetRect = new Microsoft.Xna.Framework.Rectangle(xValue - _presetSelectedOffsetX, yValue - yOffset + _presetSelectedOffsetY, xOffset, yOffset);
                        batch.Draw(SequencerAssets.Textures["medium-gray-background"], presetRect, _activeColor);
                    }

                    batch.DrawString(SequencerAssets.Fonts["PopupSmallFont"], presetKey, new Vector2(xValue, yValue), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    if (displayItem < rowItemAddition - 1)
                    {
                        displayItem++;
                        xValue += xOffset;
                    }
                    else
                    {
                        displayItem = 0;
                        yValue += yOffset;
                        xValue = startX;
                    }
                }
            }

            // The group arrows and name are drawn only with ProPack, matching PresetGroupUp and
            // PresetGroupDown.
            if (Purchases.ProPack)
            {
                batch.Draw(SequencerAssets.Textures["popup-down"], _sampleGroupDownPosition, null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                batch.DrawString(SequencerAssets.Fonts["PopupFont"], _presetGroupName, _sampleGroupTextPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                batch.Draw(SequencerAssets.Textures["popup-up"], _sampleGroupUpPosition, null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Draws the tab row from the mode's view list. The labels are the enum member names, so
        /// renaming a ChannelEditView member changes the visible text. The selected tab's box is
        /// narrower than the tab by _tabSelectedOffsetWidth.
        /// </summary>
        private void DrawTabs(SpriteBatch batch)
        {
            batch.Draw(SequencerAssets.Textures["heading-background"], _tabDisplayArea, _tabColor);

            var channelEditViews = new List<ChannelEditView>();

            if (_selectedChannel.SoundMode == SoundMode.Sample)
            {
                channelEditViews = _sampleEditViews;
            }
            else if (_selectedChannel.SoundMode == SoundMode.Synth)
            {
                channelEditViews = _synthEditViews;
            }

            int tab = 0;
            var xValue = _tabStartX;

            foreach (ChannelEditView channelEditView in channelEditViews)
            {
                // Indexes the width list by tab position, so each width list needs as many entries
                // as its view list.
                var currentWidth = (_selectedChannel.SoundMode == SoundMode.Sample) ? _sampleEditViewsOffsets[tab] : _synthEditViewsOffsets[tab];

                if (channelEditView == _channelEditView)
                {
                    batch.Draw(SequencerAssets.Textures["medium-gray-background"], new Microsoft.Xna.Framework.Rectangle(xValue - _tabSelectedOffsetX, _tabStartY - _tabSelectedOffsetY, currentWidth - _tabSelectedOffsetWidth, _tabSelectedHeight), _activeColor);
                }

                batch.DrawString(SequencerAssets.Fonts["PopupFont"], channelEditView.ToString(), new Vector2(xValue, _tabStartY - _tabTextOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                xValue += currentWidth;
                tab++;
            }

        }

        /// <summary>
        /// Draws the envelope as four segments from a baseline, with X in ms scaled by width /
        /// Duration and Y rising above yOrigin. Example: a width of 600 and a Duration of 800 give
        /// 0.75 px per ms, so a 200 ms attack is 150 px wide.
        /// </summary>
        private void DrawEnvelope(SpriteBatch batch)
        {
            float height = _envelopeDisplayHeight;
            float width = _envelopeDisplayWidth;
            float envelopeDuration = _selectedChannel.Synthesizer.Envelope.Duration;
            float msToPixels = width / envelopeDuration;
            float xOrigin = _envelopeStartX;
            float yOrigin = _envelopeStartY;

            var envelopeColor = new Color(180, 180, 180, 255);
            var yValue = 0.0f;

            float xWidth1 = 1.0f;

            if (_selectedChannel.Synthesizer.Envelope.GateTime > _selectedChannel.Synthesizer.Envelope.Attack)
            {
                xWidth1 = (float)(_selectedChannel.Synthesizer.Envelope.Attack * msToPixels);
                yValue = height;
            }
            else
            {
                xWidth1 = (float)(_selectedChannel.Synthesizer.Envelope.GateTime * msToPixels);
                // Example: a 100 ms gate with a 200 ms attack rises only to half the height.
                yValue = height * ((float)_selectedChannel.Synthesizer.Envelope.GateTime / _selectedChannel.Synthesizer.Envelope.Attack);
            }

            Microsoft.Xna.Framework.Vector2 startPoint = new Microsoft.Xna.Framework.Vector2(xOrigin, yOrigin);
            Microsoft.Xna.Framework.Vector2 decayPoint = new Microsoft.Xna.Framework.Vector2(xOrigin + xWidth1, yOrigin - yValue);

            DrawLine(batch, 2, envelopeColor, startPoint, decayPoint);

            var xWidth2 = 1.0f;

            if (_selectedChannel.Synthesizer.Envelope.GateTime > _selectedChannel.Synthesizer.Envelope.Attack + _selectedChannel.Synthesizer.Envelope.Decay)
            {
                xWidth2 = (float)(_selectedChannel.Synthesizer.Envelope.Decay * msToPixels);
                // yValue is the peak height (negative, since up is negative) times Sustain. The
                // next point adds the peak offset back, so it lands at yOrigin + yValue. Example:
                // a height of 120 and a Sustain of 0.7 give −84, so the sustain level sits 84 px
                // above the baseline.
                yValue = (decayPoint.Y - yOrigin) * (float)_selectedChannel.Synthesizer.Envelope.Sustain;
            }
            else if (_selectedChannel.Synthesizer.Envelope.GateTime > _selectedChannel.Synthesizer.Envelope.Attack)
            {
                xWidth2 = (float)((_selectedChannel.Synthesizer.Envelope.GateTime - _selectedChannel.Synthesizer.Envelope.Attack) * msToPixels);
                yValue = (decayPoint.Y - yOrigin) * (float)_selectedChannel.Synthesizer.Envelope.Sustain;
            }
            else
            {
                xWidth2 = 1.0f;
                yValue = (decayPoint.Y - yOrigin) * (float)_selectedChannel.Synthesizer.Envelope.Sustain;
            }

            Microsoft.Xna.Framework.Vector2 sustainPoint = new Microsoft.Xna.Framework.Vector2(decayPoint.X + xWidth2, decayPoint.Y + yValue + (yOrigin - decayPoint.Y));

            DrawLine(batch, 2, envelopeColor, decayPoint, sustainPoint);

            var xWidth3 = 1.0f;

            // Sustain holds for the gate time left after attack and decay. Otherwise it is a
            // 1-pixel stub.
            if (_selectedChannel.Synthesizer.Envelope.GateTime > _selectedChannel.Synthesizer.Envelope.Attack + _selectedChannel.Synthesizer.Envelope.Decay)
            {
                xWidth3 = (float)((_selectedChannel.Synthesizer.Envelope.GateTime - _selectedChannel.Synthesizer.Envelope.Decay - _selectedChannel.Synthesizer.Envelope.Attack) * msToPixels);
            }

            Microsoft.Xna.Framework.Vector2 releasePoint = new Microsoft.Xna.Framework.Vector2(sustainPoint.X + xWidth3, sustainPoint.Y);

            DrawLine(batch, 2, envelopeColor, sustainPoint, releasePoint);

            var xWidth4 = 1.0f;

            if (_selectedChannel.Synthesizer.Envelope.Release > 0)
            {
                xWidth4 = (float)(_selectedChannel.Synthesizer.Envelope.Release * msToPixels);
            }

            // The release always returns to the baseline. A zero release leaves a 1-pixel stub.
            Microsoft.Xna.Framework.Vector2 endPoint = new Microsoft.Xna.Framework.Vector2(releasePoint.X + xWidth4, yOrigin);

            DrawLine(batch, 2, envelopeColor, releasePoint, endPoint);

            batch.DrawString(SequencerAssets.Fonts["PopupHeadingFont"], "Duration: " + _selectedChannel.Synthesizer.Envelope.Duration.ToString() + "ms", _envelopeDurationPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            // Shifts each 8-by-8 point mark so it sits over the segment end rather than hanging
            // from it.
            var xPadding = -4;
            var yPadding = -3;

            batch.Draw(SequencerAssets.Textures["connection-point"], new Vector2(startPoint.X + xPadding, startPoint.Y + yPadding), _envelopePointArea, envelopeColor);
            batch.Draw(SequencerAssets.Textures["connection-point"], new Vector2(decayPoint.X + xPadding, decayPoint.Y + yPadding), _envelopePointArea, envelopeColor);
            batch.Draw(SequencerAssets.Textures["connection-point"], new Vector2(sustainPoint.X + xPadding, sustainPoint.Y + yPadding), _envelopePointArea, envelopeColor);
            batch.Draw(SequencerAssets.Textures["connection-point"], new Vector2(releasePoint.X + xPadding, releasePoint.Y + yPadding), _envelopePointArea, envelopeColor);
            batch.Draw(SequencerAssets.Textures["connection-point"], new Vector2(endPoint.X + xPadding, endPoint.Y + yPadding), _envelopePointArea, envelopeColor);

            _envelopeSliders.Draw(batch);
        }

        private void DrawFilter(SpriteBatch batch)
        {
            _filterSliders.Draw(batch);
        }

        /// <summary>
        /// Uses the same row layout as DrawLfos for every oscillator on the synthesizer, with a
        /// unison tag under the name when unison is on.
        /// </summary>
        private void DrawOscillators(SpriteBatch batch)
        {
            var yOffset = _oscillatorOffsetY;
            var yValue = _oscillatorStartY;

            foreach (WaveTableOscillator oscillator in _selectedChannel.Synthesizer.Oscillators.Values)
            {
                batch.DrawString(SequencerAssets.Fonts["PopupFont"], oscillator.Name + ":", new Vector2(_oscillatorTextX, yValue + _oscillatorTextOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                if (oscillator.Unison)
                {
                    batch.DrawString(SequencerAssets.Fonts["ChannelStatusFont"], "unison", new Vector2(_oscillatorTextX, yValue + _oscillatorUnisonOffsetY), _activeColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                }

                batch.Draw(SequencerAssets.Textures["popup-down"], new Vector2(_oscillatorDownX, yValue + _oscillatorDownOffsetY), null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

                var waveTypeX = _oscillatorWaveTypeStartX;
                var displayPosX = waveTypeX;
                var selectedGroup = _oscillatorSelectedGroup[oscillator.Name];
                var waveTypeList = _waveTypeGroups[selectedGroup];

                foreach (WaveType waveType in waveTypeList)
                {
                    if (_waveTypeDisplayGroups[waveType] == selectedGroup)
                    {
                        if ((oscillator.WaveType == waveType && oscillator.Active) || (waveType == WaveType.None && !oscillator.Active))
                        {
                            var oscSelectedRect = new Microsoft.Xna.Framework.Rectangle(displayPosX - _oscillatorWaveTypeSelectedOffsetX, yValue + _oscillatorWaveTypeSelectedOffsetY, _oscillatorWaveTypeSelectedWidth, _oscillatorWaveTypeSelectedHeight);
                            batch.Draw(SequencerAssets.Textures["medium-gray-background"], oscSelectedRect, _activeColor);
                        }

                        batch.Draw(SequencerAssets.Textures[_waveTypes[waveType]], new Vector2(displayPosX, yValue + _oscillatorWaveImageOffsetY), null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                        displayPosX += _xOffsetWaveTypeScaled;
                    }
                }

                displayPosX = waveTypeX + (_xOffsetWaveTypeScaled * 6);
                batch.Draw(SequencerAssets.Textures["popup-up"], new Vector2(displayPosX, yValue + _oscillatorUpOffsetY), null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                displayPosX += _oscillatorOffsetWidth;

                if (!oscillator.Active)
                {
                    var oscOffSelectedRect = new Microsoft.Xna.Framework.Rectangle(displayPosX - _oscillatorOffOffsetX, yValue + _oscillatorOffOffsetY, _oscillatorWaveTypeSelectedWidth, _oscillatorWaveTypeSelectedHeight);
                    batch.Draw(SequencerAssets.Textures["medium-gray-background"], oscOffSelectedRect, _activeColor);
                }

                batch.DrawString(SequencerAssets.Fonts["PopupHeadingFont"], "Off", new Vector2(displayPosX, yValue + _oscillatorTextOffOffsetY), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                if (_oscillatorSliders.ContainsKey(oscillator.Name))
                {
                    _oscillatorSliders[oscillator.Name].Draw(batch);
                }

                yValue += yOffset;
            }
        }

        /// <summary>
        /// Highlights On or Off for mute and for solo from the channel's flags, then draws the
        /// Volume slider.
        /// </summary>
        private void DrawVolume(SpriteBatch batch)
        {
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Mute:", _muteTextPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            batch.Draw(SequencerAssets.Textures["medium-gray-background"], (_selectedChannel.Mute) ? _muteOnDisplayArea : _muteOffDisplayArea, _activeColor);

            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "On", _muteOnPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Off", _muteOffPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Solo:", _soloTextPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.Draw(SequencerAssets.Textures["medium-gray-background"], (_selectedChannel.Solo) ? _soloOnDisplayArea : _soloOffDisplayArea, _activeColor);
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "On", _soloOnPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], "Off", _soloOffPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            _volumeSliders.Draw(batch);
        }

        /// <summary>
        /// Walks all samples, keeps those in the current group and lays them out five per row, with
        /// the same highlight placement as DrawPresets. The channel's sample must be set, since its
        /// Name is read for each item.
        /// </summary>
        private void DrawSamples(SpriteBatch batch)
        {
            var yOffset = _sampleOffsetY;
            var xOffset = _sampleOffsetX;
            var xValue = _sampleStartX;
            var startX = xValue;
            var yValue = _sampleStartY;
            int rowItemAddition = 5;
            int displayItem = 0;

            foreach (String sampleKey in SequencerAssets.SoundSamples.Keys)
            {
                if (SequencerAssets.SoundSamples[sampleKey].GroupName == _sampleGroupName)
                {
                    if (_selectedChannel.SoundSample.Name == sampleKey)
                    {
                        Microsoft.Xna.Framework.Rectangle sampleRect = new Microsoft.Xna.Framework.Rectangle(xValue - _sampleSelectedOffsetX, yValue - yOffset + _sampleSelectedOffsetY, xOffset, yOffset);
                        batch.Draw(SequencerAssets.Textures["medium-gray-background"], sampleRect, _activeColor);
                    }

                    batch.DrawString(SequencerAssets.Fonts["PopupSmallFont"], sampleKey, new Vector2(xValue, yValue), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    if (displayItem < rowItemAddition - 1)
                    {
                        displayItem++;
                        xValue += xOffset;
                    }
                    else
                    {
                        displayItem = 0;
                        yValue += yOffset;
                        xValue = startX;
                    }
                }
            }

            batch.Draw(SequencerAssets.Textures["popup-down"], _sampleGroupDownPosition, null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            batch.DrawString(SequencerAssets.Fonts["PopupFont"], _sampleGroupName, _sampleGroupTextPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            batch.Draw(SequencerAssets.Textures["popup-up"], _sampleGroupUpPosition, null, Color.White, _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Attack, Decay and Release run from 0 to 500 in steps of 10, and Gate Time from 0 to
        /// 2000; all four are written to the envelope as ints. Sustain is a level from 0 to 1.
        /// </summary>
        private void InitializeEnvelopeSliders()
        {
            _envelopeSliders = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(0, 128, 192, 672));
            _envelopeSliders.AddSlider("Attack", 200.0, 0.0, 500.0, 10);
            _envelopeSliders.AddSlider("Decay", 150.0, 0.0, 500.0, 10);
            _envelopeSliders.AddSlider("Sustain", GAIN_SCALE, 0.0, 1.0, 0.02);
            _envelopeSliders.AddSlider("Release", 200.0, 0.0, 500.0, 10);
            _envelopeSliders.AddSlider("Gate Time", 600.0, 0.0, 2000.0, 10);
        }

        /// <summary>
        /// Builds three identical groups, one column each. Frequency snaps to note stops between
        /// 32.7 and 2093, starting at 261.63, and Detune runs from −100 to 100.
        /// </summary>
        private void InitializeOscillatorSliders()
        {
            _oscillatorSliders = new Dictionary<String, SliderGroup>();

            SliderGroup osc1Controls = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(248, 124, 64, 672));
            osc1Controls.AddSlider("Frequency", 261.63, 32.7, 2093.0, _frequencies);
            osc1Controls.AddSlider("Detune", -3, -100, 100, 1);
            _oscillatorSliders.Add("Osc 1", osc1Controls);

            SliderGroup osc2Controls = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(124, 124, 64, 672));
            osc2Controls.AddSlider("Frequency", 261.63, 32.7, 2093.0, _frequencies);
            osc2Controls.AddSlider("Detune", -3, -100, 100, 1);
            _oscillatorSliders.Add("Osc 2", osc2Controls);

            SliderGroup osc3Controls = new SliderGroup(new Microsoft.Xna.Framework.Rectangle(0, 124, 64, 672));
            osc3Controls.AddSlider("Frequency", 261.63, 32.7, 2093.0, _frequencies);
            osc3Controls.AddSlider("Detune", -3, -100, 100, 1);
            _oscillatorSliders.Add("Osc 3", osc3Controls);
        }

        /// <summary>
        /// Copies one slider onto the envelope, chosen by slider name. Every value except Sustain
        /// is truncated to int.
        /// </summary>
        private void ApplyEnvelopeUpdate(SliderControl sliderControl)
        {
            if (_selectedChannel != null)
            {
                switch (sliderControl.Name)
                {
                    case "Gate Time":
                        {
                            _selectedChannel.Synthesizer.Envelope.GateTime = (int)sliderControl.Value;
                            break;
                        }
                    case "Attack":
                        {
                            _selectedChannel.Synthesizer.Envelope.Attack = (int)sliderControl.Value;
                            break;
                        }
                    case "Decay":
                        {
                            _selectedChannel.Synthesizer.Envelope.Decay = (int)sliderControl.Value;
                            break;
                        }
                    case "Sustain":
                        {
                            _selectedChannel.Synthesizer.Envelope.Sustain = sliderControl.Value;
                            break;
                        }
                    case "Release":
                        {
                            _selectedChannel.Synthesizer.Envelope.Release = (int)sliderControl.Value;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Copies one filter slider onto the channel's filter chain. Cutoff and resonance go
        /// through the lowpass filter's Modify methods rather than being assigned.
        /// </summary>
        private void ApplyFiltersUpdate(SliderControl sliderControl)
        {
            if (_selectedChannel != null)
            {
                switch (sliderControl.Name)
                {
                    case "Chorus":
                        {
                            _selectedChannel.FilterChain.ChorusFilter.ChorusCount = (int)sliderControl.Value;
                            break;
                        }
                    case "Cutoff":
                        {
                            _selectedChannel.FilterChain.LowpassFilter.ModifyCutoff(sliderControl.Value);
                            break;
                        }
                    case "Distortion":
                        {
                            _selectedChannel.FilterChain.DistortionFilter.Threshold = sliderControl.Value;
                            break;
                        }
                    case "Resonance":
                        {
                            _selectedChannel.FilterChain.LowpassFilter.ModifyResonance(sliderControl.Value);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Copies the Volume slider value to the channel as a float. A missing channel or slider is
        /// ignored.
        /// </summary>
        private void ApplyVolumeUpdate(SliderControl sliderControl)
        {
            if (_selectedChannel != null && sliderControl != null)
            {
                switch (sliderControl.Name)
                {
                    case "Volume":
                        {
                            _selectedChannel.Volume = (float)sliderControl.Value;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Picks the group under the first drag point once per gesture, arming a slider only if a
        /// tap has not already armed that group. Once a name is set, each step edits that group's
        /// active slider and writes it to the matching oscillator. If the drag starts outside every
        /// group, nothing is edited and the next step tries again.
        /// </summary>
        private void UpdateOscillatorSliders(Vector2 position, Vector2 delta)
        {
            if (String.IsNullOrEmpty(_oscillatorSliderName))
            {
                foreach (String key in _oscillatorSliders.Keys)
                {
                    if (PointIntersectsRectangle(position, _oscillatorSliders[key].Size))
                    {
                        if (!_oscillatorSliders[key].Selected)
                        {
                            _oscillatorSliders[key].SetActiveSlider(position);
                            _lastSelectedSlider = _oscillatorSliders[key].ActiveSlider;
                            _selectedSlider = true;
                        }
                        _oscillatorSliderName = key;
                        break;
                    }
                }
            }

            if (!String.IsNullOrEmpty(_oscillatorSliderName))
            {
                _oscillatorSliders[_oscillatorSliderName].EditValue(delta);
                ApplyOscillatorUpdate(_oscillatorSliders[_oscillatorSliderName].ActiveSlider, _oscillatorSliderName);
                _selectedChannel.Synthesizer.Invalidate();
            }
        }

        /// <summary>
        /// Does the same as UpdateOscillatorSliders for the LFO groups.
        /// </summary>
        private void UpdateLfoSliders(Vector2 position, Vector2 delta)
        {
            if (String.IsNullOrEmpty(_lfoSliderName))
            {
                foreach (String key in _lfoSliders.Keys)
                {
                    if (PointIntersectsRectangle(position, _lfoSliders[key].Size))
                    {
                        if (!_lfoSliders[key].Selected)
                        {
                            _lfoSliders[key].SetActiveSlider(position);
                            _lastSelectedSlider = _lfoSliders[key].ActiveSlider;
                            _selectedSlider = true;
                        }
                        _lfoSliderName = key;
                        break;
                    }
                }
            }

            if (!String.IsNullOrEmpty(_lfoSliderName))
            {
                _lfoSliders[_lfoSliderName].EditValue(delta);
                ApplyLfoUpdate(_lfoSliders[_lfoSliderName].ActiveSlider, _lfoSliderName);
                _selectedChannel.Synthesizer.Invalidate();
            }
        }

        private void ApplyOscillatorUpdate(SliderControl sliderControl, String oscillatorName)
        {
            if (_selectedChannel != null && !String.IsNullOrEmpty(oscillatorName))
            {
                switch (sliderControl.Name)
                {
                    case "Frequency":
                        {
                            _selectedChannel.Synthesizer.Oscillators[oscillatorName].Frequency = sliderControl.Value;
                            break;
                        }
                    case "Detune":
                        {
                            _selectedChannel.Synthesizer.Oscillators[oscillatorName].Detune = (int)sliderControl.Value;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Delay is stored as the slider value × 44.1, truncated to int, so 250 becomes 11025.
        /// </summary>
        private void ApplyLfoUpdate(SliderControl sliderControl, String lfoName)
        {
            if (_selectedChannel != null && !String.IsNullOrEmpty(lfoName))
            {
                switch (sliderControl.Name)
                {
                    case "Amount":
                        {
                            _selectedChannel.Synthesizer.LowFrequencyOscillators[lfoName].Amount = sliderControl.Value;
                            break;
                        }
                    case "Delay":
                        {
                            _selectedChannel.Synthesizer.LowFrequencyOscillators[lfoName].Delay = (int)(sliderControl.Value * _lfoSliderScale);
                            break;
                        }
                    case "Rate":
                        {
                            _selectedChannel.Synthesizer.LowFrequencyOscillators[lfoName].Rate = sliderControl.Value;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Ends a gesture: disarms the slider groups listed here, forgets the picked group names
        /// and clears both flags that CommitChanges reads.
        /// </summary>
        public void ClearSelected()
        {
            _envelopeSliders.ClearSelected();
            _filterSliders.ClearSelected();

            foreach (String key in _oscillatorSliders.Keys)
            {
                _oscillatorSliders[key].ClearSelected();
            }

            foreach (String key in _lfoSliders.Keys)
            {
                _lfoSliders[key].ClearSelected();
            }

            _lfoSliderName = "";
            _oscillatorSliderName = "";

            _dragGestureOccurred = false;
            _selectedSlider = false;
        }

        /// <summary>
        /// After a tap with no drag, steps the tapped slider by one. The group's height is split in
        /// half: even-indexed sliders measure from the top half and odd ones from the bottom half.
        /// A tap more than a quarter of the group's height below that half's top increments;
        /// otherwise it decrements. Example: for a group at Y 128 with height 672, a tap at Y 400
        /// is 272 below the top, more than 168, so the slider increments; Y 200 gives 72, so it
        /// decrements.
        /// </summary>
        public void CommitChanges()
        {
            if (!_dragGestureOccurred && _selectedSlider && _lastSelectedSlider != null)
            {
                var halfHeight = _lastSelectedSlider.Parent.Size.Height / 2;
                var halfTop = 0;

                if (_lastSelectedSlider.GroupIndex % 2 == 0)
                {
                    halfTop = _lastSelectedSlider.Parent.Size.Y;
                }
                else
                {
                    halfTop = _lastSelectedSlider.Parent.Size.Y + halfHeight;
                }

                if ((int)_lastSelectedSlider.Parent.ActivationPosition.Y - halfTop > halfHeight / 2)
                {
                    _lastSelectedSlider.Increment(1);
                }
                else
                {
                    _lastSelectedSlider.Decrement(1);
                }

                // The stepped value is pushed to the channel through the Apply method for the
                // shown tab.
                ApplySliderIncrement(_lastSelectedSlider);
                _selectedChannel.Synthesizer.Invalidate();
            }
        }

        /// <summary>
        /// Routes a stepped slider to the Apply method of the shown tab; Samples and Presets have
        /// no sliders. The oscillator and LFO group names come from the tap that armed the slider.
        /// </summary>
        private void ApplySliderIncrement(SliderControl slider)
        {
            switch (_channelEditView)
            {
                case ChannelEditView.Volume:
                    {
                        ApplyVolumeUpdate(slider);
                        break;
                    }
                case ChannelEditView.Waveform:
                    {
                        ApplyOscillatorUpdate(slider, _oscillatorSliderName);
                        break;
                    }
                case ChannelEditView.Envelope:
                    {
                        ApplyEnvelopeUpdate(slider);
                        break;
                    }
                case ChannelEditView.Filter:
                    {
                        ApplyFiltersUpdate(slider);
                        break;
                    }
                case ChannelEditView.LFO:
                    {
                        ApplyLfoUpdate(slider, _lfoSliderName);
                        break;
                    }
            }
        }

        /// <summary>
        /// Tab identifiers whose names are also the tab labels in DrawTabs. Unknown is in neither
        /// view list.
        /// </summary>
        private enum ChannelEditView
        {
            Unknown,
            Samples,
            Volume,
            Waveform,
            Envelope,
            Filter,
            Presets,
            LFO
        }
    }
}
