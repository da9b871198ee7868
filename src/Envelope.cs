/*
 * Builds an attack-decay-sustain-release amplitude envelope for a gated note. Times are set in
 * milliseconds and kept as ticks, 10000 per millisecond, at a fixed 44100 Hz rate. SetBlockTime
 * places the envelope at a sample index and works out the phase, the current level and a
 * per-sample slope. GetNextAmplitude then walks that straight line one sample per call, so
 * SetBlockTime must run first and again whenever the index jumps. GetAmplitude is a separate
 * lookup by tick time that keeps no state, and Gain scales every level and slope.
 */
namespace SequencerAndroid
{
    public class Envelope
    {
        public const int TICKS_PER_MILLISECOND = 10000;
        /// <summary>
        /// Lowest attack in milliseconds; SetAttack clamps to it so _attackTicks is never zero when
        /// divided by.
        /// </summary>
        public const int MIN_ATTACK = 1;

        private int _attack;
        private int _decay;
        private int _gateTime;
        private int _release;
        private long _attackTicks;
        private long _decayTicks;
        private long _gateTimeTicks;
        private long _releaseTicks;
        private double _actualAttackTicks;
        private double _actualDecayTicks;
        private double _actualSustain;
        private double _attackStepSize;
        private double _amplitude;
        private double _decayStepSize;
        private double _gain;
        private double _sampleRate;
        private double _stepSize;
        private double _sustain;
        private double _ticksPerSample;
        private double _time;

        /// <summary>
        /// In Milliseconds
        /// </summary>
        public int Attack
        {
            get { return _attack; }
            set { SetAttack(value); }
        }

        /// <summary>
        /// In Milliseconds
        /// </summary>
        public int Decay
        {
            get { return _decay; }
            set { SetDecay(value); }
        }

        /// <summary>
        /// In Milliseconds
        /// </summary>
        public int Release
        {
            get { return _release; }
            set { SetRelease(value); }
        }

        /// <summary>
        /// In Milliseconds.
        /// </summary>
        public int GateTime
        {
            get { return _gateTime; }
            set { SetGateTime(value); }
        }

        public int Duration
        {
            get { return GetDuration(); }
        }

        public double Sustain
        {
            get { return _sustain; }
            set { _sustain = value; }
        }

        public double Gain 
        {
            get { return _gain; }
            set { _gain = value; }
        }

        /// <summary>
        /// Constructs an envelope.
        /// </summary>
        public Envelope()
        {
            Attack = 200;
            Decay = 150;
            Release = 200;
            GateTime = 600;
            _amplitude = 0.0;
            _sustain = 0.7;
            _gain = 0.5;
            _sampleRate = 44100.0;
            // Milliseconds per sample, 1 / 44.1 ≈ 0.02268; times 10000 this gives about 226.76
            // ticks per sample, the unit every slope is built from.
            double ticksPerMillisecond = 1 / (_sampleRate / 1000);
            _ticksPerSample = ticksPerMillisecond * TICKS_PER_MILLISECOND;
            // Relies on Attack being set above: a 200 ms attack is 2,000,000 ticks, giving about
            // 0.000113, one 8820th of full scale per sample. SetBlockTime replaces this value.
            _stepSize = _ticksPerSample / _attackTicks;
        }

        private int GetDuration()
        {
            return _gateTime + _release;
        }

        private void SetAttack(int value)
        {
            if (value < MIN_ATTACK)
            {
                _attack = MIN_ATTACK;
            }
            else
            {
                _attack = value;
            }
            _attackTicks = _attack * TICKS_PER_MILLISECOND;
        }

        private void SetDecay(int value)
        {
            _decay = value;
            _decayTicks = _decay * TICKS_PER_MILLISECOND;
        }

        private void SetRelease(int value)
        {
            _release = value;
            _releaseTicks = _release * TICKS_PER_MILLISECOND;
        }

        private void SetGateTime(int value)
        {
            _gateTime = value;
            _gateTimeTicks = _gateTime * TICKS_PER_MILLISECOND;
        }

        /// <summary>
        /// AudioCache.ReadBlock calls this at a block's start and every 441 samples, resetting
        /// _amplitude to the exact value for that index. For example, index 4410 is about 1,000,000
        /// ticks, which is 100 ms.
        /// </summary>
        public void SetBlockTime(int sampleIndex)
        {
            _time = sampleIndex * _ticksPerSample;

            if (_time < _gateTimeTicks)
            {
                if (_time < _attackTicks)
                {
                    _stepSize = _ticksPerSample / _attackTicks;
                    // Attack rises linearly from 0 to 1; at index 4410 with a 200 ms attack the
                    // level is 0.5 × 4410 × 0.000113 ≈ 0.25, half of Gain.
                    _amplitude = _gain * sampleIndex * _stepSize;
                }
                else if (_time < _attackTicks + _decayTicks)
                {
                    // Decay falls from 1 to Sustain; with Sustain 0.7 and 150 ms (6615 samples),
                    // each sample drops about 0.3 / 6615.
                    _stepSize = _ticksPerSample / _decayTicks * (-1 * (1 - _sustain));
                    _amplitude = _gain * (1 + ((_time - _attackTicks) / _ticksPerSample) * _stepSize);
                }
                else
                {
                    _stepSize = 0;
                    _amplitude = _gain * _sustain;
                }
            }
            else if (_time <= _gateTimeTicks + _releaseTicks)
            {
                // Release starts from the level actually reached when the gate closed, which is
                // Sustain only if decay had finished.
                _actualSustain = 0;

                if (_gateTimeTicks >= _attackTicks + _decayTicks)
                {
                    _actualSustain = _sustain;
                }
                else if (_gateTimeTicks > _attackTicks)
                {
                    // Gate closes during decay, so the level is the decay line at the gate: 1 −
                    // 0.3 × 50 / 150 = 0.9 for a 250 ms gate, 200 ms attack and 150 ms decay.
                    _decayStepSize = _ticksPerSample / _decayTicks * (-1 * (1 - _sustain));
                    _actualDecayTicks = _gateTimeTicks - _attackTicks;
                    _actualSustain = 1 + _decayStepSize * (_actualDecayTicks / _ticksPerSample);  
                }
                else
                {
                    // Gate closes during attack, so the level is gate over attack: 0.5 for a 100
                    // ms gate and a 200 ms attack.
                    _attackStepSize = _ticksPerSample / _attackTicks;
                    _actualAttackTicks = _gateTimeTicks;
                    _actualSustain = _attackStepSize * (_actualAttackTicks / _ticksPerSample);
                }

                // Falls from that level to zero over the release time.
                _stepSize = _ticksPerSample / _releaseTicks * -(_actualSustain);
                _amplitude = _gain * (_actualSustain + ((_time - _gateTimeTicks) / _ticksPerSample) * _stepSize);
            }
            else
            {
                _stepSize = 0;
                _amplitude = 0.0;
            }
            // Levels above already include Gain but the slopes were built at unit scale, so they
            // are scaled here before GetNextAmplitude uses them.
            _stepSize *= _gain;
        }

        public double GetNextAmplitude()
        {
            // The slope is added before returning, so the first call after SetBlockTime yields the
            // level one sample past the index it was given.
            _amplitude += _stepSize;
            return _amplitude;
        }

        /// <summary>
        /// Uses the same phases by tick time, but with inclusive attack and decay bounds and a
        /// release that starts from Sustain.
        /// </summary>
        public double GetAmplitude(long time)
        {
            if (time < _gateTimeTicks)
            {
                if (time <= _attackTicks)
                {
                    return _gain * (1 - ((double)(_attackTicks - time) / _attackTicks));
                }
                else if (time <= _attackTicks + _decayTicks)
                {
                    return _gain * (1 - ((double)(time - _attackTicks) / _decayTicks) * (1 - _sustain));
                }
                else
                {
                    return _gain * _sustain;
                }
            }
            else if (time <= _gateTimeTicks + _releaseTicks)
            {
                return _gain * (_sustain * ((double)(_gateTimeTicks + _releaseTicks - time) / _releaseTicks));
            }
            else
            {
                return 0.0;
            }
        }

        public Envelope Copy()
        {
            // Goes through the property setters so the tick values are recomputed; running level,
            // slope and time start fresh until the next SetBlockTime.
            return new Envelope()
            {
                Attack = this.Attack,
                Decay = this.Decay,
                GateTime = this.GateTime,
                Release = this.Release,
                Sustain = this.Sustain,
                Gain = this.Gain
            };
        }
    }
}
