/*
 * Plays game audio through three AudioSources added in Awake: a looping one for music, one for
 * voice lines and one for one-shot sound effects. Calls by numeric id go through a clip cache
 * shared by all three kinds; on a miss, a coroutine looks the id up in Data.Repository.Sound,
 * loads the clip through Asset.Loader, caches it and then plays it. Each public static member
 * forwards to the instance reached through Inst, so Awake must have run first. The music and sound
 * flags gate playback, and non-default sound layers are throttled by time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Media
{
    public class Audio : StaticBehaviour<Audio>
    {
        /// <summary>
        /// Minimum seconds between two accepted sounds on the same non-default layer. With the last
        /// play at 9.98 and Time.time at 10.00, 0.02 &lt; 0.03 rejects the sound; at 10.01 it is
        /// accepted.
        /// </summary>
        private const float MinSoundInterval = 0.03f;

        private AudioSource _musicSource;
        private AudioSource _voiceSource;
        private AudioSource _soundSource;

        private bool _musicOn;
        private bool _soundOn;

        /// <summary>
        /// One cache keyed by id for sounds, voices and music alike, so an id loaded as music is
        /// reused as-is if later played as a sound.
        /// </summary>
        private Dictionary<uint, AudioClip> _clipMap;
        /// <summary>
        /// Ids whose load is in flight. A second request for the same id during loading is dropped,
        /// not queued, so only the first request's volume and layer are used.
        /// </summary>
        private HashSet<uint> _loadingMap;

        /// <summary>
        /// Last accepted play time per layer, indexed by the layer cast to int.
        /// </summary>
        private float[] _playTimeRecords;

        public static void PlaySound(uint id, float volume, SoundLayer layer = SoundLayer.Default)
        {
            Inst.PlaySoundInternal(id, volume, layer);
        }

        /// <summary>
        /// Plays at full volume scale, which PlayOneShot multiplies with the sound source's own
        /// volume.
        /// </summary>
        public static void PlaySound(uint id, SoundLayer layer = SoundLayer.Default)
        {
            PlaySound(id, 1f, layer);
        }

        public static void PlaySound(AudioClip clip, float volume, SoundLayer layer = SoundLayer.Default)
        {
            Inst.PlaySoundInternal(clip, volume, layer);
        }

        public static void PlaySound(AudioClip clip, SoundLayer layer = SoundLayer.Default)
        {
            PlaySound(clip, 1f, layer);
        }

        //播放人声
        public static void PlayVoice(uint id)
        {
            Inst.PlayVoiceInternal(id);
        }

        //播放音乐
        public static void PlayMusic(uint id)
        {
            Inst.PlayMusicInternal(id);
        }

        //停止播放音乐
        public static void StopMusic()
        {
            Inst.StopMusicInternal();
        }

        //音乐的音量
        public static float MusicVolume
        {
            // Writes the music source directly and takes effect whatever MusicOn is.
            get => Inst._musicSource.volume;
            set => Inst._musicSource.volume = value;
        }

        //特效的音量
        public static float SoundVolume
        {
            get => Inst._soundSource.volume;
            set => Inst._soundSource.volume = value;
        }

        //人声的音量
        public static float VoiceVolume
        {
            get => Inst._voiceSource.volume;
            set => Inst._voiceSource.volume = value;
        }

        //是否开启音乐
        public static bool MusicOn
        {
            get => Inst._musicOn;
            // Goes through EnableMusic so the source is started or stopped along with the flag.
            set => Inst.EnableMusic(value);
        }

        //是否开启音效
        public static bool SoundOn
        {
            get => Inst._soundOn;
            set => Inst.EnableSound(value);
        }

        public static void PauseMusic()
        {
            Inst.SetMusicPause(true);
        }

        public static void ResumeMusic()
        {
            Inst.SetMusicPause(false);
        }

        public static void ClearCache()
        {
            Inst.ClearCacheInternal();
        }

        protected override void Awake()
        {
            base.Awake();

            _clipMap = new Dictionary<uint, AudioClip>();
            _loadingMap = new HashSet<uint>();
            // Two slots, one per throttled layer index; the Default layer never reads them.
            _playTimeRecords = new[] { 0f, 0f };

            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicSource.playOnAwake = false;
            // Only music loops; voice and sound sources play once.
            _musicSource.loop = true;

            _voiceSource = gameObject.AddComponent<AudioSource>();
            _voiceSource.playOnAwake = false;
            _voiceSource.loop = false;

            _soundSource = gameObject.AddComponent<AudioSource>();
            _soundSource.playOnAwake = false;
            _soundSource.loop = false;

            _musicOn = true;
            _soundOn = true;
        }

        private void ClearCacheInternal()
        {
            // Empties the cached clips only; loads still in flight go on and add their clip
            // afterwards.
            _clipMap.Clear();
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        private void PlaySoundInternal(uint id, float volume, SoundLayer layer)
        {
            // Id 0 and a disabled sound flag return before any load starts, so nothing is fetched
            // while sound is off.
            if (!_soundOn || id == 0) return;

            if (_clipMap.TryGetValue(id, out var clip))
            {
                PlaySoundInternal(clip, volume, layer);
            }
            else
            {
                if (!_loadingMap.Contains(id))
                {
                    StartCoroutine(LoadAndPlaySound(id, volume, layer));
                }
            }
        }

        private IEnumerator LoadAndPlaySound(uint id, float volume, SoundLayer layer)
        {
            var assetPath = Data.Repository.Sound.Get(id);
            // An unknown id ends the coroutine before the id is marked as loading, so later calls
            // retry the lookup.
            if (assetPath == null) yield break;

            _loadingMap.Add(id);

            var result = Asset.Loader.LoadSound(assetPath);
            yield return result;

            // Add assumes the id is absent; the loading set keeps a second coroutine for the same
            // id from starting.
            _clipMap.Add(id, result.Value);
            _loadingMap.Remove(id);

            // Replays through the clip overload, which checks the sound flag and layer throttle
            // again at the moment loading ends.
            PlaySoundInternal(result.Value, volume, layer);
        }

        private bool AcceptSound(SoundLayer layer)
        {
            // Default-layer sounds bypass throttling and leave the records untouched.
            if (layer == SoundLayer.Default)
            {
                return true;
            }

            var time = Time.time;
            bool ret = time - _playTimeRecords[(int)layer] >= MinSoundInterval;
            if (ret)
            {
                // The time is stored only when a sound is accepted, so rejected attempts do not
                // push back the next allowed play.
                _playTimeRecords[(int)layer] = time;
            }
            return ret;
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        private void PlaySoundInternal(AudioClip clip, float volume, SoundLayer layer)
        {
            if (!_soundOn || !AcceptSound(layer)) return;

            _soundSource.PlayOneShot(clip, volume);
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        private void PlayVoiceInternal(uint id)
        {
            if (_clipMap.TryGetValue(id, out var clip))
            {
                PlayVoiceInternal(clip);
            }
            else
            {
                if (!_loadingMap.Contains(id))
                {
                    StartCoroutine(LoadAndPlayVoice(id));
                }
            }
        }

        public void PlayVoiceInternal(AudioClip clip)
        {
            // The clip is assigned even when sound is off; voices share the sound flag.
            _voiceSource.clip = clip;

            if (_soundOn)
            {
                _voiceSource.Play();
            }
        }

        /// <summary>
        /// 加载并播放语音
        /// </summary>
        private IEnumerator LoadAndPlayVoice(uint id)
        {
            var assetPath = Data.Repository.Sound.Get(id);
            if (assetPath == null) yield break;

            _loadingMap.Add(id);

            var result = Asset.Loader.LoadSound(assetPath);
            yield return result;

            _clipMap.Add(id, result.Value);
            _loadingMap.Remove(id);

            PlayVoiceInternal(result.Value);
        }

        /// <summary>
        /// 播放音乐（使用ID）
        /// </summary>
        private void PlayMusicInternal(uint id)
        {
            // Music follows the same cache-then-load path as voices, but loads through LoadMusic.
            if (_clipMap.TryGetValue(id, out var clip))
            {
                PlayMusicInternal(clip);
            }
            else
            {
                if (!_loadingMap.Contains(id))
                {
                    StartCoroutine(LoadAndPlayMusic(id));
                }
            }
        }

        private IEnumerator LoadAndPlayMusic(uint id)
        {
            var assetPath = Data.Repository.Sound.Get(id);
            if (assetPath == null) yield break;

            _loadingMap.Add(id);

            var result = Asset.Loader.LoadMusic(assetPath);
            yield return result;

            _clipMap.Add(id, result.Value);
            _loadingMap.Remove(id);

            PlayMusicInternal(result.Value);
        }

        /// <summary>
        /// 播放音乐
        /// </summary>
        public void PlayMusicInternal(AudioClip clip)
        {
            // Assigning the clip while music is off lets a later MusicOn = true start it through
            // ApplyMusicEnableChange.
            _musicSource.clip = clip;

            if (_musicOn)
            {
                _musicSource.Play();
            }
        }

        public void StopMusicInternal()
        {
            _musicSource.Stop();
            // Clearing the clip keeps a later MusicOn toggle from restarting the stopped track.
            _musicSource.clip = null;
        }

        private void ApplyMusicEnableChange()
        {
            // With no clip assigned, toggling the flag changes nothing audible.
            if (!_musicSource.clip) return;

            if (_musicOn)
            {
                // Play starts the current clip again rather than continuing from where Stop left
                // it.
                _musicSource.Play();
            }
            else
            {
                _musicSource.Stop();
            }
        }

        private void EnableMusic(bool on)
        {
            // Skipping an unchanged value avoids restarting music that is already playing.
            if (_musicOn == on) return;

            _musicOn = on;

            ApplyMusicEnableChange();
        }

        private void ApplySoundEnableChange()
        {
            if (!_soundOn)
            {
                // Stops only one-shot effects on the sound source; a voice already playing
                // continues.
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
            // Pause and resume are ignored while music is disabled, since the source was already
            // stopped.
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
