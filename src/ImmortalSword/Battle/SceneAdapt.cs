/*
 * Places this object at an anchor point inside the battle area, which is centered on the origin,
 * then removes the component so it runs only once.
 */
using UnityEngine;
using ImmortalSword.Battle.Config;

namespace ImmortalSword.Battle
{
    /// <summary>
    /// 竖屏战场Adapter。
    /// 根据战场尺寸，动态设置一个锚点
    /// </summary>
    public class SceneAdapt : MonoBehaviour
    {
        [SerializeField] private Vector2 anchor = Vector2.zero;
        [SerializeField] private Vector2 offset = Vector2.zero;
        
        private void Start()
        {
            Adapt();
            Destroy(this);
        }

        private void Adapt()
        {
            Vector2 area = BattleSystem.Args.scene.Size;
            Transform trans = transform;
            Vector3 start = new Vector3 {
                x = -area.x * 0.5f,
                y = -area.y * 0.5f,
                z = trans.position.z
            };

            // The anchor is a fraction of the area measured from its lower-left corner: an area of
            // 10x20 with anchor (0.5, 1) and no offset gives (0, 10).
            Vector3 position = new Vector3(
                start.x + area.x * anchor.x + offset.x,
                start.y + area.y * anchor.y + offset.y,
                start.z);

            trans.position = position;
        }
    }
}
