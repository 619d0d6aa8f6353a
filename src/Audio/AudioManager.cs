using System;
using System.Collections;
using UnityEngine;

namespace Audio
{
    /// <summary>
    /// Plays the music and the sound effects. One instance is kept across scenes.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        [SerializeField] private AudioSource musicSource;
        [SerializeField] private AudioSource effectSource;
        [SerializeField] private AudioClip chessMusic;
        [SerializeField] private AudioClip[] chessSounds;
        [SerializeField] private AudioClip[] fightingSounds;

        private float musicVolume;
        private float chessMusicTimestamp;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            musicVolume = musicSource.volume;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Plays the clip of that name from the group "chess" or "fighting"
        /// </summary>
        public void PlayOneShot(string clipName, string group)
        {
            AudioClip[] clips = group == "chess" ? chessSounds : fightingSounds;
            AudioClip clip = Array.Find(clips, c => c.name == clipName);

            if (clip == null)
            {
                Debug.LogWarning("No sound " + clipName + " in " + group);
                return;
            }

            effectSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Starts the chess music where SetTimestampChessMusic left it, ending a fade still running
        /// </summary>
        public void StartChessMusic()
        {
            StopAllCoroutines();
            musicSource.volume = musicVolume;
            musicSource.clip = chessMusic;
            musicSource.Play();
            musicSource.time = chessMusicTimestamp;
        }

        public void SetTimestampChessMusic()
        {
            chessMusicTimestamp = musicSource.time;
        }

        public IEnumerator MusicFadeOut(float seconds)
        {
            while (musicSource.volume > 0)
            {
                musicSource.volume -= musicVolume * Time.deltaTime / seconds;
                yield return null;
            }

            musicSource.Stop();
            musicSource.volume = musicVolume;
        }
    }
}
