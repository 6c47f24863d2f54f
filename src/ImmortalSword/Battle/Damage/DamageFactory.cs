/*
 * Shows floating numbers from two prefab pools: pool 0 holds Critical views and pool 1 holds every
 * other type. Each shown view is registered with a timeout monitor, which recycles it to the
 * matching pool after RecycleTimeout seconds. Awake starts the loading and deactivates the object,
 * and Display needs that loading to have finished first.
 */
using UnityEngine;
using SelmeTix.Time;
using SelmeTix.Unity;
using ImmortalSword.Common;
using ImmortalSword.Asset;

namespace ImmortalSword.Battle.Damage
{
    public class DamageFactory : MonoBehaviour
    {
        private const int MonitorInitSize = 64;
        private const float RecycleTimeout = 1f;
        private static readonly Vector4 RandomOffset = new Vector4(-0.4f, -0.2f, 0.4f, 0.2f);

        private Transform _trans;
        private Transform _layer;
        private PrefabPool<DamageView>[] _pools;
        private TimeoutMonitor<DamageView> _monitor;

        private void Awake()
        {
            // The load is handed to Timer and runs across frames. Until both prefabs are loaded,
            // _pools stays null.
            Timer.SetCoroutine(Initial());
            gameObject.SetActive(false);
        }

        private System.Collections.IEnumerator Initial()
        {
            _trans = transform;
            _monitor = new TimeoutMonitor<DamageView>(MonitorInitSize, RecycleTimeout, Recycle);

            var layerObj = GameObject.FindGameObjectWithTag("DamageLayer");
            _layer = layerObj.transform;
            var damage = Loader.LoadDamage();
            // Each load is yielded before its Value is read, so the prefab is ready when the pool
            // is built.
            yield return damage;
            var add = Loader.LoadAdd();
            yield return add;
            _pools = new PrefabPool<DamageView>[2]
            {
                new PrefabPool<DamageView>(_trans, damage.Value, MonitorInitSize),
                new PrefabPool<DamageView>(_trans, add.Value, MonitorInitSize)
            };
            _pools[0].Preheat(16);
            _pools[1].Preheat(16);
        }

        public void Display(NumberType type, int value, Vector2 pos)
        {
            // Expired views are recycled only here, when a new number is shown.
            _monitor.CheckTimeouts();
            // For example, a position of (2, 3) lands with x between 1.6 and 2.4 and y between 2.8
            // and 3.2.
            pos.x += Random.Range(RandomOffset.x, RandomOffset.z);
            pos.y += Random.Range(RandomOffset.y, RandomOffset.w);
            var view = type == NumberType.Critical ? _pools[0].Get(_layer, pos) : _pools[1].Get(_layer, pos);
            view.SetType(type);
            view.SetValue(value);
            _monitor.Add(view, RecycleTimeout);
        }

        private void Recycle(DamageView view)
        {
            // The pool is chosen by the same Critical test as in Display, which relies on the
            // view's Type not changing after it is shown.
            if (view.Type == NumberType.Critical)
            {
                _pools[0].Recycle(view);
            }
            else
            {
                _pools[1].Recycle(view);
            }
        }
    }
}
