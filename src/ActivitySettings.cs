/*
 * Lets the user pick the highlight colour, the number of four-bar blocks and the step edit mode.
 * Each choice is written to SequencerSettings as soon as a spinner item is selected. OnCreate
 * fills each spinner and selects the current value, so the screen opens on the stored choices.
 * Colour and edit mode are persisted through SaveSettings. The block count sets BarCount and
 * resizes the active stream's sequence to match.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace SequencerAndroid {
	[Activity(Label = "Settings",
			  ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
			  ScreenOrientation = ScreenOrientation.Landscape)]
	public class ActivitySettings : Activity {

		/// <summary>
		/// Number of four-bar blocks. It starts from the active sequence's bar count if there is
		/// one, otherwise from the settings; for example, 16 bars gives 4.
		/// </summary>
		int _blockCount;

		Spinner _spinnerBlockCount;
		Spinner _spinnerHighlight;
		Spinner _spinnerStepEditMode;

		protected override void OnCreate(Bundle bundle) {
			
			base.OnCreate(bundle);
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.SettingsLayout);

			_blockCount = SavedSequences.ActiveSequence != null ? SavedSequences.ActiveSequence.BarCount / 4 : SequencerSettings.BarCount / 4;

			_spinnerHighlight = (Spinner)FindViewById(Resource.Id.highlightSpinner);
			_spinnerHighlight.Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, new List<string>() { "Cyan", "BrightGreen", "Magenta", "Orange", "Red"});
			_spinnerHighlight.ItemSelected += spinnerHighlight_ItemSelected;
			// The enum's integer value is used as the list index, so the list order has to line up
			// with the HighlightColor values.
			_spinnerHighlight.SetSelection((int)SequencerSettings.HighlightColor);

			_spinnerBlockCount = (Spinner)FindViewById(Resource.Id.blocksSpinner);
			_spinnerBlockCount.Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8" });
			_spinnerBlockCount.ItemSelected += spinnerBlockCount_ItemSelected;
			// The index is one less than the block count; for example, 4 blocks selects "4" at
			// index 3.
			_spinnerBlockCount.SetSelection(_blockCount - 1);

			_spinnerStepEditMode = (Spinner)FindViewById(Resource.Id.stepEditModeSpinner);
			_spinnerStepEditMode.Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, new List<string>() { "Slider", "Piano" });
			_spinnerStepEditMode.ItemSelected += spinnerStepEditMode_ItemSelected;
			_spinnerStepEditMode.SetSelection((int)SequencerSettings.StepEditMode);
		}
		
		void spinnerBlockCount_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e) {
			GetBlockCount();
		}

		void spinnerHighlight_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e) {
			GetHighlightColor();
		}
		
		void spinnerStepEditMode_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e) {
			GetStepEditMode();
		}
		
		void GetHighlightColor() {
			
			// Cyan is the fallback when nothing is selected or the text matches none of the names.
			var highlight = HighlightColor.Cyan;
			
			if (_spinnerHighlight.SelectedItem != null) {
				var highlightItem = _spinnerHighlight.SelectedItem.ToString().ToLower();
				if (highlightItem == "cyan") highlight = HighlightColor.Cyan;
				else if (highlightItem == "brightgreen") highlight = HighlightColor.BrightGreen;
				else if (highlightItem == "magenta") highlight = HighlightColor.Magenta;
				else if (highlightItem == "orange") highlight = HighlightColor.Orange;
				else if (highlightItem == "red") highlight = HighlightColor.Red;
			}
			SequencerSettings.HighlightColor = highlight;
			SequencerSettings.SaveSettings();
		}
		
		void GetStepEditMode() {
			
			var stepEditMode = StepEditMode.Piano;
			
			if (_spinnerStepEditMode != null) {
				// The text is lower-cased before comparing, so "Slider" in the list matches
				// "slider".
				var editItem = _spinnerStepEditMode.SelectedItem.ToString().ToLower();
				if (editItem == "piano") stepEditMode = StepEditMode.Piano;
				else if (editItem == "slider") stepEditMode = StepEditMode.Slider;
			}
			SequencerSettings.StepEditMode = stepEditMode;
			SequencerSettings.SaveSettings();
		}
		
		void GetBlockCount() {
			if (_spinnerBlockCount.SelectedItem != null) {
				var blockBar = _spinnerBlockCount.SelectedItem.ToString();
				// A failed parse leaves 0, which the range check below turns into 1.
				int.TryParse(blockBar, out _blockCount);
				if (_blockCount < 1 || _blockCount > 8) _blockCount = 1;
				// Each block is four bars; for example, choosing "3" sets BarCount to 12.
				SequencerSettings.BarCount = _blockCount * 4;
				// The bar count is written only when it differs from the current one.
				if (SavedSequences.ActiveSequence != null && SequencerSettings.BarCount != SavedSequences.ActiveStream.Sequence.BarCount) {
					SavedSequences.ActiveStream.Sequence.BarCount = SequencerSettings.BarCount;
				}
			}
		}		
	}
}
