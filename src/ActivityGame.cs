/*
 * Hosts the sequencer game in a landscape Android activity, sharing one game instance from
 * GameManager across activity instances. The first creation builds and runs the game, and later
 * creations reattach its existing window. Pausing saves the active sequence and pauses its stream,
 * remembering whether it was playing, so that resuming can queue playback again.
 */
using Microsoft.Xna.Framework;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework.Input.Touch;
using Android.Media;

namespace SequencerAndroid
{
	/// <summary>
	/// Listing orientation, keyboard and screen layout changes makes Android call
	/// OnConfigurationChanged for them instead of recreating the activity.
	/// </summary>
	[Activity (Label = "Sequencer Grid", AlwaysRetainTaskState = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
            ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation |
            Android.Content.PM.ConfigChanges.KeyboardHidden |
            Android.Content.PM.ConfigChanges.ScreenLayout, ScreenOrientation = ScreenOrientation.Landscape)]

    public class ActivityGame : Microsoft.Xna.Framework.AndroidGameActivity
    {
		SequencerGame _game;
		
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate (bundle);
			SetContentView(Resource.Layout.MainView);

			if (!GameManager.Initialized) {
				// Game.Activity is set before the game is constructed, and again on every later
				// creation, so the shared game points at the current activity.
				Microsoft.Xna.Framework.Game.Activity = this;
				GameManager.Initialize();
				_game = GameManager.SequencerGame;
				this.SetContentView ((View)_game.Window);
				_game.Run();
			} else {
				Microsoft.Xna.Framework.Game.Activity = this;
				_game = GameManager.SequencerGame;
				this.SetContentView((View)_game.Window);		
			}
		}
		
		protected override void OnPause ()
		{
			SavedSequences.SaveActiveSequence();
			if (SavedSequences.ActiveStream != null) {
				// The playing state is read before Pause is called, and the flag tells OnResume to
				// queue playback again.
				if (SavedSequences.ActiveStream.State == SequenceStreamState.Playing) {
					SavedSequences.ActiveStream.NavigatedAwayWhilePlaying = true;
				}
				SavedSequences.ActiveStream.Pause();
			}
			base.OnPause ();
		}
		
		protected override void OnResume ()
		{
			if (SavedSequences.ActiveStream != null) {
				if (SavedSequences.ActiveStream.NavigatedAwayWhilePlaying && _game != null) {
					_game.QueuePlay();
				}
				SavedSequences.ActiveStream.NavigatedAwayWhilePlaying = false;
			}
			base.OnResume ();
		}
		
		protected override void OnDestroy ()
		{
			// The game window is detached from its parent so that the next OnCreate can set it as
			// content again, because an Android view can have only one parent.
			ViewGroup parent = (ViewGroup)_game.Window.Parent;
			parent.RemoveView(_game.Window);
			base.OnDestroy ();
		}

		protected override void OnRestoreInstanceState (Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState (savedInstanceState);
		}
		
		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			RequestedOrientation = ScreenOrientation.Landscape;
		}
		
		
	}
}
