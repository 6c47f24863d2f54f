/*
 * On Awake, disables multi-touch, makes sure an AudioListener exists, then initializes Game,
 * preloads effects and initializes BattleSystem, in that order.
 */
using UnityEngine;
using SelmeTix;

namespace ImmortalSword.Battle
{
    public class Initializer : MonoBehaviour
    {
        private void Awake()
        {
            Input.multiTouchEnabled = false;
            if (!FindObjectOfType<AudioListener>())
                gameObject.AddComponent<AudioListener>();
            Game.Initial();
            Game.EffectPlayer.Preload();
            BattleSystem.Initial();
        }
    }
}
