using UnityEngine;

namespace BraraVan.Base
{
    /// <summary>
    /// Background music: one track at a time, faded over from the one before, on an object that
    /// lives on across scene loads.
    /// </summary>
    public class Music : MonoBehaviour
    {
        public static float globalVolume = 1f;

        private static Music inst;

        private AudioSource current, previous;
        private float volume, previousVolume, fadeTime, fadeStart;

        /// <summary>
        /// Fades from the playing track to the clip (null fades out) over fadeTime, at volume
        /// times globalVolume.
        /// </summary>
        public static void Play(AudioClip clip, float volume, float fadeTime)
        {
            if (inst == null)
            {
                var go = new GameObject("MUSIC");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<Music>();
            }

            if (inst.previous != null)
                Destroy(inst.previous);
            inst.previous = inst.current;
            inst.previousVolume = inst.volume;
            inst.current = null;
            if (clip != null)
            {
                inst.current = inst.gameObject.AddComponent<AudioSource>();
                inst.current.clip = clip;
                inst.current.loop = true;
                inst.current.volume = 0f;
                inst.current.Play();
            }
            inst.volume = volume;
            inst.fadeTime = fadeTime;
            inst.fadeStart = Time.time;
        }

        private void Update()
        {
            float t = fadeTime > 0f ? Mathf.Clamp01((Time.time - fadeStart) / fadeTime) : 1f;
            if (current != null)
                current.volume = t * volume * globalVolume;
            if (previous != null)
            {
                previous.volume = (1f - t) * previousVolume * globalVolume;
                if (t >= 1f)
                {
                    Destroy(previous);
                    previous = null;
                }
            }
        }
    }
}
