/*
 * Raises key and mouse events on a bare window and polls VDInput, checking how key presses are
 * reported across polls and that each mouse poll gives one direction and a signed distance.
 */
using System;
using System.Windows.Forms;
using Obdalor.DirectX;
using Xunit;

namespace Obdalor.Tests
{
	public class VDInputTests : IDisposable
	{
		private readonly Form _window = new Form();
		private readonly VDInput _input;

		public VDInputTests()
		{
			_input = new VDInput(_window);
		}

		public void Dispose()
		{
			_input.Shutdown();
			_window.Dispose();
		}

		[Fact]
		public void AKeyIsActivatedOnItsFirstFrameAndHeldUntilReleased()
		{
			RunningGame.Raise(_window, "OnKeyDown", new KeyEventArgs(Keys.W));
			_input.UpdateKeyboard();
			Assert.True(_input.KeyActivated(Microsoft.DirectX.DirectInput.Key.W));
			Assert.True(_input.KeyHeldDown(Microsoft.DirectX.DirectInput.Key.W));
			_input.UpdateKeyboard();
			// The first poll after the press reports the key as both activated and held, the
			// second poll only as held, and after the key goes up it is no longer held.
			Assert.False(_input.KeyActivated(Microsoft.DirectX.DirectInput.Key.W));
			Assert.True(_input.KeyHeldDown(Microsoft.DirectX.DirectInput.Key.W));
			RunningGame.Raise(_window, "OnKeyUp", new KeyEventArgs(Keys.W));
			_input.UpdateKeyboard();
			Assert.False(_input.KeyHeldDown(Microsoft.DirectX.DirectInput.Key.W));
		}

		[Fact]
		public void TheMouseReportsOneDirectionAFrameVerticalFirst()
		{
			MoveMouseTo(100, 100);
			// Each reading is taken against the previous position. (100, 100) to (130, 120) gives
			// Up 20 and drops the sideways 30, then (110, 110) gives Down -10, a level move to
			// (100, 110) gives Left -10, and (104, 110) gives Right 4.
			AssertMouse(130, 120, VDGraphics.MouseLook.Up, 20);
			AssertMouse(110, 110, VDGraphics.MouseLook.Down, -10);
			AssertMouse(100, 110, VDGraphics.MouseLook.Left, -10);
			AssertMouse(104, 110, VDGraphics.MouseLook.Right, 4);
			_input.UpdateMouse();
			Assert.Equal(VDGraphics.MouseLook.Stasis, _input.MouseMoved);
			Assert.Equal(0, _input.MouseSpeed);
		}

		private void AssertMouse(int x, int y, VDGraphics.MouseLook direction, int speed)
		{
			MoveMouseTo(x, y);
			_input.UpdateMouse();
			Assert.Equal(direction, _input.MouseMoved);
			Assert.Equal(speed, _input.MouseSpeed);
		}

		private void MoveMouseTo(int x, int y)
		{
			RunningGame.Raise(_window, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
		}
	}
}
