/*
 * Fires the battle's visual effects by fixed effect id through Effect, mostly on
 * BattleSystem.EffectLayer, and works out each effect's position, rotation and scale. Hit and
 * death effects are gated by Game.GraphicsConfig. Line-shaped effects are aimed with LookRotation
 * and stretched along local z to their length. Linkers come from a pool of EffectLinker objects
 * built in the static constructor.
 */
using System.Collections.Generic;
using ImmortalSword.Battle;
using SelmeTix.Tween;
using SelmeTix.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ImmortalSword.Media
{
    public static class EffectUtils
    {
        public const int LEVEL_HIGHT = 0;
        public const int LEVEL_LOW = 1;

        private static readonly uint[] PointHits = {1004, 1005, 1006};
        private static TweenEffect _tweenEffect;
        private static readonly PrefabPool<EffectLinker> LinkerPool;
        private static int _effectLevel;

        private static Transform EffectLayer => BattleSystem.EffectLayer;
        static EffectUtils()
        {
            // The template is a new GameObject carrying only an EffectLinker and is kept under the
            // pool's root; 16 is passed to the pool.
            var go = new GameObject("EffectLinker");
            var linker = go.AddComponent<EffectLinker>();
            LinkerPool = new PrefabPool<EffectLinker>("EffectLinkers", linker, 16);
            linker.transform.SetParent(LinkerPool.Root);
        }
        private static void RandomPlay(IReadOnlyList<uint> effects, ref Vector3 pos, ref Vector3 dir)
        {
            var n = Random.Range(0, effects.Count);
            var id = effects[n];

            // Flattens the hit onto the z = 0 plane; pos is PlayHit's own copy, so the caller's
            // vector is unchanged.
            pos.z = 0;
            // Forward stays +z and up follows dir, so the effect is turned within the xy plane to
            // point along the hit direction.
            var rot = Quaternion.LookRotation(Vector3.forward, dir);
            Effect.PlayOnParent(id, EffectLayer, pos, rot);
        }

        public static void PlayHit(Vector3 pos, Vector3 dir)
        {
            if(Game.GraphicsConfig.HitEnable)
                RandomPlay(PointHits, ref pos, ref dir);
        }

        public static void PlayHitDead(Vector2 pos)
        {
            if (Game.GraphicsConfig.DeadEffectEnable)
            {
                var addAngle = UnityEngine.Random.Range(0f, 180f);
                // A random turn about z of up to 180 degrees.
                var rot = Quaternion.Euler(0f, 0f, addAngle);
                Effect.PlayOnParent(1008, EffectLayer, pos, rot);
            }
            // The shake flag is set even when the death effect is disabled.
            BattleSystem.CameraShake.BisOnShake = true;
        }

        public static void PlaySmoke(Vector3 pos)
        {
            Effect.PlayOnParent(1106, EffectLayer, pos);
        }

        public static uint PlayDarkCloud(Vector3 pos)
        {
            return Effect.PlayOnParent(1102, EffectLayer, pos);
        }

        public static void PlayCoin(Vector3 pos)
        {
            Effect.PlayOnParent(1101, EffectLayer, pos);
        }

        public static void PlayLineHit(int line)
        {
            var locPos = BattleSystem.MonsterLegion.LineCenter(line);
            Effect.PlayOnParent(1003, EffectLayer, locPos);
        }

        public static void PlayColumnHit(int ln, int col)
        {
            var locPos = BattleSystem.MonsterLegion.ColumnCenter(ln, col);
            Effect.PlayOnParent(1002, EffectLayer, locPos);
        }

        public static void PlayXShapedLightHit(int ln, int col, Vector3 dir1, Vector3 dir2)
        {
            var locPos = BattleSystem.MonsterLegion.CellPosition(ln, col, 1);
            // Two copies of the same effect at one cell, each aimed along one of the directions,
            // form the X.
            var rot1 = Quaternion.LookRotation(dir1, Vector3.back);
            var rot2 = Quaternion.LookRotation(dir2, Vector3.back);
            Effect.PlayOnParent(1007, EffectLayer, locPos, rot1);
            Effect.PlayOnParent(1007, EffectLayer, locPos, rot2);
        }

        public static void PlayChainHit(Vector2 start, Vector2 end)
        {
            var v2Dir = end - start;
            // Local z points from start to end: a chain from (1,1) to (4,5) has length 5, so the z
            // scale is 5.
            var rot = Quaternion.LookRotation(v2Dir, Vector3.forward);
            var sca = new Vector3(1f, 1f, v2Dir.magnitude);

            Effect.PlayOnParent(1001, EffectLayer, start, rot, sca);
        }

        public static uint PlayTreatLine(Transform parent, Vector3 dest)
        {
            var vec = dest - parent.position;
            // InverseTransformDirection ignores the parent's scale, while the z scale is set from
            // the world distance.
            var lPos = parent.InverseTransformDirection(vec);

            var rot = Quaternion.LookRotation(lPos, Vector3.back);
            var sca = new Vector3(1f, 1f, vec.magnitude);
            return Effect.PlayOnParent(1211, parent, Vector3.zero, rot, sca);
        }

        public static void UpdateTreatLine(uint id, Transform parent, Vector3 dest)
        {
            var vec = dest - parent.position;
            var lPos = parent.InverseTransformDirection(vec);

            var rot = Quaternion.LookRotation(lPos, Vector3.back);
            var sca = new Vector3(1f, 1f, vec.magnitude);
            // Repeats PlayTreatLine's calculation on an existing handle; Effect ignores a handle
            // that has already stopped.
            Effect.UpdateDimension(id, parent, Vector3.zero, rot, sca);
        }

        public static void PlaySuck(Transform parent, Vector3 start)
        {
            // Created on the first call and reused by every later call.
            _tweenEffect ??= new TweenEffect(BattleSystem.EffectLayer, Curve.EaseOut, true);
            _tweenEffect.Emit(1208, parent, start, Vector3.zero, 0.8f);
        }

        public static uint PlayBuffDevour(Transform parent)
        {
            // A local rotation that keeps the effect's forward along world forward, whichever way
            // the parent is turned.
            var lRot = Quaternion.LookRotation(parent.InverseTransformDirection(Vector3.forward));
            return Effect.PlayOnParent(1205, parent, Vector3.zero, lRot);
        }
        
        public static uint PlayFireReviveLight(Transform parent)
        {
            var lRot = Quaternion.LookRotation(parent.InverseTransformDirection(Vector3.forward));
            // One unit along the parent's local z.
            var lPos = new Vector3(0, 0, 1);
            return Effect.PlayOnParent(1202, parent, lPos, lRot);
        }

        public static void PlaySecKill()
        {
            var locPos = new Vector2(0f, 1.5f);
            Effect.PlayOnParent(1210, EffectLayer, locPos);
        }

        public static void PlayDevourEffect(Transform parent)
        {
            Effect.PlayOnParent(1204, parent);
        }
        
        public static void PlayHealEffect(Transform parent, int size)
        {
            var pos = Vector3.zero;
            var rot = Quaternion.identity;
            // Uniform scale from size: a size of 2 gives (2,2,2).
            var sca = new Vector3(size, size, size);
            Effect.PlayOnParent(1212, parent, pos, rot, sca);
        }

        public static void PlayReviveEffect(Transform parent)
        {
            Effect.PlayOnParent(1203, parent);
        }

        public static void PlaySummonEffect(Transform parent)
        {
            Effect.PlayOnParent(1201, parent);
        }
        
        public static void PlayMoveEffect(Transform parent, int size)
        {
            var pos = Vector3.zero;
            var rot = Quaternion.identity;
            var sca = new Vector3(size, size, size);
            Effect.PlayOnParent(1207, parent, pos, rot, sca);
        }

        public static uint PlayOnEffectLayer(uint id, Vector3 pos)
        {
            // Id 0 plays nothing and returns 0, which no real handle uses.
            if (id == 0)
                return 0;

            return Effect.PlayOnParent(id, EffectLayer, pos);
        }

        public static EffectLinker PlayLinker(uint id, Transform src, Transform dest)
        {
            // src is passed to the pool's Get, in line with EffectLinker expecting to sit under
            // the source.
            var linker = LinkerPool.Get(src);
            linker.Initial(id, src, dest);
            return linker;
        }

        public static void StopLinker(EffectLinker linker)
        {
            LinkerPool.Recycle(linker);
            // Release stops the linked effect and clears both transforms once the linker is back
            // in the pool.
            linker.Release();
        }
    }
}
