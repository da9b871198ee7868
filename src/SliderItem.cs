/*
 * One entry of a table-mode slider: a value and an optional label shown beside it.
 */
namespace SequencerAndroid
{
	public class SliderItem
	{
		public double Value { get; set; }
		public string DisplayName { get; set; }

		public SliderItem ()
		{
		}
	}
}
