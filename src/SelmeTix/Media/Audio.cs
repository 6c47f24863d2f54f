/*
 * Global audio player built on two AudioSources added to its own GameObject: a looping one for
 * music and a one-shot one for sounds. The static API forwards to the instance, so Awake must have
 * run before any call. Switching music off stops the clip but keeps it assigned, so switching it
 * back on starts it from the beginning, while StopMusic clears the clip so a later switch-on plays
 * nothing.
 */
using UnityEngine;
using SelmeTix.Unity;

namespace SelmeTix.Media
{
    public class Audio : StaticBehaviour<Audio>
    {
        #region API

        /// <summary>
        /// 以2D模式播放指定音效。
        /// </summary>
        /// <param name="clip">音效剪辑。</param>
        /// <param name="volumeScale">音量相对于当前音量的缩放。</param>
        public static void PlaySound(AudioClip clip, float volumeScale = 1.0f)
        {
            Inst.PlaySoundInternal(clip, volumeScale);
        }

        /// <summary>
        /// 播放背景音乐。
        /// </summary>
        public static void PlayMusic(AudioClip clip)
        {
            Inst.PlayMusicInternal(clip);
        }

        /// <summary>
        /// 停止当前背景音乐。
        /// </summary>
        public static void StopMusic()
        {
            Inst.StopMusicInternal();
        }

        /// <summary>
        /// 获取或设置音乐的音量。
        /// </summary>
        public static float MusicVolume
        {
            get { return Inst._musicSource.volume; }
            set { Inst._musicSource.volume = value; }
        }

        /// <summary>
        /// 获取或设置音效的音量。
        /// </summary>
        public static float SoundVolume
        {
            get { return Inst._soundSource.volume; }
            set { Inst._soundSource.volume = value; }
        }

        /// <summary>
        /// 获取或设置音乐是否开启。
        /// </summary>
        public static bool MusicOn
        {
            get { return Inst._musicOn; }
            set { Inst.EnableMusic(value); }
        }

        /// <summary>
        /// 获取或设置音效是否开启。
        /// </summary>
        public static bool SoundOn
        {
            get { return Inst._soundOn; }
            set { Inst.EnableSound(value); }
        }

        /// <summary>
        /// 暂停音乐。
        /// </summary>
        public static void PauseMusic()
        {
            Inst.SetMusicPause(true);
        }

        /// <summary>
        /// 恢复音乐。
        /// </summary>
        public static void ResumeMusic()
        {
            Inst.SetMusicPause(false);
        }

        #endregion

        private AudioSource _musicSource;
        private AudioSource _soundSource;
        private bool _musicOn;
        private bool _soundOn;

        private void Awake()
        {
            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicSource.playOnAwake = false;
            _musicSource.loop = true;

            _soundSource = gameObject.AddComponent<AudioSource>();
            _soundSource.playOnAwake = false;
            _soundSource.loop = false;

            _musicOn = true;
            _soundOn = true;
        }

        private void PlaySoundInternal(AudioClip clip, float volumeScale)
        {
            if (!_soundOn) return;

            // PlayOneShot lets sounds overlap on one source, each at the source volume times
            // volumeScale, so SoundVolume scales every sound.
            _soundSource.PlayOneShot(clip, volumeScale);
        }

        public void PlayMusicInternal(AudioClip clip)
        {
            // The clip is stored even while music is off, so switching music on later starts it.
            _musicSource.clip = clip;
            if (_musicOn)
            {
                _musicSource.Play();
            }
        }

        public void StopMusicInternal()
        {
            _musicSource.Stop();
            _musicSource.clip = null;
        }

        private void ApplyMusicEnableChange()
        {
            if (!_musicSource.clip) return;

            if (_musicOn)
            {
                _musicSource.Play();
            }
            else
            {
                _musicSource.Stop();
            }
        }

        private void EnableMusic(bool on)
        {
            // Repeated values return early, so setting MusicOn to true twice does not restart the
            // track.
            if (_musicOn == on) return;

            _musicOn = on;
            ApplyMusicEnableChange();
        }

        private void ApplySoundEnableChange()
        {
            if (!_soundOn)
            {
                // Stop cuts every one-shot still playing; switching sound back on plays nothing
                // until the next PlaySound.
                _soundSource.Stop();
            }
        }

        private void EnableSound(bool enable)
        {
            if (_soundOn == enable) return;

            _soundOn = enable;
            ApplySoundEnableChange();
        }

        private void SetMusicPause(bool pause)
        {
            // While music is off the source is already stopped, so pause and resume do nothing.
            if (!_musicOn) return;

            if (pause)
            {
                _musicSource.Pause();
            }
            else
            {
                _musicSource.UnPause();
            }
        }
    }
}
