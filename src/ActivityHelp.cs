/*
 * Shows the help layout in landscape with no title bar and has no other logic.
 * RequestWindowFeature is called before SetContentView, as Android requires.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace SequencerAndroid {

	[Activity(Label = "Help",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Landscape)]
	public class ActivityHelp : Activity {	

		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.HelpLayout);
		}
	}
}
