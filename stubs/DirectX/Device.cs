// Stand-in for Managed DirectX 1.1's Direct3D device (Microsoft.DirectX.Direct3D.dll): a software
// device that draws with System.Drawing into a back buffer the size of the presentation
// parameters and copies it into the device window on Present. Only the members Obdalor calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// Draws into a back-buffer bitmap. What the sprite and font draw lies at depth 0 in the depth
	/// buffer, in front of every triangle, until the depth buffer is cleared; it is kept in a
	/// screen-space layer laid over the back buffer on Present. The device counts as lost while its
	/// window is minimised, and as lost but resettable once the window is restored, until Reset is
	/// called.
	/// </summary>
	public class Device : IDisposable
	{
		private Control _window;
		private Bitmap _backBuffer;
		private Graphics _canvas;
		private Bitmap _screenSpace;
		private Graphics _screenSpaceCanvas;
		private Texture _texture;
		private bool _lost;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			_window = renderWindow;
			_window.Resize += OnWindowResize;
			RenderState = new RenderStates();
			Transform = new Transforms();
			CreateBackBuffer(presentationParameters[0]);
		}

		/// <summary>
		/// Never raised: the back buffer keeps its size when the window is resized, as if every
		/// handler cancelled the reset.
		/// </summary>
		public event CancelEventHandler DeviceResizing;
		public event EventHandler DeviceLost;
		public event EventHandler DeviceReset;

		public RenderStates RenderState { get; private set; }
		public Transforms Transform { get; private set; }
		public Material Material { get; set; }
		public VertexFormats VertexFormat { get; set; }

		internal Graphics ScreenSpaceCanvas
		{
			get { return _screenSpaceCanvas; }
		}

		public bool CheckCooperativeLevel(out int result)
		{
			result = _lost ? (int)(IsMinimized() ? ResultCode.DeviceLost : ResultCode.DeviceNotReset) : 0;
			return result == 0;
		}

		/// <summary>
		/// Raises DeviceLost, builds the back buffer anew, then raises DeviceReset.
		/// </summary>
		public void Reset(params PresentParameters[] presentationParameters)
		{
			if (DeviceLost != null)
			{
				DeviceLost(this, EventArgs.Empty);
			}
			DisposeBackBuffer();
			CreateBackBuffer(presentationParameters[0]);
			_lost = false;
			if (DeviceReset != null)
			{
				DeviceReset(this, EventArgs.Empty);
			}
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			if ((flags & ClearFlags.Target) != 0)
			{
				_canvas.Clear(color);
			}
			if ((flags & ClearFlags.ZBuffer) != 0)
			{
				_screenSpaceCanvas.Clear(Color.Transparent);
			}
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public void Present()
		{
			_canvas.DrawImageUnscaled(_screenSpace, 0, 0);
			using (Graphics windowGraphics = _window.CreateGraphics())
			{
				windowGraphics.DrawImageUnscaled(_backBuffer, 0, 0);
			}
		}

		public void SetTexture(int stage, Texture texture)
		{
			_texture = texture;
		}

		/// <summary>
		/// Reads each vertex by VertexFormat (position, then texture coordinates), transforms it by
		/// World * View * Projection and fills each triangle from the bound texture, or white
		/// without one. A triangle with a corner behind the camera is skipped.
		/// </summary>
		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
		{
			float[] data = ReadFloats((Array)vertexStreamZeroData);
			bool hasPosition = (VertexFormat & VertexFormats.Position) != 0;
			bool hasTexture = (VertexFormat & VertexFormats.Texture1) != 0;
			int stride = (hasPosition ? 3 : 0) + (hasTexture ? 2 : 0);
			Matrix worldViewProjection = Transform.World * Transform.View * Transform.Projection;
			for (int triangle = 0; triangle < primitiveCount; triangle++)
			{
				PointF[] screen = new PointF[3];
				PointF[] texture = new PointF[3];
				bool visible = true;
				for (int corner = 0; corner < 3; corner++)
				{
					int vertex = (triangle * 3 + corner) * stride;
					float[] clip = worldViewProjection.TransformCoordinate(new Vector3(data[vertex], data[vertex + 1], data[vertex + 2]));
					visible &= clip[3] > 0f;
					screen[corner] = new PointF((clip[0] / clip[3] + 1f) * _backBuffer.Width / 2f, (1f - clip[1] / clip[3]) * _backBuffer.Height / 2f);
					if (hasTexture && _texture != null)
					{
						texture[corner] = new PointF(data[vertex + 3] * _texture.Bitmap.Width, data[vertex + 4] * _texture.Bitmap.Height);
					}
				}
				if (visible)
				{
					FillTriangle(screen, texture);
				}
			}
		}

		public void Dispose()
		{
			_window.Resize -= OnWindowResize;
			DisposeBackBuffer();
		}

		private void FillTriangle(PointF[] screen, PointF[] texture)
		{
			if (_texture == null)
			{
				_canvas.FillPolygon(Brushes.White, screen);
				return;
			}
			RectangleF unit = new RectangleF(0f, 0f, 1f, 1f);
			using (System.Drawing.Drawing2D.Matrix textureToScreen = new System.Drawing.Drawing2D.Matrix(unit, texture))
			using (System.Drawing.Drawing2D.Matrix unitToScreen = new System.Drawing.Drawing2D.Matrix(unit, screen))
			using (TextureBrush brush = new TextureBrush(_texture.Bitmap))
			{
				if (!textureToScreen.IsInvertible)
				{
					return;
				}
				textureToScreen.Invert();
				textureToScreen.Multiply(unitToScreen, MatrixOrder.Append);
				brush.Transform = textureToScreen;
				_canvas.FillPolygon(brush, screen);
			}
		}

		private static float[] ReadFloats(Array vertices)
		{
			float[] data = new float[Marshal.SizeOf(vertices.GetType().GetElementType()) * vertices.Length / sizeof(float)];
			GCHandle handle = GCHandle.Alloc(vertices, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(handle.AddrOfPinnedObject(), data, 0, data.Length);
			}
			finally
			{
				handle.Free();
			}
			return data;
		}

		private void CreateBackBuffer(PresentParameters presentationParameters)
		{
			_backBuffer = new Bitmap(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
			_canvas = Graphics.FromImage(_backBuffer);
			_screenSpace = new Bitmap(_backBuffer.Width, _backBuffer.Height);
			_screenSpaceCanvas = Graphics.FromImage(_screenSpace);
		}

		private void DisposeBackBuffer()
		{
			_canvas.Dispose();
			_backBuffer.Dispose();
			_screenSpaceCanvas.Dispose();
			_screenSpace.Dispose();
		}

		private bool IsMinimized()
		{
			Form form = _window.FindForm();
			return form != null && form.WindowState == FormWindowState.Minimized;
		}

		private void OnWindowResize(object sender, EventArgs eventArguments)
		{
			_lost |= IsMinimized();
		}
	}
}
