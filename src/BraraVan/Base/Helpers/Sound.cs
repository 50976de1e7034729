using UnityEngine;

namespace BraraVan.Base.Helpers
{
    public static class Sound
    {
        public static float VolumeToDB(float volume)
        {
            if (volume <= 0.0f)
            {
                return -80.0f; // Mute the sound when the volume is zero or negative
            }
            // Amplitude to decibels: 1 gives 0 dB, 0.5 gives about -6 dB.
            return 20.0f * Mathf.Log10(volume);
        }

        public static float DBToVolume(float dB)
        {
            // Inverse of VolumeToDB (0.05 = 1/20); -80 dB gives 0.0001 rather than zero.
            return Mathf.Pow(10.0f, dB * 0.05f);
        }
    }
}
