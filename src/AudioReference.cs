/*
 * Builds two lookup tables once and hands them to the rest of the program. The first maps a
 * semitone offset from -12 to +12 to a pitch multiplier. The second maps a note number from 0 to
 * 72 to a named note, C1 to C7, with its frequency. Initialize must run before either property is
 * read, because both return null until then. The tables combine: multiplying a note's frequency by
 * SemiTones[k] moves it k semitones, so A4 (440) times SemiTones[7] gives about 659.26, the value
 * stored for E5 at note 52 = 45 + 7.
 */
namespace SequencerAndroid
{
	#region - references -
	
	using System.Collections.Generic;

	#endregion
	
	//  AudioReference is a static class that maintains the key collections concerning note and pitch and is referenced
	//  throughout the program.
	public static class AudioReference
	{		
		#region - backing variables -
		
		/// <summary>
		/// Keyed by semitone offset, and each value is 2 raised to offset/12, so key 1 holds
		/// 1.0594631 and key 7 holds 1.4983071.
		/// </summary>
		private static Dictionary<int, float> _semiTones;
		/// <summary>
		/// Keyed by note number, where adding 12 moves up one octave and doubles the frequency: key
		/// 9 is A1 at 55, key 21 is A2 at 110, key 45 is A4 at 440.
		/// </summary>
		private static Dictionary<int, Note> _notes;
		/// <summary>
		/// Guards Initialize so the tables are built once, and later calls leave the existing
		/// dictionaries, and any references already handed out, as they are.
		/// </summary>
		private static bool _initialized = false;

		#endregion - backing variables -

		#region - properties -
		
		/// <summary>
		/// Returns the field itself, so a caller that adds or changes an entry changes it for every
		/// other reader; it is null before Initialize.
		/// </summary>
		public static Dictionary<int, float> SemiTones
		{
			get
			{
				return _semiTones;
			}
		}
		public static Dictionary<int, Note> Notes
		{
			get
			{
				return _notes;
			}
		}

		#endregion - properties -
		
		#region - static methods -

		/// <summary>
		/// Fills both tables only on the first call. The flag is set only after every entry is
		/// added, and a repeat call does nothing instead of calling Add with keys that Dictionary
		/// would reject as duplicates.
		/// </summary>
		public static void Initialize()
		{
			if (!_initialized)
			{
				_semiTones = new Dictionary<int,float>();
				_semiTones.Add(-12, 0.5000F);
				_semiTones.Add(-11, 0.5297316F);
				_semiTones.Add(-10, 0.561231F);
				_semiTones.Add(-9, 0.59460354F);
				_semiTones.Add(-8, 0.62996054F);
				_semiTones.Add(-7, 0.6674199F);
				_semiTones.Add(-6, 0.70710677F);
				_semiTones.Add(-5, 0.74915355F);
				_semiTones.Add(-4, 0.7937005F);
				_semiTones.Add(-3, 0.8408964F);
				_semiTones.Add(-2, 0.8908987F);
				_semiTones.Add(-1, 0.9438743F);
				// Offset 0 maps to 1.0, so it leaves a frequency unchanged, while 12 and -12 map
				// to 2.0 and 0.5, one octave up or down.
				_semiTones.Add(0, 1.0000F);
				_semiTones.Add(1, 1.0594631F);
				_semiTones.Add(2, 1.122462F);
				_semiTones.Add(3, 1.1892071F);
				_semiTones.Add(4, 1.2599211F);
				_semiTones.Add(5, 1.3348398F);
				_semiTones.Add(6, 1.4142135F);
				_semiTones.Add(7, 1.4983071F);
				_semiTones.Add(8, 1.587401F);
				_semiTones.Add(9, 1.6817929F);
				_semiTones.Add(10, 1.7817974F);
				_semiTones.Add(11, 1.8877486F);
				_semiTones.Add(12, 2.0000F);
				
				_notes = new Dictionary<int, Note>();
                // Numbering starts at 0 for C1, so note number modulo 12 gives the place in the
                // octave (0 = C, 9 = A), and number / 12 + 1 gives the octave digit in the name:
                // 45 / 12 + 1 = 4 for A4.
                _notes.Add(0, new Note("C1", 32.7000));
                _notes.Add(1, new Note("C#1/Db1", 34.6500));
                _notes.Add(2, new Note("D1", 36.7100));
                _notes.Add(3, new Note("D#1/Eb1", 38.8900));
                _notes.Add(4, new Note("E1", 41.2000));
                _notes.Add(5, new Note("F1", 43.6500));
                _notes.Add(6, new Note("F#1/Gb1", 46.2500));
                _notes.Add(7, new Note("G1", 49.0000));
                _notes.Add(8, new Note("G#1/Ab1", 51.9100));
                _notes.Add(9, new Note("A1", 55.0000));
                _notes.Add(10, new Note("A#1/Bb1", 58.2700));
                _notes.Add(11, new Note("B1", 61.7400));
                _notes.Add(12, new Note("C2", 65.4100));
                _notes.Add(13, new Note("C#2/Db2", 69.3000));
                _notes.Add(14, new Note("D2", 73.4200));
                _notes.Add(15, new Note("D#2/Eb2", 77.7800));
                _notes.Add(16, new Note("E2", 82.4100));
                _notes.Add(17, new Note("F2", 87.3100));
                _notes.Add(18, new Note("F#2/Gb2", 92.5000));
                _notes.Add(19, new Note("G2", 98.0000));
                _notes.Add(20, new Note("G#2/Ab2", 103.8300));
                _notes.Add(21, new Note("A2", 110.0000));
                _notes.Add(22, new Note("A#2/Bb2", 116.5400));
                _notes.Add(23, new Note("B2", 123.4700));
                _notes.Add(24, new Note("C3", 130.8100));
                _notes.Add(25, new Note("C#3/Db3", 138.5900));
                _notes.Add(26, new Note("D3", 146.8300));
                _notes.Add(27, new Note("D#3/Eb3", 155.5600));
                _notes.Add(28, new Note("E3", 164.8100));
                _notes.Add(29, new Note("F3", 174.6100));
                _notes.Add(30, new Note("F#3/Gb3", 185.0000));
                _notes.Add(31, new Note("G3", 196.0000));
                _notes.Add(32, new Note("G#3/Ab3", 207.6500));
                _notes.Add(33, new Note("A3", 220.0000));
                _notes.Add(34, new Note("A#3/Bb3", 233.0800));
                _notes.Add(35, new Note("B3", 246.9400));
                _notes.Add(36, new Note("C4", 261.6300));
                _notes.Add(37, new Note("C#4/Db4", 277.1800));
                _notes.Add(38, new Note("D4", 293.6600));
                _notes.Add(39, new Note("D#4/Eb4", 311.1300));
                _notes.Add(40, new Note("E4", 329.6300));
                _notes.Add(41, new Note("F4", 349.2300));
                _notes.Add(42, new Note("F#4/Gb4", 369.9900));
                _notes.Add(43, new Note("G4", 392.0000));
                _notes.Add(44, new Note("G#4/Ab4", 415.3000));
                _notes.Add(45, new Note("A4", 440.0000));
                _notes.Add(46, new Note("A#4/Bb4", 466.1600));
                _notes.Add(47, new Note("B4", 493.8800));
                _notes.Add(48, new Note("C5", 523.2500));
                _notes.Add(49, new Note("C#5/Db5", 554.3700));
                _notes.Add(50, new Note("D5", 587.3300));
                _notes.Add(51, new Note("D#5/Eb5", 622.2500));
                _notes.Add(52, new Note("E5", 659.2600));
                _notes.Add(53, new Note("F5", 698.4600));
                _notes.Add(54, new Note("F#5/Gb5", 739.9900));
                _notes.Add(55, new Note("G5", 783.9900));
                _notes.Add(56, new Note("G#5/Ab5", 830.6100));
                _notes.Add(57, new Note("A5", 880.0000));
                _notes.Add(58, new Note("A#5/Bb5", 932.3300));
                _notes.Add(59, new Note("B5", 987.7700));
                _notes.Add(60, new Note("C6", 1046.5000));
                _notes.Add(61, new Note("C#6/Db6", 1108.7300));
                _notes.Add(62, new Note("D6", 1174.6600));
                _notes.Add(63, new Note("D#6/Eb6", 1244.5100));
                _notes.Add(64, new Note("E6", 1318.5100));
                _notes.Add(65, new Note("F6", 1396.9100));
                _notes.Add(66, new Note("F#6/Gb6", 1479.9800));
                _notes.Add(67, new Note("G6", 1567.9800));
                _notes.Add(68, new Note("G#6/Ab6", 1661.2200));
                _notes.Add(69, new Note("A6", 1760.0000));
                _notes.Add(70, new Note("A#6/Bb6", 1864.6600));
                _notes.Add(71, new Note("B6", 1975.5300));
                _notes.Add(72, new Note("C7", 2093.0000));

				_initialized = true;
			}
		}
        
		#endregion - static methods -
	}
}
