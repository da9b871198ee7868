/*
 * Lays out a group of sliders in two columns, draws each as a label, a rotated slider image and a
 * rotated fill bar, and picks the active slider from a touch position. Vertical drag distance
 * becomes whole Increment or Decrement steps on that slider. CalculateScale sets the pixel offsets
 * and scales that Draw reads, and the constructor calls it once. Hit testing works in the unscaled
 * _size rectangle with the fixed slider constants, while drawing uses the scaled rectangle.
 * GroupIndex, assigned in insertion order by AddSlider, links a hit position to its slider.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SequencerAndroid
{
	public class SliderGroup
	{
		private const int SLIDER_COLUMNS = 2;
		private const int SLIDER_HEIGHT = 64;
		private const int SLIDER_WIDTH = 288;

		private int _sliderWidth;
		private int _xOffset;			// 316
		private int _sliderOffsetX;
		private int _sliderOffsetY;
		private int _fillOffsetX;
		private int _fillOffsetY;
		/// <summary>
		/// Fill bar length at the top of the range.
		/// </summary>
		private float _maxFill;
		private int _fillHeight;
		private int _nameOffsetX;
		private int _nameOffsetY;
		private int _sliderHeight;
		// -------------------------------------------------
		private int _xOffsetScaled;
		/// <summary>
		/// Drag distance, in the units of delta.Y, that equals one step of the active slider.
		/// </summary>
		private int _snapOffset;
		private bool _selected;
		private bool _snapped;

		private float _iconRotation;
		private float _imageScale;
		/// <summary>
		/// Drag distance not yet turned into a step; reset whenever a slider is activated.
		/// </summary>
		private float _cummulativeSliderDelta;

		private Vector2 _sliderScale;
		private Vector2 _activationPosition;
		private Rectangle _scaledSize;

		/// <summary>
		/// Unscaled rectangle used for hit testing; _scaledSize is its translated copy used for
		/// drawing.
		/// </summary>
		private Rectangle _size;

		private SliderControl _activeSlider;

		private Dictionary<string, SliderControl> _sliders;

		public bool Selected { get { return _selected; } }
		public int SliderHeight { get { return SLIDER_HEIGHT; } }
		public Vector2 ActivationPosition { get { return _activationPosition; } }
		public Rectangle Size { get { return _size; } set { SetSize(value); } }
		public SliderControl ActiveSlider { get { return _activeSlider; } }
		public Dictionary<string, SliderControl> Sliders { get { return _sliders; } set { _sliders = value; } }

		public SliderGroup(Rectangle size)
		{
			_selected = false;
			_activationPosition = new Vector2();
			_size = size;
			_sliders = new Dictionary<string, SliderControl>();
			// Minus a quarter turn, applied to both the slider image and the fill bar.
			_iconRotation = -(MathHelper.Pi/2);
			CalculateScale();
		}

		public void CalculateScale(bool snapped = false)
		{
			_snapped = snapped;
			_scaledSize = Tools.TranslateRectangle(_size);

			int width = SLIDER_WIDTH;
			if (_snapped)
			{
				// Snapped layout doubles the slider width to 576 units.
				width *= 2;
			}

			_sliderHeight = Tools.RelToAbsH(0.13333333333333333);	// 128 px
			_sliderWidth = Tools.RelToAbsW(width/800d);
			_xOffset = 316;
			_xOffsetScaled = Tools.RelToAbsW(_xOffset/800d);
			// Image scale is 292/320, about 0.91, normally and 580/320, about 1.81, when snapped.
			_imageScale = (width + 4) / 320f;
			_nameOffsetX = Tools.RelToAbsW(0.03);
			_nameOffsetY = Tools.RelToAbsH(0.020833333333333332);	// 20px medium, 20*2 + 12 (slider) > 64px
			_sliderOffsetX = Tools.RelToAbsW(0.03);
			_sliderOffsetY = Tools.RelToAbsH(0.0625);	// 60px medium, 60*2 + 12 (slider) > 128px,  60*2+12+14(text) = 146px
			_fillOffsetX = Tools.RelToAbsW(0.0325);		// 26px medium
			_fillOffsetY = _sliderOffsetY - 3;			// 58px medium
			_fillHeight = Tools.RelToAbsW(0.0125);		// 10px medium
			// Bars above 18 pixels get 2 more to cover the border.
			if (_fillHeight > 18) {
				_fillHeight += 2;	// account for border
			}
			_sliderScale = new Vector2(Tools.WidthScale * _imageScale, Tools.WidthScale * _imageScale);	// 1.25 medium
			// Full fill length follows the scaled slider width when snapped, and 288 units times
			// Tools.WidthScale otherwise.
			_maxFill = _snapped ? _sliderWidth : Tools.WidthScale * SLIDER_WIDTH;
		}

		public void ClearSelected()
		{
			_selected = false;
		}

		void SetSize (Rectangle value)
		{
			_size = value;
			_scaledSize = Tools.TranslateRectangle(_size);
		}

		public void Draw(SpriteBatch batch)
		{
			int yOffset = _sliderHeight;
			int ystart = _scaledSize.Y;
			int y = ystart;
			int xstart = _scaledSize.X;
			int x = xstart;
			int count = 0;

			// Sliders are placed in dictionary enumeration order, two per row.
			foreach (string val in _sliders.Keys) {
				SliderControl item = _sliders[val];
				batch.DrawString(SequencerAssets.Fonts["PopupFont"], 
					  (!string.IsNullOrEmpty(item.Alias) ? item.Alias : item.Name)
						+ ": " + item.DisplayValue,
				                 new Vector2(x + _nameOffsetX, y - _nameOffsetY),
				                 Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);
				batch.Draw(SequencerAssets.Textures["edit-sample-slider"], new Vector2(x + _sliderOffsetX, y + _sliderOffsetY),
				           null, Color.White, _iconRotation, Vector2.Zero, _sliderScale, SpriteEffects.None, 0.0f);

				// change slider value indicator
				float fillValue = 0;
				if (item.Mode == SliderMode.Step)
				{
					// Step fill is the value's share of the range, so 2.5 in 0..10 fills a quarter
					// of _maxFill.
					fillValue = _maxFill * (float)((item.Value - item.MinValue)/(item.MaxValue - item.MinValue));
				}
				else		// mode === SliderMode.Table
				{
					// Table fill counts the current item, so the first of four items fills a
					// quarter and the last fills all of it.
					fillValue = (_maxFill * (item.TableIndex + 1))/item.Table.Count;
				}
				// draw value as rotated fillRect
				batch.Draw(SequencerAssets.Textures["blank-background"], new Vector2(x + _fillOffsetX, y + _fillOffsetY),
				           new Rectangle(0, 0, _fillHeight, (int)fillValue), Color.White, 
				           _iconRotation, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

				count++;

				// Odd counts move to the right column at _xOffsetScaled and even counts start a
				// new row, so the third slider (count 2) sits at the left one row down.
				x = count % 2 == 0 ? _scaledSize.X : _scaledSize.X + _xOffsetScaled;
				y = ystart + ((count/2)*yOffset);
			}
		}

		public void AddSlider(string name, double value, double minValue, double maxValue, double step)
		{
			// Duplicate names are ignored; GroupIndex takes the current count, so sliders number
			// 0, 1, 2 in insertion order.
			if (!_sliders.ContainsKey(name)) {
				SliderControl slider = new SliderControl(SliderMode.Step);
				slider.Name = name;
				slider.MinValue = minValue;
				slider.MaxValue = maxValue;
				slider.Step = step;
				slider.Value = value;
				slider.GroupIndex = _sliders.Count;
				slider.Parent = this;
				_sliders.Add(slider.Name, slider);
			}
		}

		public void AddSlider(string name, double value, double minValue, double maxValue, List<SliderItem> table)
		{
			if (!_sliders.ContainsKey(name)) {
				SliderControl slider = new SliderControl(SliderMode.Table, table);
				slider.Name = name;
				slider.MinValue = minValue;
				slider.MaxValue = maxValue;
				// Setting Value after the table is in place lets the lookup find the matching
				// item's index and label.
				slider.Value = value;
				slider.GroupIndex = _sliders.Count;
				slider.Parent = this;
				_sliders.Add(slider.Name, slider);
			}
		}

		public void SetActiveSlider(string sliderName)
		{
			// Unknown names leave the active slider unchanged.
			if (_sliders.ContainsKey(sliderName)) {
				ApplyActiveSettings(sliderName);
			}
		}

		public void SetActiveSlider(Vector2 position)
		{
			int index = 0;
			int yMod = 0;
			int xMod = 0;
			// compute number of slider rows
			// first slider has top-left of 0,0
			int colStart = _sliders.Count%2 == 0 ? _sliders.Count/2 : _sliders.Count/2 + 1;
			// The hit area spans 64 units per row measured back from the right edge.
			int xExtent = _size.X + _size.Width - (colStart*SLIDER_HEIGHT);

			if (position.Y > _size.Y && position.Y < (_size.Y + _size.Height)) {
				// Each 316 units down from the top selects the next of the two columns; outside
				// the rectangle it stays 0.
				yMod = (int)((position.Y - _size.Y)/_xOffset);
			}
			if (position.X > xExtent && position.X < (_size.X + _size.Width)) {
				// Rows count from the right edge: with four sliders in a rectangle at X 0 and
				// width 800, xExtent is 672 and X 700 gives xMod 1.
				xMod = colStart - (int)((position.X - xExtent)/SLIDER_HEIGHT) - 1;
			}

			// Out-of-range results fall back to 0, so misses select slider 0.
			if (yMod < 0 || yMod > 1) {
				yMod = 0;
			}
			if (xMod < 0 || xMod > colStart-1) {
				xMod = 0;
			}
			// Two sliders per row, so xMod 1 and yMod 1 give slider 3.
			index = xMod*2 +yMod;
			foreach (string key in _sliders.Keys) {
				if (_sliders[key].GroupIndex == index) {	// compare with index, not index + 1
					_activationPosition = position;
					ApplyActiveSettings(key);
					break;
				}
			}
		}

		private void ApplyActiveSettings(string sliderName)
		{
			_activeSlider = _sliders[sliderName];
			// A fresh activation discards leftover drag so the new slider starts from zero.
			_cummulativeSliderDelta = 0;
			_snapOffset = 0;
			// Step sliders split 288 units by their step count: 0..10 in steps of 0.5 is 20 steps,
			// so 14 units each.
			if (_activeSlider.Mode == SliderMode.Step) {
				// If the range is smaller than one step, the divisor truncates to 0 and this
				// throws. A table slider with an empty table does the same. More steps than pixels
				// take one pixel each.
				_snapOffset = System.Math.Max(1, SLIDER_WIDTH/(int)((_activeSlider.MaxValue - _activeSlider.MinValue)/_activeSlider.Step));
			} else {	// table
				// A five-item table gives 288/5 = 57 units per item.
				_snapOffset = System.Math.Max(1, SLIDER_WIDTH/_activeSlider.Table.Count);
			}
			// Selected stays set until ClearSelected.
			_selected = true;
		}

		public void EditValue(Vector2 delta)
		{
			if (_activeSlider != null) {
				// Only vertical motion counts, and positive Y steps the value up.
				_cummulativeSliderDelta += delta.Y;
				// The comparison is strict, so a drag of exactly one snap waits for more; with
				// snap 14 and 30 accumulated, two steps apply and 2 carries over.
				if (_cummulativeSliderDelta > _snapOffset) {
					int mod = (int)(_cummulativeSliderDelta/_snapOffset);
					_cummulativeSliderDelta -= (mod*_snapOffset);
					_activeSlider.Increment(mod);
				} else if (_cummulativeSliderDelta < -1*_snapOffset) {
					// Mirrors the upward case: -30 with snap 14 decrements twice and leaves -2.
					int mod = (int)((-1*_cummulativeSliderDelta)/_snapOffset);
					_cummulativeSliderDelta += (mod*_snapOffset);
					_activeSlider.Decrement(mod);
				}
			}
		}

		public void IncrementValue(Vector2 position)
		{
		}
	}
}
