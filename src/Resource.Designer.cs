#pragma warning disable 1591

namespace SequencerAndroid
{
	/// <summary>
	///  Fallback resource paths and identifiers
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		static Resource()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public static void UpdateIdValues()
		{
		}
		public class Array
		{
			
			// aapt resource value: 0x7F040001
			public const int saBlockCounts = 2131034113;
			
			// aapt resource value: 0x7F040000
			public const int saHighlightColors = 2131034112;
			
			static Array()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array()
			{
			}
		}
		
		public class Attribute
		{
			static Attribute()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Drawable
		{
			
			// aapt resource value: 0x7F020000
			public const int backrepeat = 2130837504;
			
			// aapt resource value: 0x7F020001
			public const int darkbackground = 2130837505;
			
			// aapt resource value: 0x7F020002
			public const int deletecircle = 2130837506;
			
			// aapt resource value: 0x7F020003
			public const int headerbackground = 2130837507;
			
			// aapt resource value: 0x7F020004
			public const int headerrepeat = 2130837508;
			
			// aapt resource value: 0x7F020005
			public const int Icon = 2130837509;
			
			// aapt resource value: 0x7F020006
			public const int Splash = 2130837510;
			
			static Drawable()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public class Id
		{
			
			// aapt resource value: 0x7F070004
			public const int buttonCredits = 2131165188;
			
			// aapt resource value: 0x7F070005
			public const int buttonHelp = 2131165189;
			
			// aapt resource value: 0x7F070003
			public const int buttonStartSequencer = 2131165187;
			
			// aapt resource value: 0x7F070008
			public const int btnSaveSequence = 2131165192;
			
			// aapt resource value: 0x7F070010
			public const int blocksSpinner = 2131165200;
			
			// aapt resource value: 0x7F07000D
			public const int highlightSpinner = 2131165197;
			
			// aapt resource value: 0x7F070011
			public const int stepEditModeSpinner = 2131165201;
			
			// aapt resource value: 0x7F07000B
			public const int linearLayout1 = 2131165195;
			
			// aapt resource value: 0x7F07000E
			public const int linearLayout4 = 2131165198;
			
			// aapt resource value: 0x7F07000A
			public const int linearLayout5 = 2131165194;
			
			// aapt resource value: 0x7F070002
			public const int llLoadSequences = 2131165186;
			
			// aapt resource value: 0x7F070009
			public const int llSaveSequences = 2131165193;
			
			// aapt resource value: 0x7F070007
			public const int tbSequenceName = 2131165191;
			
			// aapt resource value: 0x7F07000C
			public const int textView1 = 2131165196;
			
			// aapt resource value: 0x7F07000F
			public const int textView3 = 2131165199;
			
			// aapt resource value: 0x7F070014
			public const int tvFont = 2131165204;
			
			// aapt resource value: 0x7F070012
			public const int tvRateThisApp = 2131165202;
			
			// aapt resource value: 0x7F070013
			public const int tvSequencerActivity = 2131165203;
			
			// aapt resource value: 0x7F070000
			public const int tvDrumkitMention = 2131165184;
			
			// aapt resource value: 0x7F070001
			public const int tvInstrumentsMention = 2131165185;
			
			// aapt resource value: 0x7F070006
			public const int tvMainText = 2131165190;
			
			static Id()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public class Layout
		{
			
			// aapt resource value: 0x7F030000
			public const int CreditsLayout = 2130903040;
			
			// aapt resource value: 0x7F030001
			public const int MainView = 2130903041;
			
			// aapt resource value: 0x7F030002
			public const int HelpLayout = 2130903042;
			
			// aapt resource value: 0x7F030003
			public const int LoadSequenceLayout = 2130903043;
			
			// aapt resource value: 0x7F030004
			public const int MainLayout = 2130903044;
			
			// aapt resource value: 0x7F030005
			public const int SaveSequenceLayout = 2130903045;
			
			// aapt resource value: 0x7F030006
			public const int SettingsLayout = 2130903046;
			
			static Layout()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class String
		{
			
			// aapt resource value: 0x7F050003
			public const int ApplicationName = 2130968579;
			
			// aapt resource value: 0x7F050001
			public const int btnCredits = 2130968577;
			
			// aapt resource value: 0x7F050002
			public const int btnHelp = 2130968578;
			
			// aapt resource value: 0x7F050000
			public const int btnLoadSequencerText = 2130968576;
			
			// aapt resource value: 0x7F050005
			public const int textDrumkitMention = 2130968581;
			
			// aapt resource value: 0x7F050004
			public const int textHelp = 2130968580;
			
			// aapt resource value: 0x7F050006
			public const int textInstrumentsMention = 2130968582;
			
			// aapt resource value: 0x7F050007
			public const int textMain = 2130968583;
			
			// aapt resource value: 0x7F050008
			public const int textRateThisApp = 2131034120;
			
			// aapt resource value: 0x7F050009
			public const int textSequencerActivity = 2131034121;
			
			// aapt resource value: 0x7F05000A
			public const int textFont = 2131034122;
			
			// aapt resource value: 0x7F05000B
			public const int textHighlightColor = 2131034123;
			
			// aapt resource value: 0x7F05000C
			public const int textBlocks = 2131034124;
			
			// aapt resource value: 0x7F05000D
			public const int textStepEditMode = 2131034125;
			
			// aapt resource value: 0x7F05000E
			public const int textSequenceName = 2131034126;
			
			// aapt resource value: 0x7F05000F
			public const int btnSaveSequenceText = 2131034127;
			
			static String()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Style
		{
			
			// aapt resource value: 0x7F060000
			public const int Theme_Splash = 2131099648;
			
			static Style()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
