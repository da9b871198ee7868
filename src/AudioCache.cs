using System;
using System.Collections.Generic;
using System.Linq;

namespace SequencerAndroid
{
    /// <summary>
    /// Members for representing a byte array for a posiiton in a stream.
    /// </summary>
    public class AudioCache
    {
        /// <summary>
        /// Fixed capacity of the sample array; requested lengths are capped to it.
        /// </summary>
        private const int MAX_CACHE_LENGTH = 110250;

        /// <summary>
        /// Block the cache from being appended to.
        /// </summary>
        private bool _blockCache;

        /// <summary>
        /// Is the cache cleared?
        /// </summary>
        private bool _cleared;

        /// <summary>
        /// Set by parent to tell the cache to set its cache complete.
        /// </summary>
        private bool _cacheInvalidated;

        /// <summary>
        /// Allocate a cache length which should be determined by the step size since
        /// stepping would be a common use.
        /// </summary>
        private int _cacheLength;

        /// <summary>
        /// Provides a range of values the cache has been set (appended).
        /// </summary>
        private CacheRange _range;

        /// <summary>
        /// Reference to the audio data contained in this byte array.
        /// </summary>
        private float[] _audioData;

        /// <summary>
        /// Is the cache invalidated?
        /// </summary>
        public bool CacheInvalidated
        {
            get { return _cacheInvalidated; }
        }

        /// <summary>
        /// Is the cache cleared?
        /// </summary>
        public bool Cleared
        {
            get { return _cleared; }
        }

        /// <summary>
        /// is the cache complete?
        /// </summary>
        public bool Complete
        {
            get { return GetComplete(); }
        }

        public int CacheLength
        {
            get { return _cacheLength; }
        }

        /// <summary>
        /// Reference to the audio data contained in this byte array.
        /// </summary>
        public float[] AudioData
        {
            get { return _audioData; }
            set { _audioData = value; }
        }

        /// <summary>
        /// Constructs an empty, cleared, uninitialized audio cache. 
        /// </summary>
        public AudioCache()
        {
            // The default constructor leaves the range unset, so Initialize must run before
            // BlockCache, Clear, SetCacheLength or ReadBlock.
            _cleared = true;
            _audioData = new float[MAX_CACHE_LENGTH];
        }

        public void Initialize(int min, int max)
        {
            _range = new CacheRange(min, max);
            // Min and max are inclusive, so 0..4409 gives a length of 4410.
            _cacheLength = max - min + 1;
            _cleared = false;
        }

        /// <summary>
        /// Construct this cache with a starting pointer.
        /// </summary>
        /// <param name="start"></param>
        public AudioCache(int min, int max)
        {
            _range = new CacheRange(min, max);
            _cacheLength = max - min + 1;
            _audioData = new float[MAX_CACHE_LENGTH];
            _cleared = false;
        }

        public void Invalidate()
        {
            _cacheInvalidated = true;
        }

        public void BlockCache(bool block)
        {
            _blockCache = block;
            _range.BlockCache(block);
        }

        public void SetCacheLength(int cacheLength)
        {
            // Caps the length at the allocated array size.
            if (cacheLength > _audioData.Length)
            {
                _cacheLength = _audioData.Length;
            }
            else
            {
                _cacheLength = cacheLength;
            }

            // Rebuilding the range drops every appended span and resets completeness.
            _range = new CacheRange(_range.Min, _range.Min + _cacheLength - 1);
            // The only place where an invalidation is cleared.
            _cacheInvalidated = false;
        }

        public void Clear()
        {
            // Forgets the appended spans but leaves the audio data as it is.
            _range.Clear();
        }

        public bool Contains(int start, int end)
        {
            if (_range == null)
            {
                return false;
            }
            else
            {
                return _range.Contains(start, end);
            }
        }

        public bool GetComplete()
        {
            if (_range == null)
            {
                return false;
            }
            else if (_cleared)
            {
                return false;
            }
            else
            {
                return _range.Complete;
            }
        }

        public void ReadBlock(int sampleIndex, int blockEnd, Channel channel)
        {
            // Trims the block so writes stay within the cache length.
            if (blockEnd >= _cacheLength)
            {
                blockEnd = _cacheLength - 1;
            }

            // This allows shorter steps at high positive and negative pitches to sound better, avoids zero out issue.
            channel.Synthesizer.Envelope.SetBlockTime(sampleIndex);

            for (int i = sampleIndex; i <= blockEnd; i++)
            {
                // Resyncs the envelope every 441 samples, which is 10 ms at 44100 Hz, so the block
                // does not drift from the time-based curve.
                if (i % 441 == 0)
                {
                    channel.Synthesizer.Envelope.SetBlockTime(i);
                }
                // Reads the synthesizer and filter in sample order, so blocks must be read
                // sequentially.
                _audioData[i] = (float)channel.FilterChain.Next(channel.Synthesizer.ReadNext());
            }

            // Records the trimmed span; the range may decline to keep it.
            _range.Append(sampleIndex, blockEnd);
        }
    }

    public class RangeItem : IComparable<RangeItem>
    {
        public int Start { get; set; }

        public int End { get; set; }

        public RangeItem(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Orders by start, then by end.
        /// </summary>
        public int CompareTo(RangeItem other)
        {
            if (this.Start < other.Start)
            {
                return -1;
            }
            else if (this.Start == other.Start)
            {
                if (this.End < other.End)
                {
                    return -1;
                }
                else if (this.End == other.End)
                {
                    return 0;
                }
                return 1;
            }
            return 1;
        }

        /// <summary>
        /// Checks to see if this range can join another.
        /// </summary>
        /// <param name="other"></param>
        public bool CanJoin(RangeItem other)
        {
            bool joins = false;
            // True when the other range starts inside this one.
            if (Start <= other.Start && End >= other.Start)
            {
                joins = true;
            }
            else if (Start <= other.End && End >= other.End)
            {
                joins = true;
            }
            else if (Start <= other.Start && End == other.Start - 1)
            {
                joins = true;
            }
            else if (Start == other.End + 1 && End > other.End)
            {
                joins = true;
            }
            return joins;
        }


        /// <summary>
        /// Returns null when the ranges cannot join, so callers must check.
        /// </summary>
        public RangeItem Join(RangeItem other)
        {
            RangeItem newRange = null;

            if (CanJoin(other))
            {
                int start = Start < other.Start ? Start : other.Start;
                int end = End > other.End ? End : other.End;
                newRange = new RangeItem(start, end);
            }
            return newRange;
        }
    }

    /// <summary>
    /// Provides a range of values the cache has been set (appended).
    /// </summary>
    public class CacheRange
    {
        private bool _blockCache;
        private bool _contains;
        private bool _complete;
        private bool _firstAppend;
        private int _length;
        private int _max;
        private int _min;
        private List<RangeItem> _ranges;

        public int Max
        {
            get { return _max; }
        }

        public int Min
        {
            get { return _min; }
        }

        public bool Complete
        {
            get { return _complete; }
        }

        /// <summary>
        /// Constructs a range item for working with a cached data byte array.  The min and 
        /// max are constant based on the byte array being worked with.  New ranges are then added 
        /// based on the min/max and whether or not it is cache.
        /// </summary>
        public CacheRange(int min, int max)
        {
            _complete = false;
            _min = min;
            _max = max;
            _length = _max - _min + 1;
            _ranges = new List<RangeItem>();
            _firstAppend = true;
        }

        /// <summary>
        /// Appends a range then combines the ranges so overlaps are eliminated.  If a range
        /// bridges the min and max values, the cache is set to complete.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void Append(int start, int end)
        {
            if (!_complete)
            { 
                // Create the new range for processing.
                var newRange = new RangeItem(start, end);
                // Spans that were merged are collected and removed after the loop, so the list is
                // not changed while it is read.
                var joinedRanges = new List<RangeItem>();

                for (int i = 0; i < _ranges.Count; i++)
                {
                    var range = _ranges[i];

                    if (newRange.CanJoin(range))
                    {
                        var joinedRange = newRange.Join(range);

                        if (joinedRange != null)
                        {
                            newRange = joinedRange;
                            joinedRanges.Add(range);
                        }
                    }
                }

                foreach (var range in joinedRanges)
                {
                    _ranges.Remove(range);
                }

                // A first append that starts at zero clears the first-append flag before the check
                // below.
                if (_firstAppend && start == 0)
                {
                    // This ensures the first step or one that coincides with a start of zero will not cache this first range.
                    _firstAppend = false;
                }

                // This ensures never caching first block.  
                if (_firstAppend)
                {
                    _firstAppend = false;
                }
                else if (!_blockCache)
                {
                    _ranges.Add(newRange);
                }

                // Determine if the cache is complete.
               if (_ranges.Count == 1 
                    && _ranges[0].Start <= _min
                    && _ranges[0].End >= _max)
               {
                   _complete = true;
               }
            }
        }

        /// <summary>
        /// Blocks the range from being appended to.
        /// </summary>
        public void BlockCache(bool block)
        {
            _blockCache = block;
        }

        /// <summary>
        /// Clears the ranges.
        /// </summary>
        public void Clear()
        {
            _ranges = new List<RangeItem>();
            _complete = false;
            _firstAppend = true;
        }


        public bool Contains(int start, int end)
        {
            // When complete, any query returns true, even one outside min and max.
            _contains = false;

            if (_complete)
            {
                _contains = true;
            }
            else
            {
                foreach (RangeItem range in _ranges)
                {
                    // A query must fit wholly inside one stored span; spans that only touch end to
                    // end do not combine here.
                    if (start >= range.Start && end <= range.End)
                    {
                        _contains = true;
                        break;
                    }
                }
            }
            return _contains;
        }
    }
}
