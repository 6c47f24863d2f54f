/*
 * Plays battle effects from the prefabs in an effect config asset. Each effect goes under the
 * battle system's effect layer or under a given transform, and the library's uint handle is
 * returned where callers need to stop it. Preload must run, and its coroutine must finish, before
 * any play method, because they all read the config. Rune prefabs are registered under their
 * object name in a string map, so callers turn a name into an int id with StringToHash and pass
 * that id to PlayRune. Kill hits also set a shake flag on the main camera's shake component.
 */
using System;
using System.Collections.Generic;
using SelmeTix.Algorithm;
using SelmeTix.Media;
using UnityEngine;
using Loader = ImmortalSword.Asset.Loader;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Enemy.Feature;

namespace ImmortalSword.Media
{
    /// <summary>
    /// 游戏特效
    /// </summary>
    public class EffectPlayer
    {
        private const string ConfigName = "effect";
        private readonly StringMap<GameObject> _effectMap;
        private CameraShake _shake;
        private EffectConfig _config;

        /// <summary>
        /// Looked up on the main camera on first access, and again on every access while it is
        /// still missing. Throws when no such component is found.
        /// </summary>
        private CameraShake Shake
        {
            get
            {
                if (!_shake)
                {
                    var cam = Camera.main;
                    if (cam)
                    {
                        _shake = cam.transform.GetComponent<CameraShake>();
                    }
                }

                if (!_shake)
                {
                    throw new Exception("Cannot find 'CameraShake' component");
                }

                return _shake;
            }
        }

        public EffectPlayer()
        {
            _effectMap = new StringMap<GameObject>();
        }

        public int StringToHash(string key)
        {
            return _effectMap.StringToHash(key);
        }

        public void Preload()
        {
            SelmeTix.Time.Timer.SetCoroutine(Initial());
        }

        private System.Collections.IEnumerator Initial()
        {
            var result = Loader.LoadConfig<EffectConfig>(ConfigName);
            yield return result;
            _config = result.Value;

            // Registering by prefab name gives each rune the next free id in list order, unless
            // that name was already hashed.
            foreach (var obj in _config.runes)
            {
                _effectMap.Add(obj.name, obj);
            }

            foreach (var obj in _config.pointHits)
            {
                // Preheat gets a count of 3 for each hit prefab and 5 for the kill effect.
                SelmeTix.Media.Effect.Preheat(obj, 3);
            }
            SelmeTix.Media.Effect.Preheat(_config.lineHit, 3);
            SelmeTix.Media.Effect.Preheat(_config.columnHit, 3);
            SelmeTix.Media.Effect.Preheat(_config.kill, 5);
        }

        public void ClearCache()
        {
            SelmeTix.Media.Effect.Clear();
            // The id effects (seasons) too: an instance left in the unloaded scene is destroyed
            // with it, and must not go back to the pool.
            Effect.Clear();
        }

        /// <summary>
        /// 从索引取出随机特效并播放
        /// </summary>
        private static void RandomPlay(IReadOnlyList<GameObject> effects, ref Vector3 pos, ref Vector3 dir)
        {
            var random = UnityEngine.Random.Range(0, effects.Count);
            var prefab = effects[random];
            var layer = BattleSystem.EffectLayer;
            // Flattening z puts the effect on the 2D plane. Because pos is passed by reference,
            // the caller's variable changes too, and PlayHit passes its own parameter.
            pos.z = 0;
            // Keeps local z on world forward and turns local up toward dir, so the hit faces its
            // direction in the plane.
            var rot = Quaternion.LookRotation(Vector3.forward, dir);
            SelmeTix.Media.Effect.PlayOnParent(prefab, layer, pos, rot);
        }

        /// <summary>
        /// 播放打击特效
        /// </summary>
        public void PlayHit(Vector3 pos, Vector3 dir)
        {
            RandomPlay(_config.pointHits, ref pos, ref dir);
        }

        /// <summary>
        /// 播放死亡烟雾特效
        /// </summary>
        public void PlaySmoke(Vector3 pos)
        {
            var layer = BattleSystem.EffectLayer;
            SelmeTix.Media.Effect.PlayOnParent(_config.smoke, layer, pos);
        }

        public void PlayHitDead(Vector2 pos)
        {
            var prefab = _config.kill;
            var layer = BattleSystem.EffectLayer;
            // A random spin of 0 to 180 degrees about z varies each kill effect.
            var z = UnityEngine.Random.Range(0f, 180f);
            var rot = Quaternion.Euler(0f, 0f, z);
            SelmeTix.Media.Effect.PlayOnParent(prefab, layer, pos, rot);
            Shake.BisOnShake = true;
        }

        public void PlayLineHit(int line)
        {
            var layer = BattleSystem.EffectLayer;
            var pos = BattleSystem.MonsterLegion.LineCenter(line);
            SelmeTix.Media.Effect.PlayOnParent(_config.lineHit, layer, pos);
        }

        public void PlayColumnHit(int ln, int col)
        {
            var layer = BattleSystem.EffectLayer;
            var pos = BattleSystem.MonsterLegion.ColumnCenter(ln, col);
            SelmeTix.Media.Effect.PlayOnParent(_config.columnHit, layer, pos);
        }

        public void PlayChainHit(Vector2 start, Vector2 end)
        {
            var layer = BattleSystem.EffectLayer;
            var dir = end - start;
            // Local z points from start to end and is scaled by the distance, so the prefab's
            // unit-long axis spans the chain. From start (0,0) to end (3,4) the scale is (1,1,5).
            var rot = Quaternion.LookRotation(dir, Vector3.forward);
            var len = new Vector3(1, 1, dir.magnitude);
            SelmeTix.Media.Effect.PlayOnParent(_config.chainHit, layer, start, rot, len);
        }

        /// <summary>
        /// 播放特性触发特效
        /// </summary>
        public uint PlayFeatureTrigger(FeatureType type, Transform parent, Vector3 localPos = default, Quaternion localRotation = default, float recycleTime = 0f)
        {
            GameObject prefab = null;
            // Linear search in which the first config entry with the matching type wins.
            for (var i = 0; i < _config.features.Length; ++i)
            {
                if (_config.features[i].type == type)
                {
                    prefab = _config.features[i].effect;
                    break;
                }
            }

            if (prefab == null)
            {
                // Returns 0 when the config has no effect for the type, and then no timeout is
                // set.
                return 0;
            }

            var uid = SelmeTix.Media.Effect.PlayOnParent(prefab, parent, localPos, localRotation);
            if (recycleTime > 0)
            {
                // When recycleTime is positive, the effect is stopped by its handle after that
                // delay. Otherwise the caller must stop it.
                SelmeTix.Time.Timer.SetTimeout(recycleTime, () =>
                {
                    SelmeTix.Media.Effect.Stop(uid);
                });
            }

            return uid;
        }

        public uint PlayTreatLine(Transform parent, Vector3 dest)
        {
            // The effect is parented, so the world direction to dest is turned into the parent's
            // local space before the rotation is built. Local z is then stretched to the distance.
            var dir = dest - parent.position;
            var rot = Quaternion.LookRotation(parent.InverseTransformDirection(dir), Vector3.back);
            return SelmeTix.Media.Effect.PlayOnParent(_config.treatLine, parent, Vector3.zero, rot, new Vector3(1, 1, dir.magnitude));
        }

        public uint PlayBuffDevour(Transform parent)
        {
            // Converting world forward into parent space keeps the effect facing world forward
            // however the parent is turned.
            var rot = Quaternion.LookRotation(parent.InverseTransformDirection(Vector3.forward));
            return SelmeTix.Media.Effect.PlayOnParent(_config.devourBuff, parent, Vector3.zero, rot);
        }

        /// <summary>
        /// 播放符文特效: a rune over the whole field, at the origin of the effect layer.
        /// </summary>
        public void PlayRune(int id)
        {
            PlayRune(id, Vector2.zero);
        }

        /// <summary>
        /// 播放符文特效
        /// </summary>
        public void PlayRune(int id, Vector2 pos)
        {
            // Negative ids play nothing, including the -1 that StringToHash returns for a null or
            // empty name.
            if (id < 0)
            {
                return;
            }

            // Get throws for an id beyond the map's capacity. An id in range whose slot was never
            // set yields null, which leads to the exception below.
            var prefab = _effectMap.Get(id);
            if (prefab == null)
            {
                throw new Exception(string.Format("Rune effect not found: {0}", id));
            }

            var layer = BattleSystem.EffectLayer;
            SelmeTix.Media.Effect.PlayOnParent(prefab, layer, pos);
        }

        /// <summary>
        /// 播放符文特效
        /// </summary>
        public uint PlayRune(int id, Transform parent)
        {
            if (id < 0)
            {
                return 0;
            }

            var prefab = _effectMap.Get(id);
            if (prefab == null)
            {
                throw new Exception(string.Format("Rune effect not found: {0}", id));
            }

            // The handle is returned so the caller can stop the rune later.
            return SelmeTix.Media.Effect.PlayOnParent(prefab, parent);
        }

        public void Stop(uint id)
        {
            SelmeTix.Media.Effect.Stop(id);
        }

        public void StopAll()
        {
            SelmeTix.Media.Effect.StopAll();
        }

        public void StopEmit(uint id)
        {
            SelmeTix.Media.Effect.StopEmit(id);
        }

        /// <summary>
        /// 游戏主进程销毁时调用
        /// </summary>
        public void OnGameRelease()
        {
            StopAll();
        }
    }
}
