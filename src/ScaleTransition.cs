using System.Linq;

namespace SequencerAndroid
{
     /// <summary>
     /// Grows the scale from 1 to a peak and back, in a fixed number of Increment calls. For
     /// example, maxScale 1.5 with 10 steps moves 0.1 per step: up to 1.5 after 5 steps, then back
     /// down to 1.0 after 10.
     /// </summary>
     public class ScaleTransition
    {
        private int _stepCount;

        private int _steps;
        private float _maxScale;
        private float _scale;

        private float _scaleStepSize;


        public bool Complete
        {
            get { return GetComplete(); }
        }

        public float Scale
        {
            get { return _scale; }
        }

        public ScaleTransition(float maxScale, int steps)
        {
            // the value we go up and down too
            _maxScale = maxScale;

            // stepcount
            _steps = steps;

            // scale
            _scale = 1;

            // scale change per step
            _scaleStepSize = (_maxScale - 1) / (_steps / 2f);

        }
        private bool GetComplete()
        {
            // if we hit the steps intended complete this transition
            if (_stepCount >= _steps)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset the transition if it has already played..Re-intated it
        /// </summary>
        public void Reset()
        {
            _stepCount = 0;
            _scale = 1;
        }

        /// <summary>
        /// Increment the step count and increase or decrease the scale accordingly..differs if we have hit the halfway
        /// mark and should decrease from then on
        /// </summary>
        public void Increment()
        {
            if (_stepCount < _steps)
            {
                // Integer division sets the turning point.
                if (_stepCount < _steps / 2)
                {
                    _scale += _scaleStepSize;
                }
                else
                {
                    _scale -= _scaleStepSize;
                }

                _stepCount += 1;
            }
            else
            {
                // reset the scale to 1
                _scale = 1;
            }
        }
    }
}
