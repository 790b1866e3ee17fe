/*
 * Creates a Direct3D device on a Windows Forms control and draws each game frame with it. The
 * constructor runs a fixed chain: it chooses the adapter, vertex-processing flags and display
 * format, builds presentation parameters from the user settings and creates the device. It then
 * sets the camera matrices, the sprite batch, the test objects and the font, all of which need the
 * device. Render checks the device, draws a frame and resets the device when it can;
 * CalculateNewWorldView supplies the translation the next frame uses.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obdalor.Game;
using Obdalor.Utility;

namespace Obdalor.DirectX
{
	public class VDGraphics
	{
		public enum MouseLook
		{
			Stasis,
			Up,
			Down,
			Left,
			Right
		}

		private Control _window;

		private VDDisplaySettings _userDisplaySettings;
		private VDPlayer _player;
		private VDTimer _timer;

		private int _adapter;
		private Format _displayFormat;
		private CreateFlags _behaviorFlags;
		/// <summary>
		/// Kept after device creation because Render passes these same parameters to Reset after a
		/// lost device.
		/// </summary>
		private PresentParameters _presentationParameters;
		private float _aspectRatio;

		private Device _device;
		private bool _deviceLost;
		private bool _deviceReset;

		private Material _material;
		private Sprite _sprite;

		private Vector3 _worldTransformation;
		private Vector2 _cameraRotation;

		private VDSprite _testSprite;
		private VDTexture _testTexture;

		private Microsoft.DirectX.Direct3D.Font _font;

		public VDGraphics(Control window, VDDisplaySettings options, VDPlayer player, VDTimer timer)
		{
			_window = window;
			_userDisplaySettings = options;
			_player = player;
			_timer = timer;
			_adapter = 0;
			_displayFormat = 0;
			// The float cast avoids integer division: an 800x600 window gives 1.333 rather than 1.
			// The ratio feeds the projection matrix and the test texture.
			_aspectRatio = _userDisplaySettings.WindowSize.Width / (float)_userDisplaySettings.WindowSize.Height;

			_worldTransformation = new Vector3(0.0f, 0.0f, 0.0f);
			_cameraRotation = new Vector2(0.0f, 0.0f);

			// Order matters: the presentation parameters need the display format, the device needs
			// the flags and parameters, and the camera and sprite need the device.
			DetermineOptions();
			InitializePresentationParameters();
			InitializeDevice();
			InitializeCamera();
			InitializeSprite();

			_testSprite = new VDSprite(this);

			_testTexture = new VDTexture(_device, _aspectRatio);

			System.Drawing.Font temp = new System.Drawing.Font("Arial", 12, FontStyle.Regular);
			_font = new Microsoft.DirectX.Direct3D.Font(_device, temp);
			temp.Dispose();
		}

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

		public float AspectRatio
		{
			get
			{
				return _aspectRatio;
			}
		}

		public Sprite Sprite
		{
			get
			{
				return _sprite;
			}
		}

		public VDSprite TestSprite
		{
			get
			{
				return _testSprite;
			}
		}

		private void DetermineOptions()
		{
			_adapter = Manager.Adapters.Default.Adapter;

			// Capabilities of the hardware device on the default adapter decide whether vertices
			// are processed in hardware or software.
			Caps deviceCaps = Manager.GetDeviceCaps(_adapter, DeviceType.Hardware);
			if (deviceCaps.DeviceCaps.SupportsHardwareTransformAndLight)
			{
				_behaviorFlags = CreateFlags.HardwareVertexProcessing;
			}
			else
			{
				_behaviorFlags = CreateFlags.SoftwareVertexProcessing;
			}
			if (deviceCaps.DeviceCaps.SupportsPureDevice)
			{
				_behaviorFlags |= CreateFlags.PureDevice;
			}

			_displayFormat = Manager.Adapters.Default.CurrentDisplayMode.Format;
		}

		private void InitializePresentationParameters()
		{
			_presentationParameters = new PresentParameters();
			// A 16-bit depth buffer is created and kept with the back buffer, which the ZBuffer
			// clear in RenderGraphics relies on.
			_presentationParameters.AutoDepthStencilFormat = DepthFormat.D16;
			_presentationParameters.BackBufferCount = 1;
			_presentationParameters.BackBufferFormat = _displayFormat;
			_presentationParameters.BackBufferHeight = _userDisplaySettings.WindowSize.Height;
			_presentationParameters.BackBufferWidth = _userDisplaySettings.WindowSize.Width;
			_presentationParameters.DeviceWindow = _window;
			_presentationParameters.EnableAutoDepthStencil = true;
			_presentationParameters.ForceNoMultiThreadedFlag = false;
			_presentationParameters.PresentationInterval = PresentInterval.Immediate;	// No Vsync
			_presentationParameters.SwapEffect = SwapEffect.Discard;
			_presentationParameters.Windowed = !_userDisplaySettings.FullScreen;
		}

		private void InitializeDevice()
		{
			_device = new Device(_adapter, DeviceType.Hardware, _window, _behaviorFlags, new PresentParameters[] { _presentationParameters });

			_deviceLost = false;
			_deviceReset = false;

			// Callbacks.
			_device.DeviceResizing += new CancelEventHandler(OnDeviceResize);
			_device.DeviceLost += new EventHandler(OnDeviceLost);
			_device.DeviceReset += new EventHandler(OnDeviceReset);

			// Render state calculation.
			_device.RenderState.CullMode = Cull.None;
			_device.RenderState.Lighting = false;

			// Detailed lighting.
			_material = new Material();
			_material.Diffuse = Color.White;
			_material.Specular = Color.LightGray;
			_material.SpecularSharpness = 15.0f;
			_device.Material = _material;
		}

		private void OnDeviceResize(object sender, System.ComponentModel.CancelEventArgs cancelEventArguments)
		{
			// Cancelling stops the device from handling window resizes itself, so the back buffer
			// keeps the size given in the presentation parameters.
			cancelEventArguments.Cancel = true;
		}

		private void OnDeviceLost(object sender, EventArgs eventArguments)
		{
			_deviceLost = true;
		}

		private void OnDeviceReset(object sender, EventArgs eventArguments)
		{
			_deviceReset = true;
		}

		private void InitializeCamera()
		{
			// A 45 degree field of view using the window's aspect ratio, with a near plane at 1 and a
			// far plane at 500.
			_device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, _aspectRatio, 1.0f, 500.0f);
			// The camera sits 10 units along +Z looking back at the origin, well inside the 1 to
			// 500 depth range.
			_device.Transform.View = Matrix.LookAtLH(new Vector3(0.0f, 0.0f, 10.0f), new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f));	// Position, Target, Up
		}

		private void InitializeSprite()
		{
			_sprite = new Sprite(_device);
		}

		public void CalculateNewWorldView()
		{
			// For direction (0, 0) and location X 5, Z 3 the result is (5, 0, 5): both sines add 0
			// and each cosine adds 1 to Z.
			_worldTransformation.X = (float)Math.Sin(_player.Direction.X) + _player.Location.X;
			_worldTransformation.Y = (float)Math.Sin(_player.Direction.Y);
			_worldTransformation.Z = (float)Math.Cos(_player.Direction.X) + (float)Math.Cos(_player.Direction.Y) + _player.Location.Z;	// z
		}

		public void Render()
		{
			int cooperativeLevel;
			// Returns true when the device is ready; otherwise it leaves the failure code in
			// cooperativeLevel for the checks below.
			if (_device.CheckCooperativeLevel(out cooperativeLevel))
			{
				try
				{
					RenderGraphics();
				}
				catch (DeviceLostException)
				{
					// Drawing failed mid-frame, so the level is read again to decide below whether
					// a reset is possible.
					_device.CheckCooperativeLevel(out cooperativeLevel);
				}
				catch (DeviceNotResetException)
				{
					_device.CheckCooperativeLevel(out cooperativeLevel);
				}
			}

			// Nothing can be done while the device is lost; the next Render call checks again.
			if (cooperativeLevel == (int)ResultCode.DeviceLost)
			{
				// Device is lost and cannot be reset yet.
			}
			else if (cooperativeLevel == (int)ResultCode.DeviceNotReset)
			{
				// Device is lost but can be reset at this time.
				_device.Reset(new PresentParameters[] { _presentationParameters });
			}
		}

		/// <summary>
		/// Draws one frame: it clears color and depth (depth to 1.0, the far end) and draws the FPS
		/// text at pixel (400, 20). It sets the world matrix as the translation followed by the
		/// player's yaw and pitch, then draws the test quad and the sprite batch, and ends with
		/// Present. Lost-device exceptions reach Render.
		/// </summary>
		private void RenderGraphics()
		{
			// Clear the backbuffer to a black color.
			_device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);


			// Begin the scene.
			_device.BeginScene();


			// Text formatting and location.
			_font.DrawText(null, string.Format("FPS: {0}", _timer.FramesPerSecond), new Point(400, 20), Color.White);

			
			// Apply world changes.
			_device.Transform.World = Matrix.Translation(_worldTransformation) * Matrix.RotationYawPitchRoll(-_player.Direction.X, _player.Direction.Y, 0.0f);


			_device.VertexFormat = CustomVertex.PositionTextured.Format;

			_device.SetTexture(0, _testTexture.Texture);
			// A triangle list of two primitives reads six vertices from the test texture's array,
			// forming the textured quad.
			_device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, _testTexture.Vertices);


			// Begin sprite calculations.
			_sprite.Begin(SpriteFlags.None);


			// Sprite drawing must sit between Begin and End of the shared sprite batch, inside the
			// scene.
			_testSprite.Draw();


			// End sprite drawing.
			_sprite.End();


			// End the scene.
			_device.EndScene();



			// Present screen.
			_device.Present();
		}

		/// <summary>
		/// Objects created from the device are released before the device itself; fields are nulled
		/// so a repeated call skips the sprite, font and device.
		/// </summary>
		public void Shutdown()
		{
			if (_sprite != null)
			{
				_sprite.Dispose();
				_sprite = null;
			}

			if (_testTexture.Texture != null)
			{
				_testTexture.Shutdown();
			}

			_testSprite.Shutdown();

			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			if (_device != null)
			{
				_device.Dispose();
				_device = null;
			}
		}
	}
}
