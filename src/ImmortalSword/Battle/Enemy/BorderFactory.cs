/*
 * Keeps one PrefabPool of Border prefabs per shape and hands out borders of a random shape at a
 * random rotation. The pools are filled by a coroutine started in Awake. They are indexed by the
 * integer value of ShapeType, which Initial uses to load each shape by name and Recycle uses to
 * return a border to its own pool.
 */
using System.Collections;
using ImmortalSword.Asset;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public class BorderFactory : MonoBehaviour
    {
        private const int MaxPoolSize = 64;
        private const int ShapeNumber = 5;

        private PrefabPool<Border>[] _pools;

        private void Awake()
        {
            // Loading is handed to Timer.SetCoroutine rather than run on this component, whose
            // object Start deactivates.
            Timer.SetCoroutine(Initial());
        }

        private void Start()
        {
            gameObject.SetActive(false);
        }

        private IEnumerator Initial()
        {
            _pools = new PrefabPool<Border>[ShapeNumber];
            var trans = transform;
            var result = new YieldResult<Border>();

            for (int i = 0; i < ShapeNumber; ++i)
            {
                // The enum name for index i is used as the asset name, so ShapeType values must
                // run from 0 to ShapeNumber - 1. The single YieldResult is reused: its Value is
                // read right after each load, before the next load overwrites it.
                var shapeName = ((ShapeType)i).ToString();
                yield return Loader.LoadMonsterBorder(shapeName, result);
                _pools[i] = new PrefabPool<Border>(trans, result.Value, MaxPoolSize);
            }
        }

        public Border RandomMake(Transform parent)
        {
            // Random.Range with int arguments excludes the upper bound, giving indexes 0 to 4. A
            // pool can only be used once Initial has loaded it.
            var borderIdx = Random.Range(0, ShapeNumber);
            var borderAngle = Random.Range(0f, 360f);
            var rot = Quaternion.Euler(0, 0, borderAngle);
            return _pools[borderIdx].Get(parent, Vector3.zero, rot);
        }

        public void Recycle(Border border)
        {
            var index = (int)border.ShapeType;
            _pools[index].Recycle(border);
        }
    }
}
