/*
 * Groups four lowpass values and five lowpass buffer values as plain settable properties, with no
 * logic.
 */
namespace SequencerAndroid
{
	public class FilterState
	{
		public double LowpassValue0 { get; set; }
		public double LowpassValue1 { get; set; }
		public double LowpassValue2 { get; set; }
		public double LowpassValue3 { get; set; }
		public double LowpassBuffer0 { get; set; }
		public double LowpassBuffer1 { get; set; }
		public double LowpassBuffer2 { get; set; }
		public double LowpassBuffer3 { get; set; }
		public double LowpassBuffer4 { get; set; }
		public FilterState ()
		{

		}

	}

}
