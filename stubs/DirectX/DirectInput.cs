// Stand-in for Managed DirectX 1.1's DirectInput (Microsoft.DirectX.DirectInput.dll): keyboard
// and mouse read from the key and mouse-move events of the window given to SetCooperativeLevel.
// Only the members Obdalor calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	public static class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540000");
		public static readonly Guid Mouse = new Guid("6F1D2B60-D5A0-11CF-BFC7-444553540000");
	}

	public enum DeviceDataFormat { Keyboard, Mouse }

	[Flags]
	public enum CooperativeLevelFlags { NonExclusive = 2, Background = 8 }

	/// <summary>
	/// DirectInput key codes.
	/// </summary>
	public enum Key { Escape = 0x01, W = 0x11, A = 0x1E, S = 0x1F, D = 0x20, F = 0x21 }

	/// <summary>
	/// Mouse motion since the previous read; positive Y is downward.
	/// </summary>
	public struct MouseState
	{
		public int X;
		public int Y;
	}

	public class InputException : Exception
	{
		public InputException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The system keyboard or mouse; reading it while it is not acquired throws InputException. A
	/// key pressed since the last read counts as pressed even if it has been released already, as
	/// the window's events arrive only between frames.
	/// </summary>
	public class Device : IDisposable
	{
		private Guid _deviceGuid;
		private Control _window;
		private bool _acquired;
		private List<Key> _keysDown = new List<Key>();
		private List<Key> _keysPressedSinceRead = new List<Key>();
		private Point? _lastMousePosition;
		private MouseState _motion;

		public Device(Guid deviceGuid)
		{
			_deviceGuid = deviceGuid;
		}

		public MouseState CurrentMouseState
		{
			get
			{
				CheckAcquired();
				MouseState motion = _motion;
				_motion = new MouseState();
				return motion;
			}
		}

		public void SetDataFormat(DeviceDataFormat dataFormat)
		{
		}

		public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
		{
			_window = parent;
			if (_deviceGuid == SystemGuid.Keyboard)
			{
				_window.KeyDown += OnKeyDown;
				_window.KeyUp += OnKeyUp;
			}
			else
			{
				_window.MouseMove += OnMouseMove;
			}
		}

		public void Acquire()
		{
			_acquired = true;
		}

		public void Unacquire()
		{
			_acquired = false;
		}

		public void Poll()
		{
			CheckAcquired();
		}

		public Key[] GetPressedKeys()
		{
			CheckAcquired();
			Key[] pressed = _keysDown.Union(_keysPressedSinceRead).ToArray();
			_keysPressedSinceRead.Clear();
			return pressed;
		}

		public void Dispose()
		{
			_window.KeyDown -= OnKeyDown;
			_window.KeyUp -= OnKeyUp;
			_window.MouseMove -= OnMouseMove;
		}

		private void CheckAcquired()
		{
			if (!_acquired)
			{
				throw new InputException("The device is not acquired.");
			}
		}

		private void OnKeyDown(object sender, KeyEventArgs keyEventArguments)
		{
			Key key;
			if (Enum.TryParse(keyEventArguments.KeyCode.ToString(), out key) && !_keysDown.Contains(key))
			{
				_keysDown.Add(key);
				_keysPressedSinceRead.Add(key);
			}
		}

		private void OnKeyUp(object sender, KeyEventArgs keyEventArguments)
		{
			Key key;
			if (Enum.TryParse(keyEventArguments.KeyCode.ToString(), out key))
			{
				_keysDown.Remove(key);
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs mouseEventArguments)
		{
			if (_lastMousePosition.HasValue)
			{
				_motion.X += mouseEventArguments.X - _lastMousePosition.Value.X;
				_motion.Y += mouseEventArguments.Y - _lastMousePosition.Value.Y;
			}
			_lastMousePosition = mouseEventArguments.Location;
		}
	}
}
