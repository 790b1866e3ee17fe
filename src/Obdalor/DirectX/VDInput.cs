/*
 * Polls a DirectInput keyboard and mouse and turns their raw state into per-key flags and a single
 * mouse-look direction with a speed. The constructor creates and acquires both devices.
 * UpdateKeyboard and UpdateMouse must then run once per frame before KeyActivated, KeyHeldDown,
 * MouseMoved or MouseSpeed are read, because those only return what the last update stored. When a
 * device read throws InputException, the device is reacquired and the stored state stays as it
 * was. Shutdown unacquires and releases both devices.
 */
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;

namespace Obdalor.DirectX
{
    public class VDInput
    {
        #region Member Variables
        private Device _keyboardDevice;
        /// <summary>
        /// True only for keys that are down in this update but were not down in the previous one.
        /// It is indexed by the Key value cast to int, so its 256 entries cover every key code.
        /// </summary>
        private bool[] _keysActivated; 
        /// <summary>
        /// Holds the keys that were down as of the last update; the next poll compares against it
        /// to find new presses.
        /// </summary>
        private bool[] _keysHeldDown;

        private Device _mouseDevice;
        private int _previousMouseStateX;
        private int _previousMouseStateY;
        private VDGraphics.MouseLook _mouseMoved;
        private int _mouseSpeed;

        #endregion
        #region Constructors
        public VDInput(Control parent)
        {
            _keysActivated = new bool[256];
            _keysHeldDown = new bool[256];
            _previousMouseStateX = 0;
            _previousMouseStateY = 0;
            _mouseMoved = VDGraphics.MouseLook.Stasis;
            _mouseSpeed = 0;
            _keyboardDevice = new Device(SystemGuid.Keyboard);
            _mouseDevice = new Device(SystemGuid.Mouse);
            _keyboardDevice.SetDataFormat(DeviceDataFormat.Keyboard);
            _mouseDevice.SetDataFormat(DeviceDataFormat.Mouse);
            // Background with NonExclusive lets input be read while the window lacks focus, and
            // lets other applications share the device.
            _keyboardDevice.SetCooperativeLevel(parent, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
            _mouseDevice.SetCooperativeLevel(parent, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
            // A failed acquire is ignored here; the update methods reacquire the device when a
            // later read throws InputException.
            try
            {
                _keyboardDevice.Acquire();
                _mouseDevice.Acquire();
            }
            catch (InputException)
            {
            }
        }
        #endregion
        #region Properties
        public bool KeyActivated(Key key)
        {
            return _keysActivated[(int)key];
        }
        public bool KeyHeldDown(Key key)
        {
            return _keysHeldDown[(int)key];
        }
        
        public VDGraphics.MouseLook MouseMoved
        {
            get { return _mouseMoved; }
        }
        public int MouseSpeed
        {
            get { return _mouseSpeed; }
        }
        #endregion

        #region Functions
        public void UpdateKeyboard()
        {
            try
            {
                Key[] keysPressed = _keyboardDevice.GetPressedKeys();
                int keysCount = 0;
                // Activated flags are cleared and recomputed before the held flags are
                // overwritten, because detection needs the previous frame's held state. Example:
                // if W is down on two updates in a row, activated is true and then false, while
                // held is true both times.
                for (keysCount = 0; keysCount < _keysActivated.Length; keysCount++)
                {
                    _keysActivated[keysCount] = false;
                }
                Key key;
                for (keysCount = 0; keysCount < keysPressed.Length; keysCount++)
                {
                    key = keysPressed[keysCount];
                    if (!_keysHeldDown[(int)key])
                    {
                        _keysActivated[(int)key] = true;
                    }
                }
                for (keysCount = 0; keysCount < _keysHeldDown.Length; keysCount++)
                {
                    _keysHeldDown[keysCount] = false;
                }
                for (keysCount = 0; keysCount < keysPressed.Length; keysCount++)
                {
                    key = keysPressed[keysCount];
                    _keysHeldDown[(int)key] = true;
                }
            }
            catch (InputException)
            {
                _keyboardDevice.Acquire();
            }
        }
        public void UpdateMouse()
        {
            // Both previous values are zeroed before every poll, so the branches below classify
            // each reading purely by the sign of the reported Y and X.
            _previousMouseStateX = 0;
            _previousMouseStateY = 0;
            try
            {
                _mouseDevice.Poll();
                MouseState mouseState = _mouseDevice.CurrentMouseState;
                // Vertical movement is checked first, so a diagonal reading reports only Up or
                // Down. MouseSpeed keeps the sign, so a Y of -4 gives Down with a speed of -4.
                if (mouseState.Y > _previousMouseStateY)
                {
                    _mouseMoved = VDGraphics.MouseLook.Up;
                    _mouseSpeed = mouseState.Y - _previousMouseStateY;
                }
                else if (mouseState.Y < _previousMouseStateY)
                {
                    _mouseMoved = VDGraphics.MouseLook.Down;
                    _mouseSpeed = mouseState.Y - _previousMouseStateY;
                }
                else if (mouseState.X < _previousMouseStateX)
                {
                    _mouseMoved = VDGraphics.MouseLook.Left;
                    _mouseSpeed = mouseState.X - _previousMouseStateX;
                }
                else if (mouseState.X > _previousMouseStateX)
                {
                    _mouseMoved = VDGraphics.MouseLook.Right;
                    _mouseSpeed = mouseState.X - _previousMouseStateX;
                }
                else
                {
                    _mouseMoved = VDGraphics.MouseLook.Stasis;
                    _mouseSpeed = 0;
                }
            }
            catch (InputException)
            {
                _mouseDevice.Acquire();
            }
        }
        public void Shutdown()
        {
            if (_keyboardDevice != null)
            {
                // Each device is unacquired before it is disposed and then nulled, so calling
                // Shutdown again skips it.
                _keyboardDevice.Unacquire();
                _keyboardDevice.Dispose();
                _keyboardDevice = null;
            }
            if (_mouseDevice != null)
            {
                _mouseDevice.Unacquire();
                _mouseDevice.Dispose();
                _mouseDevice = null;
            }
        }
        #endregion
    }
}
