/*
 * Lists the saved sequences as rows; each row lets the user either load that sequence into the
 * sequencer or delete it. The list is rebuilt from the keys of SavedSequences.SequencesSaveData on
 * create, on resume and after each delete. Tapping a name parses its stored XML, makes it the
 * active sequence, copies its bar count into the settings and closes the screen. Tapping the
 * delete icon opens a confirm dialog, and its OK handler reads the name back from a field set when
 * the dialog was shown.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SequencerAndroid {
	[Activity(Label = "Load Sequence",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Landscape)]
	public class ActivityLoadSequence : Activity {

		/// <summary>
		/// Row height in pixels, shared by each row layout and its name label.
		/// </summary>
		const int SEQUENCE_HEIGHT = 64;		
		
		/// <summary>
		/// Name awaiting delete confirmation. The dialog callbacks carry no name, so PromptDelete
		/// stores it here for deleteHandler.
		/// </summary>
		string _deleteSequenceName;
		LinearLayout llLoadSequences;
        Bitmap _deleteBitmap;
			
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.LoadSequenceLayout);
			
			llLoadSequences = FindViewById<LinearLayout>(Resource.Id.llLoadSequences);
			using (var stream = Assets.Open("deletecircle.png")) {
				_deleteBitmap = BitmapFactory.DecodeStream(stream);
			}
			LoadSequences();
		}
		
		protected override void OnResume() {
			base.OnResume();
			// Android also calls OnResume right after OnCreate, so the list is built then and
			// again each time the screen returns, picking up changes to the saved data made while
			// it was hidden.
			LoadSequences();
		}

		void LoadSequences() {
			// Clearing first keeps each rebuild from appending duplicate rows.
			llLoadSequences.RemoveAllViews();
			foreach(var fileName in SavedSequences.SequencesSaveData.Keys) {
				AddSequence(fileName);
			}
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
		
		void DeleteSequence(string sequenceName) {
			if (SavedSequences.SequencesSaveData.ContainsKey(sequenceName)) {
				SavedSequences.RemoveSequence(sequenceName);
			}	
			LoadSequences();
		}
		
		void deleteHandler(object sender, System.EventArgs e) {
			string sequenceName = _deleteSequenceName;
			// The field is cleared before deleting so a later dialog starts with no stale name.
			_deleteSequenceName = "";
			DeleteSequence(sequenceName);	
			LoadSequences();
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
			// The tag carries the sequence name so the shared click handlers know which row was
			// tapped.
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
			llLoadSequences.AddView(llSequence);
		}
		
		void ignoreHandler(object sender, System.EventArgs e) {
			//do nothing
		}
		
		void deleteImage_Click(object sender, System.EventArgs e) {
			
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
				
				if (SavedSequences.SequencesSaveData.ContainsKey(sequenceName)) {
					var loadSequence = Sequence.LoadXml(SavedSequences.SequencesSaveData[sequenceName]);
					// A null result from LoadXml leaves the active sequence unchanged and keeps
					// the screen open.
					if (loadSequence != null) {
                        SavedSequences.ActiveSequence = loadSequence;
                        SequencerSettings.BarCount = SavedSequences.ActiveSequence.BarCount;
						Finish();
					}
				}
			}
		}
	}
}
