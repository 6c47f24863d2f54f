/*
 * On start, sets the attached camera's orthographic size to half the battle scene's height, so the
 * full scene height fits vertically.
 */
using UnityEngine;
using ImmortalSword.Battle.Config;

namespace ImmortalSword.Battle
{
    public class AdaptedCamera : MonoBehaviour
    {
        private Camera _camera;

        private void Start()
        {
            _camera = GetComponent<Camera>();
            Adapt();
        }

        private void Adapt()
        {
            SceneConfig scene = BattleSystem.Args.scene;
            _camera.orthographicSize = scene.Size.y * 0.5f;
        }
    }
}
