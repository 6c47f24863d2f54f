using System.Collections;
using ImmortalSword.Battle.Damage;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Player;
using SelmeTix.Time;
using UnityEngine;
using UnityEngine.U2D;

namespace ImmortalSword.Asset
{
    /// <summary>
    /// Loads the game's assets from the Resources folders, asynchronously. A Load* without a result
    /// argument starts the load at once and returns the result to yield on; a Load* given a result
    /// returns the load itself for the caller to yield on, and fills that result. A component type
    /// is the component on the root of the loaded prefab. A missing asset gives a null Value.
    /// </summary>
    public static class Loader
    {
        public static YieldResult<AudioClip> LoadSound(string path)
        {
            return Start<AudioClip>("Sound/" + path);
        }

        public static YieldResult<AudioClip> LoadMusic(string path)
        {
            return Start<AudioClip>("Music/" + path);
        }

        /// <summary>
        /// The effect prefab; its root may carry a ParticleSystem or an EffectAnimator.
        /// </summary>
        public static YieldResult<GameObject> LoadEffect(string path)
        {
            return Start<GameObject>("Effect/" + path);
        }

        public static YieldResult<T> LoadConfig<T>(string name) where T : ScriptableObject
        {
            return Start<T>("Config/" + name);
        }

        /// <summary>
        /// The floating damage number.
        /// </summary>
        public static YieldResult<DamageView> LoadDamage()
        {
            return Start<DamageView>("Damage/Damage");
        }

        /// <summary>
        /// The floating heal number.
        /// </summary>
        public static YieldResult<DamageView> LoadAdd()
        {
            return Start<DamageView>("Damage/Add");
        }

        public static YieldResult<Sprite> LoadSeasonSprite(string season)
        {
            return Start<Sprite>("Season/" + season);
        }

        public static YieldResult<Sprite> LoadSceneBackGround(string season)
        {
            return Start<Sprite>("BackGround/" + season);
        }

        public static YieldResult<SpriteAtlas> LoadMonsterAtlas()
        {
            return Start<SpriteAtlas>("Atlas/Monster");
        }

        public static YieldResult<PropUnit> LoadBuff(string name)
        {
            return Start<PropUnit>("Buff/" + name);
        }

        public static IEnumerator LoadSword(string model, YieldResult<Sword> result)
        {
            return Load("Sword/" + model, result);
        }

        /// <summary>
        /// shapeName is a ShapeType name.
        /// </summary>
        public static IEnumerator LoadMonsterBorder(string shapeName, YieldResult<Border> result)
        {
            return Load("Border/" + shapeName, result);
        }

        public static IEnumerator LoadMonster(string name, YieldResult<MonsterUnit> result)
        {
            return Load("Monster/" + name, result);
        }

        /// <summary>
        /// path is relative to a Resources folder; an extension (".prefab") is dropped, as
        /// Resources names its assets without one.
        /// </summary>
        public static IEnumerator LoadAsset<T>(string path, YieldResult<T> result) where T : Object
        {
            return Load(System.IO.Path.ChangeExtension(path, null), result);
        }

        /// <summary>
        /// Runs the load on the Timer, so it goes on whether or not the caller yields on the result.
        /// </summary>
        private static YieldResult<T> Start<T>(string path) where T : Object
        {
            var result = new YieldResult<T>();
            Timer.SetCoroutine(Load(path, result));
            return result;
        }

        private static IEnumerator Load<T>(string path, YieldResult<T> result) where T : Object
        {
            result.Begin();

            // A component is loaded as its prefab and taken from the prefab's root.
            var isComponent = typeof(Component).IsAssignableFrom(typeof(T));
            var request = Resources.LoadAsync(path, isComponent ? typeof(GameObject) : typeof(T));
            yield return request;

            var asset = request.asset;
            if (isComponent && asset)
            {
                asset = ((GameObject)asset).GetComponent(typeof(T));
            }

            result.Complete((T)asset);
        }
    }
}
