/*
 * Builds VDGraphics on a plain window with a fresh player and timer. It then checks the world
 * matrix the renderer takes from the player, the vertices of the test quad, and the sprite's
 * scaling and collision rectangle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Obdalor.DirectX;
using Obdalor.Game;
using Obdalor.Utility;
using Xunit;

namespace Obdalor.Tests
{
	public class VDGraphicsTests : IDisposable
	{
		private readonly Form _window = new Form();
		private readonly VDPlayer _player = new VDPlayer();
		private readonly VDGraphics _graphics;

		public VDGraphicsTests()
		{
			RunningGame.EnterProgramFolder();
			_graphics = new VDGraphics(_window, new VDDisplaySettings(), _player, new VDTimer());
		}

		public void Dispose()
		{
			_graphics.Shutdown();
			_window.Dispose();
		}

		[Fact]
		public void TheWorldMovesWithThePlayersLocationAndTurnsAgainstItsYaw()
		{
			_player.Move(VDPlayer.Movement.Forward, 3);
			_player.Move(VDPlayer.Movement.StrafeRight, 2);
			// The two moves put the player at X 2, Z 3 before the world matrix is built.
			Matrix world = RenderedWorld();
			// X and Z add the location to the facing's sine and cosines; Y takes only the pitch.
			Assert.Equal(2f, world.M41, 4);
			Assert.Equal(0f, world.M42, 4);
			Assert.Equal(5f, world.M43, 4);
			_player.UpdateDirection(VDGraphics.MouseLook.Right, 50);
			world = RenderedWorld();
			// A right turn at speed 50 adds 0.5 radians of yaw, which shows up as its cosine and
			// sine in the rotation part.
			Assert.Equal((float)Math.Cos(0.5), world.M11, 4);
			Assert.Equal((float)Math.Sin(0.5), world.M13, 4);
		}

		[Fact]
		public void TheTestQuadIsTwoTrianglesOfTenByTenWidenedByTheAspectRatio()
		{
			VDTexture texture = new VDTexture(_graphics.Device, 1.5f);
			var corners = texture.Vertices.Select(vertex => (vertex.Position.X, vertex.Position.Y, vertex.Position.Z, vertex.Tu, vertex.Tv));
			// With aspect 1.5 the half-width is 5 × 1.5 = 7.5 and the half-height is 5. The two
			// triangles share the diagonal from (7.5, 5) to (-7.5, -5), and u runs from 0 at +X to
			// 1 at -X.
			Assert.Equal(new[]
			{
				(7.5f, 5f, 0f, 0f, 0f), (-7.5f, -5f, 0f, 1f, 1f), (7.5f, -5f, 0f, 0f, 1f),
				(-7.5f, -5f, 0f, 1f, 1f), (7.5f, 5f, 0f, 0f, 0f), (-7.5f, 5f, 0f, 1f, 0f)
			}, corners);
			texture.Shutdown();
		}

		[Fact]
		public void TheSpriteIsWidenedByTheAspectRatioAndCollidesWhereItIsPlaced()
		{
			VDSprite sprite = _graphics.TestSprite;
			sprite.Draw();
			Assert.Equal(1024f / 768f, _graphics.Sprite.Transform.M11, 4);
			Assert.Equal(1f, _graphics.Sprite.Transform.M22);
			typeof(VDSprite).GetField("_position", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sprite, new Vector3(10.7f, 4f, 0f));
			// 10.7 is cut down to 10 rather than rounded, and the rectangle keeps the sprite's 32
			// pixel size without the aspect scaling.
			Assert.Equal(new Rectangle(10, 4, 32, 32), sprite.CollisionRectangle);
		}

		private Matrix RenderedWorld()
		{
			_graphics.CalculateNewWorldView();
			_graphics.Render();
			return _graphics.Device.Transform.World;
		}
	}
}
