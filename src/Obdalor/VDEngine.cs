/*
 * To be used as the core for the game loop.
 * PeekMessage() is provided so that when no other events take over the application, it acts as a road for the frame to be rendered.
 * Once a frame is rendered, application will return to its default state, and routes off to what the event wanted to do.
 */

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;
using Microsoft.DirectX.DirectSound;
using Obdalor.DirectX;
using Obdalor.Game;
using Obdalor.Utility;

namespace Obdalor
{
    /// <summary>
    /// Main form and game loop: owns the subsystems, builds them in order and drives one frame per
    /// pass while the message queue is empty.
    /// </summary>
    public class VDEngine : Form
    {

        #region Member Variables
        private VDDisplaySettings _userDisplaySettings;
        private VDPlayer _player;
        private VDGraphics _graphics;
        private VDTimer _timer;
        private VDInput _input;
        private VDAudio _audio;
        private GameStates _gameState;
        #endregion

        #region Member Objects

        /// <summary>
        /// Only used to test whether a message is waiting; a flags value of 0 leaves the message in
        /// the queue for Windows Forms to handle.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        [SuppressUnmanagedCodeSecurity]
        static extern bool PeekMessage(out ThePeekMessage msg, IntPtr hWnd, uint messageFilterMin, uint messageFilterMax, uint flags);
        
        #endregion

        #region Constructors
        /// <summary>
        /// The window must exist before Direct3D, input and audio, since each is bound to this
        /// form.
        /// </summary>
        public VDEngine()
        {
           
            System.Console.WriteLine("Loading player's settings...");
            _userDisplaySettings = new VDDisplaySettings();
            System.Console.WriteLine("Loading player...");
            _player = new VDPlayer();
            System.Console.WriteLine("Loading timer...");
            _timer = new VDTimer();
            _timer.Start();
            System.Console.WriteLine("Loading the window...");
            this.InitializeWindow();
            System.Console.WriteLine("Loading Direct3D...");
            _graphics = new VDGraphics(this,_userDisplaySettings,_player,_timer);
            System.Console.WriteLine("Loading input devices...");
            _input = new VDInput(this);
            System.Console.WriteLine("Loading music and sounds...");
            _audio = new VDAudio(this);
            _gameState = GameStates.Game;
        }
        #endregion

        #region Helper Code

        #region Window Functions
        private void InitializeWindow()
        {
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.Black;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Awww shit";
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // Hides and shows again so the border and size changes take effect before the device
            // is made for this client size.
            this.WindowedMode();
        }
        
        private void FullScreenMode()
        {
            this.Hide();
            this.TopMost = true;
            // Uses the whole primary screen, ignoring the configured window size.
            this.ClientSize = Screen.PrimaryScreen.Bounds.Size;
            this.FormBorderStyle = FormBorderStyle.None;
            this.CenterToScreen();
            Cursor.Hide();
            this.Show();
        }

        private void WindowedMode()
        {
            this.Hide();
            this.ClientSize = _userDisplaySettings.WindowSize;
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.TopMost = false;
            this.Show();
        }
        private void ChangeWindowSettings()
        {
            if (_userDisplaySettings.FullScreen)
            {
                this.FullScreenMode();
            }
            else
            {
                this.WindowedMode();
            }
        }
        #endregion


        #region Event Listener
        // OnApplicationIdle: This can be seen as the idle loop by replacing the old loop.
        //                    PeekMessage returns true if there is a message waiting to be processed.
        //                    msg parameter is a structure which contains information about the message.
        //                    Default values are set, 0, 0, 0.
        //                    Rest of the parameter default values set to 0.
        //                    While PeekMessage is false, GameLoop is called, which renders a new frame.
        //                    This will loop until a message is waiting to be processed.
        #region Listeners
        void OnApplicationIdle(object sender, EventArgs eventArguments)
        {
            // Frames run only while this form is active and focused; otherwise the idle handler
            // returns and no frames render until the next idle event.
            if (Form.ActiveForm != this || !this.Focused)
                return;

            ThePeekMessage peekMessage;
            // Keeps rendering until a message arrives, then returns so Application.Run can
            // dispatch it and raise Idle again.
            while (!PeekMessage(out peekMessage, IntPtr.Zero, 0, 0, 0))
            {
                this.GameLoop();
            }

        }
        #endregion
        #endregion

        #region GameLoop and HandleInput
        // GameLoop: Handler class where the frame will be rendered.
        #region GameLoop
        void GameLoop()
        {
            // The frame's elapsed time is read once; HandleInput gets it in seconds.
            double elapsedMilliseconds = _timer.ElapsedMilliseconds();
            _timer.UpdateFramesPerSecond(30.0f);

            // On device loss every subsystem is shut down, not only graphics; they must be rebuilt
            // together when DeviceReset is set.
            if (_graphics.DeviceLost)
            {
                _audio.Shutdown();
                _input.Shutdown();
                _graphics.Shutdown();
            }
            
            if (_graphics.DeviceReset)
            {
                // Replacing the objects creates new input and sound devices bound to this form and
                // restarts the music from the beginning.
                _graphics = new VDGraphics(this, _userDisplaySettings, _player, _timer);
                _input = new VDInput(this);
                _audio = new VDAudio(this);
            }
            
            _input.UpdateKeyboard();
            _input.UpdateMouse();
            switch (_gameState)
            {
                case GameStates.Game:
                    this.HandleInput(elapsedMilliseconds / 1000);
                    _audio.SoundEffectManagement();
                    break;
            }
            // After Escape the subsystems are already shut down, so rendering must be skipped for
            // this frame.
            if (_gameState == GameStates.Exit)
            {
                return;
            }
            _graphics.CalculateNewWorldView();
            _graphics.Render();
        }
        #endregion
        // HandleInput: Checks for event listeners.  This is basically the last step before rendering.
        #region HandleInput
        void HandleInput(double elapsedSeconds)
        {
            if (_input.KeyHeldDown(Key.W))
            {
                _player.Move(VDPlayer.Movement.Forward, elapsedSeconds);
            }
            if (_input.KeyHeldDown(Key.S))
            {
                _player.Move(VDPlayer.Movement.Backward, elapsedSeconds);
            }
            if (_input.KeyHeldDown(Key.A))
            {
                _player.Move(VDPlayer.Movement.StrafeLeft, elapsedSeconds);
            }
            if (_input.KeyHeldDown(Key.D))
            {
                _player.Move(VDPlayer.Movement.StrafeRight, elapsedSeconds);
            }
            // Only one mouse direction per frame reaches the player; VDInput picks vertical motion
            // ahead of horizontal.
            switch (_input.MouseMoved)
            {
                case VDGraphics.MouseLook.Stasis:
                    break;
                case VDGraphics.MouseLook.Up:
                    _player.UpdateDirection(VDGraphics.MouseLook.Up, _input.MouseSpeed);
                    break;
                case VDGraphics.MouseLook.Down:
                    _player.UpdateDirection(VDGraphics.MouseLook.Down, _input.MouseSpeed);
                    break;
                case VDGraphics.MouseLook.Left:
                    _player.UpdateDirection(VDGraphics.MouseLook.Left, _input.MouseSpeed);
                    break;
                case VDGraphics.MouseLook.Right:
                    _player.UpdateDirection(VDGraphics.MouseLook.Right, _input.MouseSpeed);
                    break;
            }
            // Held, not newly pressed, so a clone starts every frame while F is down.
            if (_input.KeyHeldDown(Key.F))
            {
                _audio.PlaySoundEffect();
            }
            // Order matters: the state is set first so GameLoop skips rendering on shut-down
            // devices before Application.Exit ends the loop.
            if (_input.KeyHeldDown(Key.Escape))
            {
                _gameState = GameStates.Exit;
                _audio.Shutdown();
                _input.Shutdown();
                _graphics.Shutdown();
                Application.Exit();
            }
        }
        #endregion
        #endregion

        #endregion

        #region Game State

        public enum GameStates
        {
            Menu,
            Game,
            Exit
        };

        #endregion

        #region Point of Entry
        // The obligatory main routine
        [STAThread]
        static void Main()
        {
            VDEngine game = new VDEngine();
            Console.WriteLine("\nLoading successful.  Proceeding to Game Loop.");
            // The idle handler is attached before Run so the first idle event after the form shows
            // starts the loop.
            Application.Idle += new EventHandler(game.OnApplicationIdle);
            Application.Run(game);
        }
        #endregion

        /// <summary>
        /// Internal Objects
        /// Needed for DLLImport Call.
        /// Win32 API call: http://msdn2.microsoft.com/en-us/library/ms644943.aspx
        /// </summary>

        #region Internal Objects
        //http://msdn2.microsoft.com/en-us/library/ms644943.aspx
        struct ThePeekMessage
        {
            public IntPtr handleWindow;
            public Message message;
            public IntPtr wParameter;
            public IntPtr lParameter;
            public uint time;
            public Point point;
        }
        #endregion

    } // end of class


} // end of namespace
