using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;

namespace Obdalor.DirectX
{
    /// <summary>
    /// Owns the DirectSound device, the shooting sound template and its playing copies, and the
    /// looping background track.
    /// </summary>
    class VDAudio
    {
        #region Member Objects
        private Device soundDevice;
        private SecondaryBuffer soundEffect;
        // Stores all soundeffects being played
        private ArrayList soundEffectList;
        // Stores background music
        private Audio music;
        #endregion

        #region Constructors
        public VDAudio(Control owner)
        {
            this.soundDevice = new Device();
            // Priority level needs the owner window's handle, so the form must exist before this
            // runs.
            this.soundDevice.SetCooperativeLevel(owner, CooperativeLevel.Priority);
            BufferDescription bufferDescription = new BufferDescription();
            bufferDescription.ControlEffects = false;
            this.soundEffect = new SecondaryBuffer("../../soundeffect.wav", bufferDescription, soundDevice);
            // Initializes the array that will hold all soundeffect objects.
            this.soundEffectList = new ArrayList();
            // Initializes the background music
            this.music = new Audio("../../title.mp3");
            // Plays the background music
            this.music.Play();

        }
        #endregion

        #region Functions

        /// <summary>
        /// Plays a copy of the shooting sound and keeps it until it has finished.
        /// </summary>
        public void PlaySoundEffect()
        {
                // Playing a clone lets shots overlap; reusing one buffer would restart the sound
                // on each press.
                SecondaryBuffer clone = this.soundEffect.Clone(this.soundDevice);
                clone.Play(0,BufferPlayFlags.Default);
                soundEffectList.Add(clone);
        }

        /// <summary>
        /// Disposes copies that have stopped. Removing at index i moves the next item down to i, so
        /// it is not checked until the next call.
        /// </summary>
        public void SoundEffectManagement()
        {
            if (soundEffectList.Count > 0)
            {
                for (int i = 0; i < soundEffectList.Count; i++)
                {
                    SecondaryBuffer temp = (SecondaryBuffer)soundEffectList[i];
                    if (!temp.Status.Playing)
                    {
                        temp.Dispose();
                        soundEffectList.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// Disposes the playing copies and the sound effect template before the device, then the
        /// music.
        /// </summary>
        public void Shutdown()
        {
            foreach (SecondaryBuffer temp in soundEffectList)
            {
                temp.Dispose();
            }
            soundEffectList.Clear();
            if (soundEffect != null)
            {
                soundEffect.Dispose();
                soundEffect = null;
            }
            if (soundDevice != null)
            {
                soundDevice.Dispose();
                soundDevice = null;
            }
            if (music != null)
            {
                music.Dispose();
                music = null;
            }
        }
        #endregion
    }
}
