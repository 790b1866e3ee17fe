// Stand-in for Managed DirectX 1.1's Direct3D resources (Microsoft.DirectX.Direct3D.dll and
// Microsoft.DirectX.Direct3DX.dll): textures loaded from image files, and the sprite and font
// helpers, drawing into the software device's back buffer. Only the members Obdalor calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// An image held in memory; level 0 is its only surface.
	/// </summary>
	public class Texture : IDisposable
	{
		internal Texture(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		internal Bitmap Bitmap { get; private set; }

		public Surface GetSurfaceLevel(int level)
		{
			return new Surface(new SurfaceDescription { Width = Bitmap.Width, Height = Bitmap.Height });
		}

		public void Dispose()
		{
			Bitmap.Dispose();
		}
	}

	/// <summary>
	/// Only the size of a texture's image; it holds nothing to release.
	/// </summary>
	public class Surface : IDisposable
	{
		internal Surface(SurfaceDescription description)
		{
			Description = description;
		}

		public SurfaceDescription Description { get; private set; }

		public void Dispose()
		{
		}
	}

	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
	}

	public static class TextureLoader
	{
		/// <summary>
		/// Loads the image file; a missing file throws.
		/// </summary>
		public static Texture FromFile(Device device, string srcFile)
		{
			return new Texture(new Bitmap(srcFile));
		}
	}

	/// <summary>
	/// Draws a texture's source rectangle at a position, through its Transform.
	/// </summary>
	public class Sprite : IDisposable
	{
		private Device _device;

		public Sprite(Device device)
		{
			_device = device;
			Transform = Matrix.Identity;
		}

		public Matrix Transform { get; set; }

		public void Begin(SpriteFlags flags)
		{
		}

		public void End()
		{
		}

		/// <summary>
		/// The rectangle's corners are placed at position less center, then transformed; the
		/// texture's colours are multiplied by color.
		/// </summary>
		public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color)
		{
			Vector3 topLeft = new Vector3(position.X - center.X, position.Y - center.Y, 0f);
			PointF[] corners = new PointF[]
			{
				TransformPoint(topLeft, 0f, 0f),
				TransformPoint(topLeft, srcRectangle.Width, 0f),
				TransformPoint(topLeft, 0f, srcRectangle.Height)
			};
			ColorMatrix modulation = new ColorMatrix();
			modulation.Matrix00 = color.R / 255f;
			modulation.Matrix11 = color.G / 255f;
			modulation.Matrix22 = color.B / 255f;
			modulation.Matrix33 = color.A / 255f;
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(modulation);
				_device.ScreenSpaceCanvas.DrawImage(srcTexture.Bitmap, corners, srcRectangle, GraphicsUnit.Pixel, attributes);
			}
		}

		public void Dispose()
		{
		}

		private PointF TransformPoint(Vector3 topLeft, float x, float y)
		{
			float[] point = Transform.TransformCoordinate(new Vector3(topLeft.X + x, topLeft.Y + y, 0f));
			return new PointF(point[0], point[1]);
		}
	}

	/// <summary>
	/// Draws text with its own copy of the System.Drawing font it was made from.
	/// </summary>
	public class Font : IDisposable
	{
		private Device _device;
		private System.Drawing.Font _font;

		public Font(Device device, System.Drawing.Font font)
		{
			_device = device;
			_font = (System.Drawing.Font)font.Clone();
		}

		public void Dispose()
		{
			_font.Dispose();
		}

		/// <summary>
		/// Returns the height of the drawn text.
		/// </summary>
		public int DrawText(Sprite sprite, string text, Point position, Color color)
		{
			using (SolidBrush brush = new SolidBrush(color))
			{
				_device.ScreenSpaceCanvas.DrawString(text, _font, brush, position);
			}
			return (int)Math.Ceiling(_device.ScreenSpaceCanvas.MeasureString(text, _font).Height);
		}
	}
}
