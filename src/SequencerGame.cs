using Microsoft.Xna.Framework;

namespace SequencerAndroid
{
    public class SequencerGame : Game
    {
        public void QueuePlay()
        {
        }
    }
}
