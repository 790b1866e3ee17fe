// Stand-in for Managed DirectX 1.1's math types (Microsoft.DirectX.dll): only the members Obdalor
// calls, with Direct3D's conventions (row vectors, left-handed view and projection).
using System;

namespace Microsoft.DirectX
{
	/// <summary>
	/// A two-component vector.
	/// </summary>
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// A three-component vector.
	/// </summary>
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		internal static Vector3 Cross(Vector3 left, Vector3 right)
		{
			return new Vector3(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z, left.X * right.Y - left.Y * right.X);
		}

		internal static float Dot(Vector3 left, Vector3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		internal Vector3 Normalized()
		{
			float length = (float)Math.Sqrt(Dot(this, this));
			return new Vector3(X / length, Y / length, Z / length);
		}
	}

	/// <summary>
	/// A 4x4 matrix that transforms row vectors, so A * B applies A first.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get { return Scaling(1f, 1f, 1f); }
		}

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix result = new Matrix();
			result.M11 = x;
			result.M22 = y;
			result.M33 = z;
			result.M44 = 1f;
			return result;
		}

		public static Matrix Translation(Vector3 offset)
		{
			Matrix result = Identity;
			result.M41 = offset.X;
			result.M42 = offset.Y;
			result.M43 = offset.Z;
			return result;
		}

		/// <summary>
		/// Roll about Z, then pitch about X, then yaw about Y.
		/// </summary>
		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			float cosRoll = (float)Math.Cos(roll), sinRoll = (float)Math.Sin(roll);
			float cosPitch = (float)Math.Cos(pitch), sinPitch = (float)Math.Sin(pitch);
			float cosYaw = (float)Math.Cos(yaw), sinYaw = (float)Math.Sin(yaw);
			Matrix rollMatrix = Identity, pitchMatrix = Identity, yawMatrix = Identity;
			rollMatrix.M11 = cosRoll; rollMatrix.M12 = sinRoll; rollMatrix.M21 = -sinRoll; rollMatrix.M22 = cosRoll;
			pitchMatrix.M22 = cosPitch; pitchMatrix.M23 = sinPitch; pitchMatrix.M32 = -sinPitch; pitchMatrix.M33 = cosPitch;
			yawMatrix.M11 = cosYaw; yawMatrix.M13 = -sinYaw; yawMatrix.M31 = sinYaw; yawMatrix.M33 = cosYaw;
			return rollMatrix * pitchMatrix * yawMatrix;
		}

		public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 zAxis = new Vector3(cameraTarget.X - cameraPosition.X, cameraTarget.Y - cameraPosition.Y, cameraTarget.Z - cameraPosition.Z).Normalized();
			Vector3 xAxis = Vector3.Cross(cameraUpVector, zAxis).Normalized();
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			Matrix result = Identity;
			result.M11 = xAxis.X; result.M12 = yAxis.X; result.M13 = zAxis.X;
			result.M21 = xAxis.Y; result.M22 = yAxis.Y; result.M23 = zAxis.Y;
			result.M31 = xAxis.Z; result.M32 = yAxis.Z; result.M33 = zAxis.Z;
			result.M41 = -Vector3.Dot(xAxis, cameraPosition);
			result.M42 = -Vector3.Dot(yAxis, cameraPosition);
			result.M43 = -Vector3.Dot(zAxis, cameraPosition);
			return result;
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float yScale = 1f / (float)Math.Tan(fieldOfViewY / 2);
			Matrix result = new Matrix();
			result.M11 = yScale / aspectRatio;
			result.M22 = yScale;
			result.M33 = zfarPlane / (zfarPlane - znearPlane);
			result.M34 = 1f;
			result.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
			return result;
		}

		public static Matrix operator *(Matrix left, Matrix right)
		{
			float[] a = left.ToArray(), b = right.ToArray(), product = new float[16];
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					for (int k = 0; k < 4; k++)
					{
						product[row * 4 + column] += a[row * 4 + k] * b[k * 4 + column];
					}
				}
			}
			return FromArray(product);
		}

		/// <summary>
		/// Transforms the point (x, y, z, 1), giving x, y, z and w.
		/// </summary>
		internal float[] TransformCoordinate(Vector3 point)
		{
			// Returns w without dividing by it, unlike Managed DirectX's
			// Vector3.TransformCoordinate, which divides x, y and z by w. The software device does
			// that division itself and skips triangles with any w not above zero. The sprite reads
			// only x and y, which is right for its affine transforms, where w stays 1. For
			// example, after PerspectiveFovLH, M34 = 1 copies the view-space z into w, so a point
			// at z = 5 gives w = 5.
			float[] m = ToArray(), result = new float[4];
			for (int column = 0; column < 4; column++)
			{
				result[column] = point.X * m[column] + point.Y * m[4 + column] + point.Z * m[8 + column] + m[12 + column];
			}
			return result;
		}

		private float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		private static Matrix FromArray(float[] m)
		{
			Matrix result;
			result.M11 = m[0]; result.M12 = m[1]; result.M13 = m[2]; result.M14 = m[3];
			result.M21 = m[4]; result.M22 = m[5]; result.M23 = m[6]; result.M24 = m[7];
			result.M31 = m[8]; result.M32 = m[9]; result.M33 = m[10]; result.M34 = m[11];
			result.M41 = m[12]; result.M42 = m[13]; result.M43 = m[14]; result.M44 = m[15];
			return result;
		}
	}
}
