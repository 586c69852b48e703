using System;
using System.IO;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using SelfUI.Enums;

namespace SelfUI.Utilities
{
    /// <summary>
    /// Plays the kiosk's sounds, Resources/Sounds/{type}.wav beside the program, without waiting.
    /// </summary>
    public static class Player
    {
        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        public static void Play(SOUND_TYPE type)
        {
            try
            {
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Sounds", type.ToString().ToLowerInvariant() + ".wav");
                using (var player = new SoundPlayer(path))
                    player.Play();
            }
            catch (Exception)
            {
                // A missing or unplayable sound never stops the kiosk.
            }
        }

        /// <summary>Sets the program's wave volume, 0 to 100, on both channels.</summary>
        public static void SetVolume(int volume)
        {
            uint level = (uint)(Math.Max(0, Math.Min(100, volume)) * 0xFFFF / 100);
            waveOutSetVolume(IntPtr.Zero, level | (level << 16));
        }
    }
}
