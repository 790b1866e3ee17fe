/*
 * Checks how VDPlayer turns movement commands and mouse turns into its location and facing.
 */
using Obdalor.DirectX;
using Obdalor.Game;
using Xunit;

namespace Obdalor.Tests
{
	public class VDPlayerTests
	{
		[Fact]
		public void MovesGoAlongTheYawAtTheVelocity()
		{
			VDPlayer player = new VDPlayer();
			player.Move(VDPlayer.Movement.Forward, 2);
			player.Move(VDPlayer.Movement.StrafeRight, 3);
			player.Move(VDPlayer.Movement.Backward, 0.5);
			player.Move(VDPlayer.Movement.StrafeLeft, 1);
			// Forward 2 and back 0.5 along Z give 1.5, and right 3 and left 1 along X give 2.
			Assert.Equal(2f, player.Location.X, 4);
			Assert.Equal(1.5f, player.Location.Z, 4);
			// A quarter turn right: forward now runs along +X, at twice the speed.
			player.UpdateDirection(VDGraphics.MouseLook.Right, 157);
			player.Velocity = 2f;
			player.Move(VDPlayer.Movement.Forward, 1);
			// 157 / 100 = 1.57 radians is about a quarter turn, so Forward 1 at velocity 2 adds 2
			// to X: 2 + 2 = 4.
			Assert.Equal(4f, player.Location.X, 2);
			Assert.Equal(1.5f, player.Location.Z, 2);
			Assert.Equal(0f, player.Location.Y);
		}

		[Fact]
		public void MouseTurnsAddAHundredthOfTheSpeedWithTheSignOfTheDirection()
		{
			VDPlayer player = new VDPlayer();
			player.UpdateDirection(VDGraphics.MouseLook.Up, 10);
			player.UpdateDirection(VDGraphics.MouseLook.Down, -30);
			player.UpdateDirection(VDGraphics.MouseLook.Left, -20);
			player.UpdateDirection(VDGraphics.MouseLook.Right, 5);
			player.UpdateDirection(VDGraphics.MouseLook.Stasis, 100);
			// Pitch is 0.1 - 0.3 = -0.2 and yaw is -0.2 + 0.05 = -0.15, while Stasis adds nothing
			// even at speed 100.
			Assert.Equal(-0.2f, player.Direction.Y, 4);
			Assert.Equal(-0.15f, player.Direction.X, 4);
		}
	}
}
