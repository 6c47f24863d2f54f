/*
 * Singleton component that gives static access to its own transform and to the camera on the
 * object named Stage Camera, both cached in Awake. Awake throws when that object is missing, so
 * the scene must contain it.
 */
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.LuaApi
{
    public class UIEffectLayer : StaticBehaviour<UIEffectLayer>
    {
        private Transform _trans;
        private Camera _camera;
        
        public static Transform Transform { get { return Inst._trans; } }
        public static Camera Camera { get { return Inst._camera; } }
        
        private void Awake()
        {
            _trans = transform;

            GameObject stageCamera = GameObject.Find("Stage Camera");
            if (stageCamera)
                _camera = stageCamera.GetComponent<Camera>();
            else
                throw new System.Exception("Cannot find 'Stage Camera' in scene");
        }
    }
}
