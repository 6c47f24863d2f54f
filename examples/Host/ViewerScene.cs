// What the UI's 3D viewer and UI effects find in the scene and load, as Unity would have them (this machine
// has no Unity): the "BattleGame" object with its "Camera_ShowSwordModel" camera (RenderImage), FairyGUI's
// "Stage Camera" and the UIEffectLayer (UITweenEffect), and blank placeholder prefabs under the Resources
// paths RenderImage loads (HeroAndSword with its children, Sword_01..12, the heroes), each animator with the
// states the viewer plays.
using UnityEngine;

namespace Host
{
    public static class ViewerScene
    {
        /// <summary>The hero prefabs (Resources paths with extension, as the Lua side names them).</summary>
        public static readonly string[] Heroes = { "Prefabs/Hero/Hero_01.prefab", "Prefabs/Hero/Hero_02.prefab" };

        public static void AddAssets()
        {
            ResourcesStandIn.Add("Prefabs/HeroAndSword/HeroAndSword", MakeHeroAndSword());
            for (var i = 1; i <= 12; i++)
            {
                var name = "Sword_" + i.ToString("00");
                ResourcesStandIn.Add("Prefabs/Sword/" + name, MakeSword(name));
            }

            foreach (var path in Heroes)
            {
                var asset = System.IO.Path.ChangeExtension(path, null);
                var hero = EngineLoop.NewAsset(System.IO.Path.GetFileName(asset));
                hero.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("ShowIdle", "enter", "out", "change", "idle_2");
                ResourcesStandIn.Add(asset, hero);
            }
        }

        /// <summary>Adds the viewer's scene objects to the scene being built.</summary>
        public static void Build()
        {
            var battleGame = new GameObject("BattleGame");
            var showCamera = Child(battleGame, "Camera_ShowSwordModel").AddComponent<Camera>();
            showCamera.transform.localPosition = new Vector3(0f, 1f, -10f);

            // FairyGUI's stage camera: orthographic, 0.02 world units a pixel, centred on the screen.
            var stageCamera = new GameObject("Stage Camera").AddComponent<Camera>();
            stageCamera.orthographic = true;
            stageCamera.orthographicSize = Screen.height / 2f * 0.02f;

            new GameObject("UIEffectLayer").AddComponent<ImmortalSword.LuaApi.UIEffectLayer>();
        }

        private static GameObject MakeHeroAndSword()
        {
            var prefab = EngineLoop.NewAsset("HeroAndSword");
            var swordRoot = Child(prefab, "SwordRoot");
            swordRoot.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("idle", "enter", "change1", "change2", "out");
            for (var i = 1; i <= 6; i++)
            {
                Child(swordRoot, "SwordPosRoot" + i);
            }

            Child(prefab, "HeroRoot");
            Child(prefab, "Background1");
            var bgSwords = Child(Child(prefab, "Background2"), "BgSwordRoot");
            for (var i = 1; i <= 6; i++)
            {
                Child(bgSwords, "BgSword" + i);
            }

            Child(prefab, "SwordShowModelRoot").AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("idle", "ss_enter");
            return prefab;
        }

        private static GameObject MakeSword(string name)
        {
            var prefab = EngineLoop.NewAsset(name);
            var blade = Child(prefab, "Sword");
            blade.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("show_idle", "sword01_idle2");
            Child(blade, "Mesh").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Game/Sword")) { name = name };
            Child(blade, "Trail1").AddComponent<TrailRenderer>();
            Child(blade, "Trail2").AddComponent<TrailRenderer>();
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
