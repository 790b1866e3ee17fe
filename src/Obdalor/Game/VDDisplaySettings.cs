/*
 * Holds the display choices the engine reads when it sets up its window: a full-screen flag and a
 * window size, defaulting to windowed at 1024 by 768. Both can be changed through the properties.
 */
using System.Drawing;

namespace Obdalor.Game
{
    public class VDDisplaySettings
    {
        #region Member Variables
        private bool _fullScreen;
        private Size _windowSize;
        #endregion

        #region Constructors
        public VDDisplaySettings()
        {
            _fullScreen = false;
            _windowSize = new Size(1024, 768);
        }
        #endregion

        #region Properties
        public bool FullScreen
        {
            get { return _fullScreen; }
            set { _fullScreen = value; }
        }
        public Size WindowSize
        {
            get { return _windowSize; }
            set { _windowSize = value; }
        }
        #endregion
    }
}
