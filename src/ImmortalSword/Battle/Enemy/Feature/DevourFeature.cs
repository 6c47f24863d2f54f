/*
 * Every round_time_1 rounds, devours up to value_1 monsters overlapping a circle slightly larger
 * than the owner, and shows the countdown on the owner's round label. OnInitial resets the counter
 * and label. Each round trigger advances the count; when it fills, the label resets, the effect
 * and sound play and the scan runs.
 */
using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 侵蚀
    /// 1：每隔若干轮将周围的怪吞噬，并获得对应怪属性
    /// </summary>
    public class DevourFeature : MonsterFeature
    {
        private const int MaxHitResult = 12;
        /// <summary>
        /// Rounds counted since the last devour; reset in OnInitial.
        /// </summary>
        private int roundCount;

        private readonly RaycastHit2D[] _hitResults;

        public DevourFeature()
        {
            _hitResults = new RaycastHit2D[MaxHitResult];
        }

        protected override ITriggerRule TriggerRule => PresetTrigger.RoundTrigger;

        private void DevourRound()
        {
            // Radius is 1.2 times Size, e.g. Size 2 gives 2.4, so the circle reaches past the
            // owner's edge.
            var size = Physics2D.CircleCastNonAlloc(
                MonsterUnit.transform.position,
                MonsterUnit.Size * 1.2f,
                Vector2.zero,
                _hitResults,
                0
            );
            // Fewer than two hits returns without devouring anything.
            if (size < 2)
            {
                return;
            }

            var legion = BattleSystem.MonsterLegion;
            // Cap on successful devours per scan; calls where DevourMonster returns false do not
            // count.
            var max = Data.value_1;
            var count = 0;
            for (var i = 0; i < size; i++)
            {
                // The owner's own collider is skipped.
                if (_hitResults[i].collider == MonsterUnit.Collider)
                {
                    continue;
                }

                var unit = legion.GetUnit(_hitResults[i].collider);
                // A unit that is not a MonsterUnit reaches DevourMonster as null.
                if (legion.DevourMonster(MonsterUnit, unit as MonsterUnit))
                {
                    count++;
                    if (count >= max)
                    {
                        break;
                    }
                }
            }
        }

        protected override void OnInitial()
        {
            var scale = new Vector3(0.75f, 0.75f, 1f);
            MonsterUnit.RoundNode.localScale = scale;
            roundCount = 0;
            MonsterUnit.TxtRound.text = (Data.round_time_1 - roundCount).ToString();
        }

        protected override void OnTrigger()
        {
            Debug.Log("DevourFeature : On Round Start");
            roundCount++;
            MonsterUnit.TxtRound.text = (Data.round_time_1 - roundCount).ToString();
            // For a positive round_time_1 this holds once the count reaches it; with 3 the label
            // reads 2, then 1, and the third round devours.
            if (roundCount / Data.round_time_1 >= 1)
            {
                Debug.Log("DevourFeature : DoDevour");
                // Subtracting rather than zeroing keeps any count above round_time_1.
                roundCount -= Data.round_time_1;
                MonsterUnit.TxtRound.text = Data.round_time_1.ToString();
                Game.EffectPlayer.PlayFeatureTrigger(
                    Type,
                    MonsterUnit.transform,
                    Vector3.zero,
                    Quaternion.LookRotation(MonsterUnit.transform.InverseTransformDirection(Vector3.forward))
                );
                Game.AudioPlayer.PlayDevour();
                DevourRound();
            }
        }
    }
}
