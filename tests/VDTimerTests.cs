/*
 * Runs VDTimer through simulated frames of about 10 ms each to check its elapsed time and its
 * once-a-second frame rate.
 */
using System.Diagnostics;
using System.Threading;
using Obdalor.Utility;
using Xunit;

namespace Obdalor.Tests
{
	public class VDTimerTests
	{
		[Fact]
		public void ElapsedTimeIsRealAndTheFrameRateIsAveragedOverEachSecond()
		{
			VDTimer timer = new VDTimer();
			timer.Start();
			Thread.Sleep(100);
			Assert.InRange(timer.ElapsedMilliseconds(), 99, 1000);
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < 800)
			{
				Frame(timer);
			}
			// Counting the first 100 ms sleep, less than a second has passed here, so no rate has
			// been set yet.
			Assert.Equal(0f, timer.FramesPerSecond);
			while (clock.ElapsedMilliseconds < 1200)
			{
				Frame(timer);
			}
			// Frames of a little over 10 ms each.
			Assert.InRange(timer.FramesPerSecond, 40f, 100f);
		}

		private static void Frame(VDTimer timer)
		{
			Thread.Sleep(10);
			timer.ElapsedMilliseconds();
			timer.UpdateFramesPerSecond(30.0f);
		}
	}
}
