/*
 * Saves the active sequence under a name typed by the user and lists the existing saved names so
 * they can be overwritten or deleted. The save button rejects an empty name with a dialog, asks
 * before replacing an existing entry and otherwise stores the sequence as XML through
 * SavedSequences. Tapping a listed name offers to overwrite that entry with the active sequence,
 * and the delete icon asks before removing it. Dialog callbacks carry no name, so the pending name
 * for an overwrite or a delete is kept in a field until the OK handler reads and clears it.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SequencerAndroid {
	[Activity(Label = "Save Sequence",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Landscape)]
	public class ActivitySaveSequence : Activity {

		const int SEQUENCE_HEIGHT = 64;		

		/// <summary>
		/// Name awaiting delete confirmation, set by PromptDelete and cleared by deleteHandler.
		/// </summary>
		string _deleteSequenceName;
		/// <summary>
		/// Name awaiting overwrite confirmation, set by PromptOverwrite and cleared by
		/// overwriteHandler.
		/// </summary>
		string _overwriteSequenceName;
		
		EditText tbSequenceName;
		LinearLayout llSaveSequences;
        Bitmap _deleteBitmap;
			
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.SaveSequenceLayout);

			var buttonSaveSequence = FindViewById<Button>(Resource.Id.btnSaveSequence);
			buttonSaveSequence.Click += btnSaveSequence_Click;
			
			llSaveSequences = FindViewById<LinearLayout>(Resource.Id.llSaveSequences);
			tbSequenceName = FindViewById<EditText>(Resource.Id.tbSequenceName);
			using (var stream = Assets.Open("deletecircle.png")) {
				_deleteBitmap = BitmapFactory.DecodeStream(stream);
			}
			LoadSequences();
		}

		protected override void OnResume() {
			base.OnResume();
			LoadSequences();
		}
		
		/// <summary>
		/// Whitespace-only names pass the IsNullOrEmpty check, so a name made of spaces is saved as
		/// it is.
		/// </summary>
		void btnSaveSequence_Click(object sender, EventArgs e) {
			
			//get the name of the sequence from the textbox
			string sequenceName = tbSequenceName.Text;
			
			//make sure the name isn't blank
			if (!string.IsNullOrEmpty(sequenceName)) {
				//if sequence exists prompt for overwrite
				if (SavedSequences.SequencesSaveData.ContainsKey(sequenceName)) {
					PromptOverwrite(sequenceName);
				} else { //otherwise save it
					SaveSequence(sequenceName, SavedSequences.ActiveSequence);
				}
				// Returning here skips the missing-name dialog below once a save or prompt has
				// started.
				return;
			}
			
			//otherwise prompt for name
			var builder = new AlertDialog.Builder(this);
			builder.SetMessage("Sequence requires a name.");
			builder.SetTitle("Can't Save");
			builder.SetPositiveButton("OK", ignoreHandler);
			builder.Show();
		}
		
		void ignoreHandler(object sender, System.EventArgs e) {
			//do nothing
		}
		
		void overwriteHandler(object sender, System.EventArgs e) {
			string sequenceName = _overwriteSequenceName;
			_overwriteSequenceName = "";
			// Cancel goes to ignoreHandler, so the entry is replaced only when OK is chosen.
			SaveSequence(sequenceName, SavedSequences.ActiveSequence);
		}

		void deleteHandler(object sender, System.EventArgs e) {
			string sequenceName = _deleteSequenceName;
			_deleteSequenceName = "";
			DeleteSequence(sequenceName);	
			LoadSequences();
		}
		
		void SaveSequence(string sequenceName, Sequence sequence) {
			
			// With no active sequence, nothing is stored and no row is added.
			if (sequence != null) {
                
                // The sequence object is renamed before it is serialised, so the stored XML and
                // the key both use the typed name, and the active sequence keeps that new name
                // afterwards.
                sequence.Name = sequenceName;
                
                var sequenceXml = Sequence.GetXml(sequence);
				
				// Both branches save. Only a new key gets a row appended, because an existing key
				// already has a row and a second one would duplicate it.
				if (SavedSequences.SequencesSaveData.ContainsKey(sequence.Name)) {
					
    				SavedSequences.SaveSequence(sequence.Name, sequenceXml);
				} else {
					
    				SavedSequences.SaveSequence(sequence.Name, sequenceXml);
					AddSequence(sequence.Name);
				}
			}
		}
		
		void PromptOverwrite(string sequenceName) {
			
			_overwriteSequenceName = sequenceName;
			var builder = new AlertDialog.Builder(this);
			builder.SetMessage("Overwrite existing saved sequence " + sequenceName + " ?");
			builder.SetTitle("Overwrite?");
			builder.SetPositiveButton("OK", overwriteHandler);
			builder.SetNegativeButton("Cancel", ignoreHandler);			
			builder.Show();
		}
		
		void DeleteSequence(string sequenceName) {
			if (SavedSequences.SequencesSaveData.ContainsKey(sequenceName)) {
				SavedSequences.RemoveSequence(sequenceName);
			}	
			// Rebuilds the list so the removed row disappears.
			LoadSequences();
		}
		
		void LoadSequences() {
			RemoveLayoutViews();
			foreach (var fileName in SavedSequences.SequencesSaveData.Keys) {
				AddSequence(fileName);
			}
		}
		
		void RemoveLayoutViews() {
			llSaveSequences.RemoveAllViews();
		}
		
		void PromptDelete(string sequenceName) {
			
			_deleteSequenceName = sequenceName;			
			var builder = new AlertDialog.Builder(this);
			builder.SetMessage("Delete saved sequence " + sequenceName + " ?");
			builder.SetTitle("Delete?");
			builder.SetPositiveButton("OK", deleteHandler);
			builder.SetNegativeButton("Cancel", ignoreHandler);			
			builder.Show();
		}

		void AddSequence(string sequenceName) {
			
			var llSequence = new LinearLayout(BaseContext);
			llSequence.LayoutParameters = 
				new LinearLayout.LayoutParams(400, SEQUENCE_HEIGHT);
			
			var ivDelete = new ImageView(BaseContext);
			ivDelete.LayoutParameters =
				new LinearLayout.LayoutParams(48, 48);
			ivDelete.SetImageBitmap(_deleteBitmap);
			ivDelete.SetPadding(12, 0, 0, 0);
			ivDelete.Click += deleteImage_Click;
			ivDelete.Tag = sequenceName;
			
			var tvSequenceName = new TextView(BaseContext);
			tvSequenceName.LayoutParameters =
				new LinearLayout.LayoutParams(300, SEQUENCE_HEIGHT);
			tvSequenceName.Text = sequenceName;
			tvSequenceName.TextSize = 24;
			tvSequenceName.Gravity = GravityFlags.Top | GravityFlags.Left;
			tvSequenceName.SetPadding(12, 0, 0, 0);
			tvSequenceName.Click += tvSequenceName_Click;
			tvSequenceName.Tag = sequenceName;
			
			llSequence.AddView(ivDelete);
			llSequence.AddView(tvSequenceName);
			llSaveSequences.AddView(llSequence);
		}
		
		void deleteImage_Click(object sender, System.EventArgs e) {
			
			// The exact type is compared, so only a plain ImageView sender is handled.
			if (sender.GetType() == typeof(ImageView)) {
				var imageView = (ImageView)sender;
				var sequenceName = imageView.Tag.ToString();
				PromptDelete(sequenceName);
			}
		}
		
		void tvSequenceName_Click(object sender, System.EventArgs e) {
		
			if (sender.GetType() == typeof(TextView)) {
				
				var textView = (TextView)sender;
				var sequenceName = textView.Tag.ToString();
				
				// Tapping an existing name offers to save the active sequence over it instead of
				// loading it.
				PromptOverwrite(sequenceName);
			}
		}
	}
}
