using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace VDEngine.DirectX
{
    /// <summary>
    /// Owns the Direct3D device for the engine window: picks adapter options, creates the device
    /// and camera, draws each frame and tracks whether the device was lost or reset.
    /// </summary>
    public class VDGraphics
    {
        /// <summary>
        /// Directions the mouse can push the view; Stasis means no movement.
        /// </summary>
        public enum MouseLook { Stasis, Up, Down, Left, Right };

        #region Member Variables

        private VDEngine _engine;
        private int _adapter;
        private Format _displayFormat;
        private CreateFlags _behaviorFlags;
        private PresentParameters _presentationParameters;
        private Device _device;
        private bool _deviceLost;
        private bool _deviceReset;
        private Material _material;
        private Vector3 _worldTransformation;

        private VDTexture _testTexture;
        private Microsoft.DirectX.Direct3D.Font _font;
        private Texture _testSpriteTexture;

        #endregion

        /// <summary>
        /// The order is required: options feed the presentation parameters, both are needed to
        /// create the device, and the camera, textures and font all need the device.
        /// </summary>
        public VDGraphics(VDEngine engine)
        {
            // engine manages the display settings
            _engine = engine;

            // Starts at the origin until CalculateNewWorldView runs.
            _worldTransformation = new Vector3( 0.0f, 0.0f, 0.0f );

            // locates video card to make sure we have all of the options we need
            // such as stencil and depth buffers
            DetermineOptions();

            // setup the specific information for the video card
            InitializePresentationParameters();

            // construct the device using the presentation parameters
            InitializeDevice();

            // position the camera in the world
            InitializeCamera();

            // load the sprite texture used by the particle system
            _testSpriteTexture = TextureLoader.FromFile( _device, "../../../sprite.bmp" );

            // The test surface is sized with the same aspect ratio as the projection in
            // InitializeCamera, so it is not stretched.
            _testTexture = new VDTexture( _device, _engine.DisplaySettings.AspectRatio );

            System.Drawing.Font tempFont = new System.Drawing.Font( "Arial", 12.0f, System.Drawing.FontStyle.Regular );
            _font = new Microsoft.DirectX.Direct3D.Font( _device, tempFont );
            tempFont.Dispose();
        }

        /// <summary>
        /// Uses the default adapter only. The back buffer takes the current desktop format, so
        /// windowed mode matches the display.
        /// </summary>
        private void DetermineOptions()
        {
            // store adapter
            _adapter = Manager.Adapters.Default.Adapter;

            // find default caps
            Caps deviceCaps = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps( _adapter,
                DeviceType.Hardware );
            
            // check for hardware transform/light, if cannot then use software
            if ( deviceCaps.DeviceCaps.SupportsHardwareTransformAndLight )
            {
                // use hardware acceleration
                _behaviorFlags = CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                // if no hardware, then use software acceleration
                _behaviorFlags = CreateFlags.SoftwareVertexProcessing;
            }

            // could be pure device also, check for pure device
            // and add to behavior flags if exists
            if ( deviceCaps.DeviceCaps.SupportsPureDevice  )
            {
                // use a pure device
                _behaviorFlags |= CreateFlags.PureDevice;
            }
            
            // get the current adapter display mode
            _displayFormat = Manager.Adapters.Default.CurrentDisplayMode.Format;
        }

        /// <summary>
        /// The back buffer size comes from the window size, and Reset in Render reuses this same
        /// object.
        /// </summary>
        private void InitializePresentationParameters()
        {
            // class is used to construct device
            _presentationParameters = new PresentParameters();
        

            // 16 bit depth buffer
            _presentationParameters.AutoDepthStencilFormat = DepthFormat.D16;

            // single back buffer
            _presentationParameters.BackBufferCount = 1;


            // use current display mode
            _presentationParameters.BackBufferFormat = _displayFormat;

            // height of the engine window
            _presentationParameters.BackBufferHeight = _engine.DisplaySettings.WindowSize.Height;

            // width of the engine window
            _presentationParameters.BackBufferWidth = _engine.DisplaySettings.WindowSize.Width;

            // device is rendered to entire game size and full engine display window
            _presentationParameters.DeviceWindow = _engine;

            // allow auto depth stencil buffer
            _presentationParameters.EnableAutoDepthStencil = true;

            // do not force multi threading off
            _presentationParameters.ForceNoMultiThreadedFlag = false;

            // present instantly
            _presentationParameters.PresentationInterval = PresentInterval.Immediate;

            // use discard for performance high
            _presentationParameters.SwapEffect = SwapEffect.Discard;

            // windowed unless full screen is set
            _presentationParameters.Windowed = !_engine.DisplaySettings.FullScreen;
        }

        /// <summary>
        /// Must run after DetermineOptions and InitializePresentationParameters, because it uses
        /// _adapter, _behaviorFlags and _presentationParameters.
        /// </summary>
        private void InitializeDevice()
        {
            // create instance of the device using parameter information established above
            _device = new Device( _adapter, DeviceType.Hardware, _engine,
               _behaviorFlags,
                _presentationParameters );

            // init device status
            _deviceLost = false;
            // Only the DeviceLost and DeviceReset handlers set these flags to true; nothing here
            // clears them again.
            _deviceReset = false;

            // event delegate for controlling resizing
            _device.DeviceResizing += OnDeviceResize;

            // event delegate for specific events during framework
            _device.DeviceLost += OnDeviceLost;
            // These handlers only record the events in flags, which the DeviceLost and DeviceReset
            // properties expose.
            _device.DeviceReset += OnDeviceReset;

            // set cull mode to none to render for both sides
            _device.RenderState.CullMode = Cull.None;

            // turn lighting off
            _device.RenderState.Lighting = false;

            // create material struct associated with the device
            _material = new Material();

            // set the color of the diffuse light
            _material.Diffuse = System.Drawing.Color.White;

            // set the color of the specular light
            _material.Specular = System.Drawing.Color.LightGray;

            // set specular sharpness
            _material.SpecularSharpness = 15.0f;

            // finally, assign the changes to the material structure
            _device.Material = _material;
        }

        private void OnDeviceResize( object sender, System.ComponentModel.CancelEventArgs cancelEventArguments )
        {
            // Cancelling stops the device from resizing and resetting itself when the window
            // changes size, so the back buffer keeps the width and height set in
            // InitializePresentationParameters and resets happen only in Render.
            cancelEventArguments.Cancel = true;
        }

        private void OnDeviceLost( object sender, System.EventArgs eventArguments )
        {
            _deviceLost = true;
        }

        private void OnDeviceReset( object sender, System.EventArgs eventArguments )
        {
            _deviceReset = true;
        }

        /// <summary>
        /// 45 degree field of view; the camera sits at z = 10, looks at the origin and has +Y as
        /// up.
        /// </summary>
        private void InitializeCamera()
        {
            // create a perspective to get a 3d perspective
            // this matrix changes the 3d space to projected space (transformed)
            // translate the 3d scene into 2d (z is depth)
            _device.Transform.Projection = Matrix.PerspectiveFovLH( (float)Math.PI / 4, 
                                                                    _engine.DisplaySettings.AspectRatio, 
                                                                    _engine.DisplaySettings.NearClippingPlane, 
                                                                    _engine.DisplaySettings.FarClippingPlane );
                     
            // create a camera each camera has a View transformation that
            // will either be set static or via event updating
            _device.Transform.View = Matrix.LookAtLH(new Vector3(0.0f, 0.0f, 10.0f),
                                                     new Vector3( 0.0f, 0.0f, 0.0f ), 
                                                     new Vector3(0.0f,1.0f,0.0f));
        }

        /// <summary>
        /// Writes _worldTransformation only; the new value takes effect on the next RenderGraphics
        /// call, which builds the world matrix from it.
        /// </summary>
        public void CalculateNewWorldView()
        {
            // change the world position based on the movement
            // of the mouse, change the axis to imitate actual
            // movement of the mouse, store in vertices, rotate
            // them when displaying
            _worldTransformation.X = (float)Math.Sin( _engine.Player.Direction.X ) + _engine.Player.Location.X;
            // Example: Direction (0, 0) and Location (3, y, 5) give X = 0 + 3 = 3, Y = 0, Z = 1 +
            // 1 + 5 = 7. Y ignores Location.Y, so height follows only the look direction.
            _worldTransformation.Y = (float)Math.Sin( _engine.Player.Direction.Y );
            _worldTransformation.Z = (float)Math.Cos( _engine.Player.Direction.X ) +
                                     (float)Math.Cos( _engine.Player.Direction.Y ) + _engine.Player.Location.Z;
        }

        /// <summary>
        /// Call once per frame. Draws only when the device is usable; when it reports that a reset
        /// is needed, it resets with the same presentation parameters that created it.
        /// </summary>
        public void Render()
        {
            // Always assigned by the first CheckCooperativeLevel call, so the checks below never
            // read an unset value.
            int result;

            // perform rendering?
            if ( _device.CheckCooperativeLevel( out result ) )
            {
                // attempt to render
                try
                {
                    RenderGraphics();
                }
                // an exception occurs, possibility is that the device is
                // not available because of a mode switch etc. just check in the 
                // status
                catch ( DeviceLostException )
                {
                    // Query the state again so the result checked below describes the device after
                    // the failed frame, not before it.
                    _device.CheckCooperativeLevel( out result );
                }
                // something has caused the device to change states
                // so, we need to reset to get it back to our original settings
                catch ( DeviceNotResetException )
                {
                    // Same as above: refresh the result so the reset branch below can act on it.
                    _device.CheckCooperativeLevel( out result );
                }
            }

            // check to see if the device was lost
            if ( result == (int)ResultCode.DeviceLost )
            {
                // do nothing, device lost will be called next timer event
            }
            // check to see if the device needs to be re-initialized
            else if ( result == (int)ResultCode.DeviceNotReset )
            {
                // perform a reset command to restore the device
                _device.Reset( new PresentParameters[] { _presentationParameters } );
            }
        }

        /// <summary>
        /// The order matters: Clear, then BeginScene, all drawing, EndScene and finally Present.
        /// Any draw call placed outside BeginScene/EndScene does not belong to the scene.
        /// </summary>
        private void RenderGraphics()
        {
            // clear both the back buffer and the depth buffer
            _device.Clear( ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black.ToArgb(), 1.0f, 0 );

            //  always call beginscene before performing any rendering
            _device.BeginScene();

            // Null draws the text without a sprite batch; the label sits at a fixed pixel spot and
            // does not move with the back buffer size.
            _font.DrawText( null, String.Format("FPS: {0}", _engine.Timer.FramesPerSecond), new System.Drawing.Point( 400, 20 ), 
                                System.Drawing.Color.White );

            // place the world in the correct cordinates based on the users
            // current mouse position
            _device.Transform.World = Matrix.Translation( _worldTransformation ) * 
                                      Matrix.RotationYawPitchRoll( -_engine.Player.Direction.X, _engine.Player.Direction.Y, 0.0f );
            // what type of data needs to be rendered
            _device.VertexFormat = VertexFormats.Position | VertexFormats.Texture1;
            // The vertex format set above (position plus one texture coordinate) must match the
            // layout of _testTexture.Vertices.
            _device.SetTexture(0, _testTexture.Texture);
            // A TriangleList of 2 primitives reads 6 vertices, so Vertices must hold at least that
            // many.
            _device.DrawUserPrimitives( PrimitiveType.TriangleList, 2, _testTexture.Vertices );

            // render particle system
            _engine.ParticleSystem.UpdatePosition(_engine.Timer.ElapsedMilliseconds);

            // The sprite texture replaces the test texture in stage 0 before the particles draw;
            // the format below must match the particle vertex layout.
            _device.SetTexture(0, _testSpriteTexture);
            // Applies the material set up at start again before the particle pass.
            _device.Material = _material;
            _device.VertexFormat = VertexFormats.Position | VertexFormats.PointSize | VertexFormats.Diffuse;
            _engine.ParticleSystem.Render(_device);

            // end Rendering Scene
            _device.EndScene();

            // make Back Buffer visible
            _device.Present();
        }

        public void Shutdown()
        {
            // release texture
            if ( _testTexture.Texture != null )
            {
                // The check uses the wrapped texture, so a VDTexture whose Texture is null is not
                // shut down again.
                _testTexture.Shutdown();
            }

            // release sprite texture
            if ( _testSpriteTexture != null )
            {
                _testSpriteTexture.Dispose();
                _testSpriteTexture = null;
            }

            // release font
            if ( _font != null )
            {
                _font.Dispose();
                _font = null;
            }

            // release device
            if ( _device != null )
            {
                // release all VRAM
                _device.Dispose();
                // Setting the field to null means a second Shutdown call skips Dispose; after this
                // the Device property returns null.
                _device = null;
            }
        }

        #region Properties

        public Device Device
        {
            get
            {
                return _device;
            }
        }

        public bool DeviceLost
        {
            get
            {
                return _deviceLost;
            }
        }

        public bool DeviceReset
        {
            get
            {
                return _deviceReset;
            }
        }
        #endregion
    }
}
