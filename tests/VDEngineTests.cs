/*
 * Starts the whole program through RunningGame and checks it from outside: its loading messages,
 * window, frame rate, screenshot pixels and projection depth order. Other tests raise key and
 * mouse events on the form and watch the player's location and facing, the shots started by F,
 * shutdown on Escape and the rebuild of graphics, input and audio after minimising. Private parts
 * are read by field name and most values through Run.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.DirectX;
using Obdalor.DirectX;
using Obdalor.Game;
using Obdalor.Utility;
using Xunit;

namespace Obdalor.Tests
{
	/// <summary>
	/// Each job of the running program, started through its own Main.
	/// </summary>
	public class VDEngineTests
	{
		[Fact]
		public void StartLoadsEachPartInOrderThenRunsTheFrameLoop()
		{
			using (RunningGame game = new RunningGame())
			{
				string[] expected =
				{
					"Loading player's settings...", "Loading player...", "Loading timer...", "Loading the window...",
					"Loading Direct3D...", "Loading input devices...", "Loading music and sounds...", "Music: ../../title.mp3",
					"", "Loading successful.  Proceeding to Game Loop."
				};
				// Only the first ten output lines are compared, so anything printed once the loop
				// runs, such as sound lines, is ignored; the empty line comes right after the
				// music line.
				Assert.Equal(expected, game.Output.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Take(expected.Length));
				Assert.Equal(new Size(1024, 768), game.Run(() => game.Form.ClientSize));
				Assert.Equal("Awww shit", game.Run(() => game.Form.Text));
				VDTimer timer = game.Field<VDTimer>("_timer");
				// The first rate shown counts the frames of the first second of play.
				Assert.True(game.WaitUntil(() => timer.FramesPerSecond > 0));
				// Any rate from one to 100000 passes, so the check is only that a real rate was
				// computed.
				Assert.InRange(game.Run(() => timer.FramesPerSecond), 1f, 100000f);
			}
		}

		[Fact]
		public void FrameShowsTheFrameRateTheQuadAndTheScaledSpriteOnBlack()
		{
			using (RunningGame game = new RunningGame())
			{
				VDPlayer player = game.Field<VDPlayer>("_player");
				// Backed away far enough that the quad no longer fills the view.
				game.Run(() => player.Move(VDPlayer.Movement.Backward, 10));
				game.WaitFrames(2);
				Bitmap frame = game.Screenshot();
				AssertShows(frame, 1000, 740, Color.Black);
				AssertShows(frame, 512, 384, Color.FromArgb(128, 128, 128));
				// The 32 pixel sprite is drawn at the origin, 1.333 times as wide as it is high.
				AssertShows(frame, 40, 30, Color.FromArgb(0, 96, 192));
				// At 32 × 1024/768 ≈ 42.7 pixels wide and 32 high, (40, 30) lies inside the sprite
				// while (46, 30) and (40, 34) fall just outside it.
				AssertShows(frame, 46, 30, Color.Black);
				AssertShows(frame, 40, 34, Color.Black);
				// At least one pixel in the 80 by 16 band starting at (400, 20) must be brighter
				// than half; that band is where the frame-rate text is looked for.
				Assert.Contains(Enumerable.Range(400, 80).SelectMany(x => Enumerable.Range(20, 16).Select(y => frame.GetPixel(x, y))), pixel => pixel.GetBrightness() > 0.5f);
				// Nearer points get smaller depth values than farther ones.
				Matrix projection = game.Run(() => game.Field<VDGraphics>("_graphics").Device.Transform.Projection);
				// Each side is the depth of a point at view distance 2 or 100 after dividing by
				// that distance as w.
				Assert.True((2f * projection.M33 + projection.M43) / 2f < (100f * projection.M33 + projection.M43) / 100f);
			}
		}

		[Fact]
		public void HoldingWMovesThePlayerForwardUntilReleased()
		{
			using (RunningGame game = new RunningGame())
			{
				VDPlayer player = game.Field<VDPlayer>("_player");
				game.Raise("OnKeyDown", new KeyEventArgs(Keys.W));
				Assert.True(game.WaitUntil(() => player.Location.Z > 0.1f));
				game.Raise("OnKeyUp", new KeyEventArgs(Keys.W));
				// The Z read just after release must stay the same over three more frames, so
				// movement stops when the key goes up.
				float stopped = game.Run(() => player.Location.Z);
				game.WaitFrames(3);
				Assert.Equal(stopped, game.Run(() => player.Location.Z));
				Assert.Equal(0f, game.Run(() => player.Location.X), 3);
				// A tap across a frame that took half a second moves half a unit.
				game.Run(() =>
				{
					RunningGame.Raise(game.Form, "OnKeyDown", new KeyEventArgs(Keys.W));
					RunningGame.Raise(game.Form, "OnKeyUp", new KeyEventArgs(Keys.W));
					System.Threading.Thread.Sleep(500);
				});
				game.WaitFrames(2);
				// The move is measured from the stopped Z, and the upper bound of 0.7 leaves room
				// for frame time beyond the sleep.
				Assert.InRange(game.Run(() => player.Location.Z) - stopped, 0.5f, 0.7f);
			}
		}

		[Fact]
		public void MovingTheMouseTurnsTheViewVerticallyBeforeHorizontally()
		{
			using (RunningGame game = new RunningGame())
			{
				VDPlayer player = game.Field<VDPlayer>("_player");
				game.Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 100, 100, 0));
				game.WaitFrames(2);
				Vector2 before = game.Run(() => player.Direction);
				game.Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 130, 120, 0));
				game.WaitFrames(2);
				Assert.Equal(before.X, game.Run(() => player.Direction.X));
				// From (100, 100) to (130, 120) the input reports only the vertical 20 as Up,
				// which adds 20 / 100 = 0.2 to the pitch; the sideways 30 is dropped, so the yaw
				// does not change.
				Assert.Equal(before.Y + 0.2f, game.Run(() => player.Direction.Y), 4);
			}
		}

		[Fact]
		public void HoldingFStartsShotsAndFinishedShotsAreDisposed()
		{
			using (RunningGame game = new RunningGame())
			{
				VDAudio audio = game.Field<VDAudio>("_audio");
				ArrayList playing = RunningGame.Field<ArrayList>(audio, "soundEffectList");
				game.Raise("OnKeyDown", new KeyEventArgs(Keys.F));
				// Three sound lines must appear while F is held.
				Assert.True(game.WaitUntil(() => Shots(game) >= 3));
				game.Raise("OnKeyUp", new KeyEventArgs(Keys.F));
				// After release, the wait lasts until every started sound has finished and been
				// removed from the playing list.
				Assert.True(game.WaitUntil(() => playing.Count == 0));
				int shots = Shots(game);
				game.WaitFrames(3);
				Assert.Equal(shots, Shots(game));
			}
		}

		[Fact]
		public void EscapeShutsEverythingDownAndEndsTheProgram()
		{
			using (RunningGame game = new RunningGame())
			{
				VDGraphics graphics = game.Field<VDGraphics>("_graphics");
				VDAudio audio = game.Field<VDAudio>("_audio");
				VDInput input = game.Field<VDInput>("_input");
				// A quick tap: pressed and released between two frames.
				game.Run(() =>
				{
					RunningGame.Raise(game.Form, "OnKeyDown", new KeyEventArgs(Keys.Escape));
					RunningGame.Raise(game.Form, "OnKeyUp", new KeyEventArgs(Keys.Escape));
				});
				Assert.True(game.Ended());
				Assert.Null(game.Failure);
				Assert.Null(graphics.Device);
				Assert.Null(RunningGame.Field<object>(audio, "soundDevice"));
				Assert.Null(RunningGame.Field<object>(input, "_keyboardDevice"));
			}
		}

		[Fact]
		public void MinimisingAndRestoringRebuildsGraphicsInputAndAudio()
		{
			using (RunningGame game = new RunningGame())
			{
				VDGraphics graphics = game.Field<VDGraphics>("_graphics");
				VDInput input = game.Field<VDInput>("_input");
				game.WaitFrames(1);
				game.Run(() => game.Form.WindowState = FormWindowState.Minimized);
				Assert.True(game.WaitUntil(() => game.Form.WindowState == FormWindowState.Minimized));
				game.Run(() =>
				{
					game.Form.WindowState = FormWindowState.Normal;
					game.Form.Activate();
				});
				// The restore is detected by a new VDGraphics object replacing the old one, whose
				// device is then null; input is also a new object.
				Assert.True(game.WaitUntil(() => game.Field<VDGraphics>("_graphics") != graphics));
				Assert.Null(graphics.Device);
				Assert.NotSame(input, game.Field<VDInput>("_input"));
				// The music line appears a second time, so audio was loaded again.
				Assert.Equal(2, Regex.Matches(game.Output, "Music: ../../title.mp3").Count);
				game.WaitFrames(2);
				Assert.NotNull(game.Field<VDGraphics>("_graphics").Device);
			}
		}

		private static int Shots(RunningGame game)
		{
			// Shots are counted as the sound-effect lines in the program's output so far.
			return Regex.Matches(game.Output, "Sound: ../../soundeffect.wav").Count;
		}

		private static void AssertShows(Bitmap frame, int x, int y, Color color)
		{
			// Both colours are rebuilt from their ARGB values, so a named colour and an equal
			// pixel value compare as equal.
			Assert.Equal(Color.FromArgb(color.ToArgb()), Color.FromArgb(frame.GetPixel(x, y).ToArgb()));
		}
	}
}
