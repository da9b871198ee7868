/*
 * Builds one lowpass, one distortion and one chorus filter, and runs each sample through
 * distortion and then the lowpass; the chorus is exposed but not part of Next. Start starts only
 * the filters in _filters, which holds just the lowpass. The chorus is started separately by
 * StartChannelFilters.
 */
using System.Collections.Generic;

namespace SequencerAndroid
{
	public class FilterChain
	{
		private double _output;

		FilterState _filterState;
		ChorusFilter _chorusFilter;
		DistortionFilter _distortionFilter;
		ResonantLowpassFilter _lowpassFilter;

		List<Filter> _filters;

		public ChorusFilter ChorusFilter { get { return _chorusFilter; } set { _chorusFilter = value; } }
		public DistortionFilter DistortionFilter { get { return _distortionFilter; } set { _distortionFilter = value; } }
		public ResonantLowpassFilter LowpassFilter { get { return _lowpassFilter; } set { _lowpassFilter = value; } }
		
		public FilterChain()
		{
			_lowpassFilter = new ResonantLowpassFilter();
			_lowpassFilter.Cutoff = 100.0;
			_lowpassFilter.Resonance = 0.0;
			_distortionFilter = new DistortionFilter();
			// SetThreshold accepts only values above 0, so 0.0 leaves the filter inactive.
			_distortionFilter.Threshold = 0.0;	// distortion stays off until enabled explicitly
			_chorusFilter = new ChorusFilter();

			_filters = new List<Filter>();

			_filterState = new FilterState();
			
			_filters.Add(_lowpassFilter);
		}

		public double Next(double input)
		{
			return _lowpassFilter.Next(_distortionFilter.Next(input));
		}

		public void Start()
		{
			for (int i = 0; i < _filters.Count; i++)
			{
				_filters[i].Start();
			}
		}

		public void StartChannelFilters()
		{
			int chorusCount = 5;
			int savedChorusCount = _chorusFilter.ChorusCount;
			// The setter runs before Start and again after it, so restoring a saved count of zero
			// turns the chorus inactive again, overriding the flag that Start set.
			_chorusFilter.ChorusCount = chorusCount;
			_chorusFilter.Start();
			_chorusFilter.ChorusCount = savedChorusCount;
		}
	}
}
