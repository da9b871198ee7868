/*
 * Main menu of the app. One button starts the game activity, two more open the credits and help
 * screens, and a text view is set to follow its links. All handlers are wired in OnCreate after
 * the layout is inflated, because the views are found by id in it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace SequencerAndroid {

	[Activity(Label = "Sequencer",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Landscape)]

	public class ActivityMain : Activity {

		Intent _gameIntent;

		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.MainLayout);

			var buttonStartSequencer = FindViewById<Button>(Resource.Id.buttonStartSequencer);
			buttonStartSequencer.Click += buttonLoadSequencer_Click;
			
			var tvRateThisApp = (TextView)FindViewById(Resource.Id.tvRateThisApp);
			tvRateThisApp.MovementMethod = new Android.Text.Method.LinkMovementMethod();

			var buttonCredits = FindViewById<Button>(Resource.Id.buttonCredits);
			buttonCredits.Click += (sender, e) => {
				var intent = new Intent(BaseContext, typeof(ActivityCredits));
				intent.AddFlags(ActivityFlags.NewTask);
				StartActivity(intent);
			};

			var buttonHelp = FindViewById<Button>(Resource.Id.buttonHelp);
			buttonHelp.Click += (sender, e) => {
				var intent = new Intent(BaseContext, typeof(ActivityHelp));
				intent.AddFlags(ActivityFlags.NewTask);
				StartActivity(intent);
			};
		}

		void buttonLoadSequencer_Click(object sender, EventArgs e) {
			// Starts the sequencer screen directly by type, with no extra intent flags, unlike the
			// credits and help buttons.
			StartActivity(typeof(ActivityGame));
		}
	}
}
