using CalreFen;
using UnityEngine;

namespace LaserMan
{
    [System.Serializable]
    public class Sound
    {
        public string name;
        public AudioClip clip;
        public float volume = 1;
    }

    public class SoundManager : Simpleton<SoundManager>
    {
        public AudioSource audioSource;
        public Sound[] sounds;

        /// <summary>
        /// A volume of -1 plays the sound at its own volume.
        /// </summary>
        public void PlaySound(string name, float volume = -1)
        {
            Sound sound = System.Array.Find(sounds, s => s.name == name);
            audioSource.PlayOneShot(sound.clip, volume == -1 ? sound.volume : volume);
        }
    }
}
