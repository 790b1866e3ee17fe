// Stand-in for Managed DirectX 1.1's Direct3D settings types (Microsoft.DirectX.Direct3D.dll):
// only the members Obdalor calls. The stand-in device is a software one, so the adapter reports no
// hardware capabilities.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1 }

	public enum Format { X8R8G8B8 = 22 }

	public enum DepthFormat { D16 = 80 }

	public enum SwapEffect { Discard = 1 }

	public enum PresentInterval { Immediate = unchecked((int)0x80000000) }

	public enum Cull { None = 1 }

	public enum PrimitiveType { TriangleList = 4 }

	/// <summary>
	/// The cooperative level results of a lost device and of one that can be reset.
	/// </summary>
	public enum ResultCode { DeviceLost = -2005530520, DeviceNotReset = -2005530519 }

	[Flags]
	public enum CreateFlags { PureDevice = 0x10, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }

	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }

	[Flags]
	public enum VertexFormats { Position = 0x002, Texture1 = 0x100 }

	[Flags]
	public enum SpriteFlags { None = 0 }

	/// <summary>
	/// Adapter lookup; there is one adapter, showing the desktop in 32-bit colour.
	/// </summary>
	public static class Manager
	{
		public static AdapterListCollection Adapters
		{
			get { return new AdapterListCollection(); }
		}

		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			return new Caps();
		}
	}

	public class AdapterListCollection
	{
		public AdapterInformation Default
		{
			get { return new AdapterInformation(); }
		}
	}

	public class AdapterInformation
	{
		public int Adapter
		{
			get { return 0; }
		}

		public DisplayMode CurrentDisplayMode
		{
			get { return new DisplayMode { Format = Format.X8R8G8B8 }; }
		}
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	public struct Caps
	{
		public DeviceCaps DeviceCaps;
	}

	/// <summary>
	/// Both are false: transform and drawing are done in software.
	/// </summary>
	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight;
		public bool SupportsPureDevice;
	}

	public class PresentParameters
	{
		public DepthFormat AutoDepthStencilFormat;
		public int BackBufferCount;
		public Format BackBufferFormat;
		public int BackBufferHeight;
		public int BackBufferWidth;
		public Control DeviceWindow;
		public bool EnableAutoDepthStencil;
		public bool ForceNoMultiThreadedFlag;
		public PresentInterval PresentationInterval;
		public SwapEffect SwapEffect;
		public bool Windowed;
	}

	public struct Material
	{
		public Color Diffuse;
		public Color Specular;
		public float SpecularSharpness;
	}

	public class RenderStates
	{
		public Cull CullMode;
		public bool Lighting;
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity;
		public Matrix View = Matrix.Identity;
		public Matrix Projection = Matrix.Identity;
	}

	public class CustomVertex
	{
		/// <summary>
		/// A position and one pair of texture coordinates, five floats in that order.
		/// </summary>
		public struct PositionTextured
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;

			public float X;
			public float Y;
			public float Z;
			public float Tu;
			public float Tv;

			public Vector3 Position
			{
				get { return new Vector3(X, Y, Z); }
				set { X = value.X; Y = value.Y; Z = value.Z; }
			}
		}
	}

	public class DeviceLostException : Exception
	{
	}

	public class DeviceNotResetException : Exception
	{
	}
}
