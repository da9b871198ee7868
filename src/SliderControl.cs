/*
 * Models one adjustable value that moves either in fixed steps between MinValue and MaxValue or
 * along a list of SliderItem entries. A formatted display string is kept in step with every
 * change. Increment and Decrement clamp at the ends and assign Value. Its setter refreshes the
 * display and, in table mode, looks the value up again to set the table index and label.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SequencerAndroid
{
	public class SliderControl
	{
		private int _tableIndex;
		private double _value;
		private string _displayName;
		private string _displayValue;
		private SliderMode _mode;

		private List<SliderItem> _table;
		public int GroupIndex { get; set; }
		public int TableIndex { get { return _tableIndex; } }
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public double Value { get { return _value; } set { SetValue(value); } }
		public double Step { get; set; }
		public string Alias { get; set; }
		public string DisplayName { get { return _displayName; } }
		public string DisplayValue { get { return _displayValue; } }
		public string Name { get; set; }
		public SliderMode Mode { get { return _mode; } }
		public SliderGroup Parent { get; set; }
		public List<SliderItem> Table { get { return _table; } }

		public SliderControl(SliderMode mode)
		{
			_mode = mode;
			_tableIndex = 0;
			_displayName = "";
			_table = new List<SliderItem>();
		}

		public SliderControl(SliderMode mode, List<SliderItem> table)
		{
			_mode = mode;
			_tableIndex = 0;
			_table = new List<SliderItem>();
			// In step mode the passed table is ignored and an empty list is kept.
			if (_mode == SliderMode.Table) {
				_table = table;
			}
		}

		private void SetValue(double value)
		{
			_value = value;
			SetDisplayValue();

			if (_mode == SliderMode.Table) {
				for (int x = 0; x < _table.Count; x++) {
					// Matching is exact double equality and stops at the first hit, so items
					// sharing a value resolve to the first one; with no match the index and label
					// stay as they were.
					if (_table[x].Value == _value) {
						_tableIndex = x;
						// An item with no label keeps the previous _displayName.
						if (string.IsNullOrEmpty(_table[_tableIndex].DisplayName)) {
							break;
						}
						_displayName = _table[_tableIndex].DisplayName;
						SetDisplayValue();
						return;
					}
				}
			}
		}

		public void Increment(int stepCount)
		{
			if (_mode == SliderMode.Step) {
				double step = stepCount * this.Step;
				// Only the upper bound is checked here; value 9.5, step 1 and max 10 give 10.
				if (Value + step > MaxValue) {
					Value = MaxValue;
				} else {
					Value = Value + step;
				}
			}
			else	// SliderMode.Table
			{
				// Table mode clamps at the last item.
				if (_tableIndex + stepCount >= _table.Count) {
					_tableIndex = _table.Count - 1;
				} else {
					_tableIndex += stepCount;
				}
				Value = _table[_tableIndex].Value;
				_displayName = _table[_tableIndex].DisplayName;
			}

			SetDisplayValue();
		}

		private void SetDisplayValue()
		{
			// Two decimals then the label, so 0.5 labelled Hz shows as 0.50 Hz.
			_displayValue = Value.ToString("0.00");
			if (!string.IsNullOrEmpty(_displayName)) {
				_displayValue += " " + _displayName;
			}
		}

		public void Decrement(int stepCount)
		{
			if (_mode == SliderMode.Step) {
				double step = -1*stepCount*this.Step;
				if (Value + step < MinValue) {
					Value = MinValue;
				} else {
					Value = Value + step;
				}
				// Stepping down clears any label left over from a table lookup.
				_displayName = "";
			}
			else	// SliderMode.Table
			{
				if (_tableIndex - stepCount <= -1) {
					// Table mode clamps at the first item.
					_tableIndex = 0;
				} else {
					_tableIndex -= stepCount;
				}
				Value = _table[_tableIndex].Value;
				_displayName = _table[_tableIndex].DisplayName;
			}

			SetDisplayValue();
		}
	}
}
