/*
 * Shows the credits screen in landscape with no title bar, and makes the two credit text views
 * follow their links when tapped. Both views are looked up by id in the inflated layout, so that
 * layout has to contain them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SequencerAndroid {
	[Activity(Label = "Credits",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Landscape)]
	public class ActivityCredits : Activity {
    
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.CreditsLayout);

			var tvActivity = (TextView)FindViewById(Resource.Id.tvSequencerActivity);
			tvActivity.MovementMethod = new Android.Text.Method.LinkMovementMethod();

			var tvFont = (TextView)FindViewById(Resource.Id.tvFont);
			tvFont.MovementMethod = new Android.Text.Method.LinkMovementMethod();
		}
	}
}
