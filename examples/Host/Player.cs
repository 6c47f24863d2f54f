// The player, played by the host: each time the aim is ready (Controller waits in its ReadyAim state), a
// finger goes down above the hero, is dragged round to this round's angle, held a moment and lifted;
// Controller then throws the swords that way. The player aims at the monster nearest the hero, a few
// degrees off, a different few each round. A volley still out after RecallAfter seconds (a sword flying
// level between the walls never comes down) is called back, as the player does with the recall button.
using System.Reflection;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Player;
using ImmortalSword.LuaApi;
using UnityEngine;

namespace Host
{
    public class Player
    {
        // Angles are degrees from straight up, positive to the left (as Controller measures the aim).
        private static readonly float[] Offsets = { 0f, 3f, -3f, 5f, -5f, 2f, -4f };
        private const float MaxAngle = 75f;

        // Controller keeps its state private; the player only sees that the aim is ready.
        private static readonly FieldInfo ControllerState =
            typeof(Controller).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic);

        private const float Reach = 3f; // world units from the emit point
        private const int DragFrames = 12;
        private const int HoldFrames = 15;
        private const float RecallAfter = 20f;

        private int _frame = -1; // frame of the gesture, -1 while waiting for the aim
        private float _angle;
        private float _releasedAt = -1f; // game time the volley was thrown, -1 once it is called back

        public int Rounds { get; private set; }

        /// <summary>Called before each frame: starts, continues or ends the gesture.</summary>
        public void Play()
        {
            if (_frame < 0)
            {
                if (!AimReady())
                {
                    if (_releasedAt >= 0f && Time.time - _releasedAt > RecallAfter)
                    {
                        Debug.Log($"[Host] the swords are out for {RecallAfter:0} s: the player calls them back");
                        LuaBattle.RecycleSwordImmediately();
                        _releasedAt = -1f;
                    }

                    return;
                }

                _angle = Mathf.Clamp(AngleTo(NearestMonster()) + Offsets[Rounds % Offsets.Length], -MaxAngle, MaxAngle);
                Rounds++;
                Debug.Log($"[Host] player round {Rounds}: {BattleSystem.MonsterLegion.MonsterCount} monsters left; the player " +
                          $"drags the aim to {_angle:0}° and lets {BattleSystem.Immortal.AllSwords.Count} swords go");
                _frame = 0;
            }

            if (_frame < DragFrames + HoldFrames)
            {
                var angle = _angle * Mathf.Min(_frame, DragFrames) / DragFrames;
                InputStandIn.Touch(ScreenPoint(angle));
                _frame++;
            }
            else
            {
                InputStandIn.Release();
                _frame = -1;
                _releasedAt = Time.time;
            }
        }

        private static bool AimReady()
        {
            var controller = BattleSystem.Controller;
            return controller && controller.isActiveAndEnabled && ControllerState.GetValue(controller).ToString() == "ReadyAim";
        }

        /// <summary>The living monster lowest on the field, the next to reach the hero; null if none.</summary>
        private static MonsterUnit NearestMonster()
        {
            MonsterUnit nearest = null;
            foreach (var monster in Object.FindObjectsOfType<MonsterUnit>())
            {
                if (monster.Alive && (nearest == null || monster.Position.y < nearest.Position.y)) nearest = monster;
            }

            return nearest;
        }

        private static float AngleTo(MonsterUnit monster)
        {
            if (monster == null) return 0f;
            var dir = monster.Position - BattleSystem.Immortal.EmitPoint;
            return Mathf.Atan2(-dir.x, dir.y) * Mathf.Rad2Deg;
        }

        /// <summary>The screen point Reach units from the emit point, angle degrees from straight up.</summary>
        private static Vector2 ScreenPoint(float angle)
        {
            var rad = angle * Mathf.Deg2Rad;
            var world = BattleSystem.Immortal.EmitPoint + new Vector3(-Mathf.Sin(rad), Mathf.Cos(rad), 0f) * Reach;
            return Camera.main.WorldToScreenPoint(world);
        }
    }
}
