/*
 * Drives the sound-effect list of VDAudio by hand on a bare window, checking how many entries
 * remain after each management pass.
 */
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Obdalor.DirectX;
using Xunit;

namespace Obdalor.Tests
{
	public class VDAudioTests
	{
		[Fact]
		public void FinishedShotsAreDisposedAndEachRemovalSkipsTheNextUntilTheNextPass()
		{
			RunningGame.EnterProgramFolder();
			using (Form owner = new Form())
			{
				VDAudio audio = new VDAudio(owner);
				ArrayList playing = RunningGame.Field<ArrayList>(audio, "soundEffectList");
				audio.PlaySoundEffect();
				audio.PlaySoundEffect();
				audio.PlaySoundEffect();
				// A pass made right after starting leaves all three.
				audio.SoundEffectManagement();
				Assert.Equal(3, playing.Count);
				// The shooting sound lasts a tenth of a second.
				Thread.Sleep(300);
				// Once every sound has ended, one pass leaves a single entry and a second pass
				// empties the list.
				audio.SoundEffectManagement();
				Assert.Equal(1, playing.Count);
				audio.SoundEffectManagement();
				Assert.Empty(playing);
				audio.Shutdown();
			}
		}
	}
}
