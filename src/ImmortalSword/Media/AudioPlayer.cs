/*
 * Plays sound effects and music by numeric id. Each clip is loaded asynchronously on first use and
 * kept in a map, so later plays start at once. The sound repository turns an id into an asset
 * name, a coroutine loads it, and a set of in-flight ids keeps a clip from being loaded twice at
 * the same time. Battle sounds take their id from the sound config, often picked at random from a
 * list. The two button sounds are kept in their own fields and loaded from names in client
 * settings.
 */
using System.Collections;
using System.Collections.Generic;
using SelmeTix.Time;
using UnityEngine;
using ImmortalSword.Data;
using SelmeTix.Media;
using Loader = ImmortalSword.Asset.Loader;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Config;

namespace ImmortalSword.Media
{
    public class AudioPlayer
    {
        private SoundConfig _config;
        /// <summary>
        /// Read from the battle system's arguments on first use and then kept, so later changes to
        /// those arguments are not seen.
        /// </summary>
        private SoundConfig Config
        {
            get
            {
                if (_config == null)
                {
                    _config = BattleSystem.Args.sound;
                }

                return _config;
            }
        }

        private readonly Dictionary<uint, AudioClip> _clipMap;
        private readonly HashSet<uint> _loadingMap;
        private AudioClip _buttonClick;
        private AudioClip _buttonCancel;

        public AudioPlayer()
        {
            _clipMap = new Dictionary<uint, AudioClip>();
            _loadingMap = new HashSet<uint>();
        }

        /// <summary>
        /// Only loaded clips are dropped. Loads still in flight finish and put their clip back in
        /// the map, and the button clips are kept.
        /// </summary>
        public void ClearCache()
        {
            _clipMap.Clear();
        }

        public void PlaySound(uint id)
        {
            // Id 0 plays nothing and starts no load.
            if (id == 0)
            {
                return;
            }

            if (_clipMap.TryGetValue(id, out var clip))
            {
                SelmeTix.Media.Audio.PlaySound(clip);
            }
            else
            {
                // A second request for an id that is still loading is dropped rather than queued,
                // so that play is not heard.
                if (_loadingMap.Contains(id))
                {
                    return;
                }

                _loadingMap.Add(id);
                var path = Repository.Sound.Get(id);
                Timer.SetCoroutine(LoadAndPlaySound(id, path));
            }
        }

        private IEnumerator LoadAndPlaySound(uint assetId, string name)
        {
            var result = Loader.LoadSound(name);
            // Waits until the loader's result is complete before reading its value.
            yield return result;
            var clip = result.Value;
            _clipMap.Add(assetId, clip);
            _loadingMap.Remove(assetId);

            SelmeTix.Media.Audio.PlaySound(clip);
        }

        /// <summary>
        /// Uses the same clip map and in-flight set as PlaySound, so a sound and a music track
        /// share one cache.
        /// </summary>
        public void PlayMusic(uint id)
        {
            if (_clipMap.TryGetValue(id, out var clip))
            {
                SelmeTix.Media.Audio.PlayMusic(clip);
            }
            else
            {
                if (_loadingMap.Contains(id))
                {
                    return;
                }

                _loadingMap.Add(id);
                var path = Repository.Sound.Get(id);
                Timer.SetCoroutine(LoadAndPlayMusic(id, path));
            }
        }

        public void StopMusic()
        {
            SelmeTix.Media.Audio.StopMusic();
        }

        private IEnumerator LoadAndPlayMusic(uint assetId, string name)
        {
            var result = Loader.LoadMusic(name);
            yield return result;
            var clip = result.Value;
            _clipMap.Add(assetId, clip);
            _loadingMap.Remove(assetId);

            SelmeTix.Media.Audio.PlayMusic(clip);
        }

        private IEnumerator LoadAndPlayButtonClick()
        {
            var name = ClientSetting.Instance.GetStringValue("SOUND_DEFAULT_BTNCLICK");
            var result = Loader.LoadSound(name);
            yield return result;
            _buttonClick = result.Value;

            SelmeTix.Media.Audio.PlaySound(_buttonClick);
        }

        public void PlayButtonClick()
        {
            // Unity's object truthiness is false both before loading and after the clip is
            // destroyed. No in-flight guard exists here, so each call made before the first load
            // finishes starts its own load and plays when that load ends.
            if (_buttonClick)
            {
                SelmeTix.Media.Audio.PlaySound(_buttonClick);
            }
            else
            {
                Timer.SetCoroutine(LoadAndPlayButtonClick());
            }
        }

        private IEnumerator LoadAndPlayButtonCancel()
        {
            var name = ClientSetting.Instance.GetStringValue("SOUND_DEFAULT_BTNCANCEL");
            var result = Loader.LoadSound(name);
            yield return result;
            _buttonCancel = result.Value;

            SelmeTix.Media.Audio.PlaySound(_buttonCancel);
        }

        public void PlayButtonCancel()
        {
            if (_buttonCancel)
            {
                SelmeTix.Media.Audio.PlaySound(_buttonCancel);
            }
            else
            {
                Timer.SetCoroutine(LoadAndPlayButtonCancel());
            }
        }

        private void RandomPlaySound(IReadOnlyList<uint> clips)
        {
            // Unity's integer Range excludes the upper bound, so the index runs from 0 to Count -
            // 1. An empty list gives 0, which is out of range.
            var random = UnityEngine.Random.Range(0, clips.Count);
            PlaySound(clips[random]);
        }

        public void PlaySwordEmit()
        {
            RandomPlaySound(Config.swordEmits);
        }

        public void PlaySwordHit()
        {
            RandomPlaySound(Config.swordHits);
        }

        public void PlayMirrorHit()
        {
            RandomPlaySound(Config.mirrorHits);
        }

        public void PlaySwordWeaknessHit()
        {
            PlaySound(Config.swordWeaknessHit);
        }

        public void PlaySwordDefenseHit()
        {
            RandomPlaySound(Config.swordDefenseHits);
        }

        public void PlayLightningHit()
        {
            RandomPlaySound(Config.lightningHits);
        }

        public void PlayDeath()
        {
            RandomPlaySound(Config.deaths);
        }

        public void PlayGameOver(bool win)
        {
            if (win)
            {
                PlaySound(Config.battleWin);
            }
            else
            {
                PlaySound(Config.battleLose);
            }
        }

        public void PlayRecycleSwords(int times)
        {
            // Example: 12 recycled swords give 5 sounds. Zero or a negative count plays none.
            const int maxPlayTimes = 5; // 一次最多播放5次
            if (times > maxPlayTimes)
            {
                times = maxPlayTimes;
            }

            Timer.SetCoroutine(RecycleSwordsRoutine(times));
        }

        private IEnumerator RecycleSwordsRoutine(int times)
        {
            // One WaitForSeconds is reused for every step, so the 5 sounds in that example are 0.2
            // s apart and the last starts at 0.8 s.
            const float waitTime = 0.2f;
            var wait = new WaitForSeconds(waitTime);
            for (var i = 0; i < times; ++i)
            {
                RandomPlaySound(Config.swordRecycles);
                yield return wait;
            }
        }

        public void PlayChainHit()
        {
            PlaySound(Config.chainHit);
        }

        public void PlayFatalHit()
        {
            PlaySound(Config.fatalHit);
        }

        public void PlayFireTrigger()
        {
            PlaySound(Config.fireTrigger);
        }

        public void PlayFrozen()
        {
            PlaySound(Config.frozen);
        }

        public void PlayTornadoTrigger()
        {
            PlaySound(Config.tornadoTrigger);
        }

        public void PlayDevour()
        {
            PlaySound(Config.devour);
        }
    }
}
