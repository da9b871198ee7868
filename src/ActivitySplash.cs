/*
 * Launcher screen that runs the app's static initialisers once in a fixed order and then starts
 * the main menu. NoHistory drops it from the back stack, so pressing Back from the menu does not
 * return here.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Media;

namespace SequencerAndroid {
	[Activity(Label = "Sequencer",
		NoHistory = true,
		MainLauncher = true,
		Theme = "@style/Theme.Splash",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Landscape)]

	public class ActivitySplash : Activity {

		protected override void OnCreate(Bundle bundle) {
			
			base.OnCreate(bundle);
			
			Purchases.Initialize();
			
			// The asset manager is assigned before SequencerAssets.Initialize runs.
			SequencerAssets.AssetManager = Assets;
			SequencerAssets.Initialize();
	
			AudioReference.Initialize();
	
			WaveTableOscillator.Initialize();

			SequencerSettings.Initialize();
			
			PresetDefinitions.Initialize();
			
			SavedSequences.Initialize();
			
			ModifiedSoundSamples.Initialize();

			StartActivity(typeof(ActivityMain));			
		}
	}
}
