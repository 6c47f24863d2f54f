/*
 * Turns the monster's rotation on while the feature is enabled and off when it is disabled or
 * released.
 */
namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 回旋
    /// 1：怪物立绘会不断旋转
    /// </summary>
    public class RotateFeature : MonsterFeature
    {
        protected override void OnEnable()
        {
            MonsterUnit.SetRotate(true);
        }

        protected override void OnDisable()
        {
            MonsterUnit.SetRotate(false);
        }
    }
}
