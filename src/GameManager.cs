/*
 * Holds one process-wide SequencerGame so that recreated activities share it, and Initialize
 * creates that game and sets Initialized.
 */
namespace SequencerAndroid
{
	public static class GameManager
	{
		private static bool _initialized = false;
		public static bool Initialized { get { return _initialized; } }
		
		private static SequencerGame _sequencerGame;
		public static SequencerGame SequencerGame { 
			get { return _sequencerGame; } 
			set { _sequencerGame = value; }
		}
		
		public static void Initialize()
		{
			_sequencerGame = new SequencerGame();
			_initialized = true;
		}
	}
}
