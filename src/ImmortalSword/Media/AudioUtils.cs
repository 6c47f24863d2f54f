/*
 * Plays the game's UI and battle sounds through Audio.PlaySound, either by numeric sound id or by
 * a loaded clip. The default click clip is loaded lazily through Loader on first use and then kept
 * in a static field. Most battle cues pick a random id from a fixed table for that cue. Sword
 * recycling plays a short, capped burst of cues spaced in time by a coroutine run through Timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Asset;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ImmortalSword.Media
{
    public static class AudioUtils
    {
        private const string DefaultClick = "UISound/ui_select_button_01";
        /// <summary>
        /// Null until the first load completes; once it is set, later clicks play it directly with
        /// no load.
        /// </summary>
        private static AudioClip _defaultClick;

        public static void PlayDefaultClick()
        {
            if (_defaultClick != null)
            {
                Audio.PlaySound(_defaultClick, SoundLayer.Default);
                return;
            }

            // Each call made before a load finishes starts its own load coroutine, and each of
            // those plays the click once its load returns.
            Timer.SetCoroutine(LoadAndPlayDefaultClick());
        }

        private static IEnumerator LoadAndPlayDefaultClick()
        {
            var result = Loader.LoadSound(DefaultClick);
            yield return result;

            _defaultClick = result.Value;
            Audio.PlaySound(_defaultClick, SoundLayer.Default);
        }

        #region Battle

        private static readonly uint[] SwordEmits = {50, 51, 52};
        private static readonly uint[] SwordHits = {53, 54, 55, 56};
        private static readonly uint[] MirrorHits = {72, 73, 74};
        private static readonly uint[] DefenseHits = {58, 59};
        private static readonly uint[] LightningHits = {60, 61, 62};
        private static readonly uint[] SwordRecycles = {76, 77, 78};
        private static readonly uint[] Deaths = {63, 64};

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so n runs from 0 to Count - 1;
        /// with the three-entry SwordEmits table each id has an equal chance.
        /// </summary>
        private static void RandomPlaySound(IReadOnlyList<uint> list)
        {
            var n = Random.Range(0, list.Count);
            Audio.PlaySound(list[n], SoundLayer.Battle);
        }

        public static void PlaySwordEmit()
        {
            RandomPlaySound(SwordEmits);
        }

        public static void PlaySwordHit()
        {
            RandomPlaySound(SwordHits);
        }

        public static void PlayMirrorHit()
        {
            RandomPlaySound(MirrorHits);
        }

        public static void PlaySwordDefenseHit()
        {
            RandomPlaySound(DefenseHits);
        }

        public static void PlayLightningHit()
        {
            RandomPlaySound(LightningHits);
        }

        public static void PlayDeath()
        {
            RandomPlaySound(Deaths);
        }

        public static void PlaySwordWeaknessHit()
        {
            Audio.PlaySound(57, SoundLayer.Battle);
        }

        public static void PlayGameOver(bool win)
        {
            if (win)
            {
                Audio.PlaySound(65, SoundLayer.Default);
                return;
            }

            Audio.PlaySound(66, SoundLayer.Default);
        }

        public static void PlayRecycleSwords(int times)
        {
            // Caps the burst at five cues: a request of 8 plays 5 cues 0.1 s apart, so the last
            // starts about 0.4 s after the first. A count of zero or less plays nothing.
            if (times > 5)
                times = 5;

            Timer.SetCoroutine(RecycleSwordsRoutine(times));
        }

        private static IEnumerator RecycleSwordsRoutine(int times)
        {
            // One WaitForSeconds is built per burst and yielded on every pass.
            var wait = new WaitForSeconds(0.1f);
            for (var i = 0; i < times; ++i)
            {
                RandomPlaySound(SwordRecycles);
                yield return wait;
            }
        }

        public static void PlayChainHit()
        {
            Audio.PlaySound(67, SoundLayer.Battle);
        }

        public static void PlayFatalHit()
        {
            Audio.PlaySound(68, SoundLayer.Default);
        }

        public static void PlayFireTrigger()
        {
            Audio.PlaySound(69, SoundLayer.Default);
        }

        public static void PlayFrozen()
        {
            Audio.PlaySound(70, SoundLayer.Default);
        }

        public static void PlayTornadoTrigger()
        {
            Audio.PlaySound(71, SoundLayer.Default);
        }

        public static void PlayDevour()
        {
            Audio.PlaySound(75, SoundLayer.Default);
        }

        #endregion
    }
}
