// The battle scene as Unity would load it (this machine has no Unity): the project settings Unity applies,
// blank placeholder assets under every Resources path Loader asks for, and the scene's objects with their
// components and serialized values. Private [SerializeField] values are set by reflection, as the scene
// file would set them. Every root is made inactive and woken at the end, the Initializer last: its Awake
// runs BattleSystem.Initial, which finds the other objects.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Damage;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Battle.Player;
using ImmortalSword.Common;
using ImmortalSword.Media;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.U2D;

namespace Host
{
    public static class BattleScene
    {
        // The field: 9 units wide on a 1080x1920 screen (16 high), 6 columns of 1.5, 5 enemy and 3 player lines.
        private const float FieldWidth = 9f;
        private const float SwordRadius = 0.2f;

        private static readonly Material SpriteMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };

        private static int Wall => LayerMask.NameToLayer("Wall");
        private static int SwordLayer => LayerMask.NameToLayer("Sword");
        private static int Monster => LayerMask.NameToLayer("Monster");
        private static int Prop => LayerMask.NameToLayer("Prop");
        private static int Hero => LayerMask.NameToLayer("Hero");
        private static int Recycle => LayerMask.NameToLayer("Recycle");

        #region Project settings

        /// <summary>The player's screen and the layer collision matrix (Physics2D settings).</summary>
        public static void ApplyProjectSettings()
        {
            Screen.SetResolution(1080, 1920, true);
            Physics2D.IgnoreLayerCollision(SwordLayer, SwordLayer);
            Physics2D.IgnoreLayerCollision(SwordLayer, Hero);
        }

        #endregion

        #region Assets (Resources folders)

        /// <summary>Registers a blank placeholder asset for every Resources path Loader is asked for.</summary>
        public static void AddAssets()
        {
            // Sound/ and Music/: a short blank clip for each name of the sound table, and the UI clicks.
            foreach (var name in LuaNames("Sound.lua", @"\]\s*=\s*'([^']+)'"))
            {
                ResourcesStandIn.Add("Sound/" + name, Clip(name));
                ResourcesStandIn.Add("Music/" + name, Clip(name));
            }

            ResourcesStandIn.Add("Sound/UISound/ui_select_button_01", Clip("ui_select_button_01"));
            ResourcesStandIn.Add("Sound/UISound/ui_cancel_button_01", Clip("ui_cancel_button_01"));

            // Effect/: a one-second particle effect for each name of the effect table; those the code keeps
            // until it stops them (season, treat line, devour buff) loop.
            var effects = new Dictionary<string, GameObject>();
            foreach (var name in LuaNames("Effect.lua", @"\]\s*=\s*'([^']+)'"))
            {
                var loop = name.StartsWith("fx_season_") || name == "fx_treat_line" || name == "fx_buff_devour";
                effects[name] = Particle(name, loop);
                ResourcesStandIn.Add("Effect/" + name, effects[name]);
            }

            ResourcesStandIn.Add("Config/effect", MakeEffectConfig(effects));

            ResourcesStandIn.Add("Damage/Damage", MakeDamage("Damage"));
            ResourcesStandIn.Add("Damage/Add", MakeDamage("Add"));

            foreach (var season in new[] { "spring", "summer", "autumn", "winter", "night" })
            {
                ResourcesStandIn.Add("Season/" + season, new Sprite { name = season });
            }

            // The monster head atlas: a sprite for every icon, icon2 and type_word of the unit table.
            var atlas = new SpriteAtlas { name = "Monster" };
            foreach (var icon in LuaNames("Monster.lua", @"(?:icon|icon2|type_word)\s*=\s*'([^']+)'"))
            {
                atlas.Add(new Sprite { name = icon });
            }

            ResourcesStandIn.Add("Atlas/Monster", atlas);

            ResourcesStandIn.Add("Buff/Prop", MakeProp());
            foreach (var model in LuaNames("Sword.lua", @"res\s*=\s*'([^']+)'"))
            {
                ResourcesStandIn.Add("Sword/" + model, MakeSword(model));
            }

            foreach (var shape in System.Enum.GetValues<ShapeType>())
            {
                ResourcesStandIn.Add("Border/" + shape, MakeBorder(shape));
            }

            ResourcesStandIn.Add("Monster/Small", MakeMonster("Small"));
            ResourcesStandIn.Add("Monster/Big", MakeMonster("Big"));
        }

        /// <summary>The names a data table of the Lua side gives (the lua folder beside the program).</summary>
        private static IEnumerable<string> LuaNames(string file, string pattern)
        {
            var text = File.ReadAllText(Path.Combine(Application.dataPath, "lua", "Data", file));
            return Regex.Matches(text, pattern).Select(m => m.Groups[1].Value).Distinct().ToList();
        }

        private static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

        /// <summary>A particle effect prefab: one second long, or looping until it is stopped.</summary>
        private static GameObject Particle(string name, bool loop = false)
        {
            var prefab = EngineLoop.NewAsset(name);
            var main = prefab.AddComponent<ParticleSystem>().main;
            main.loop = loop;
            main.duration = 1f;
            return prefab;
        }

        /// <summary>
        /// EffectPlayer's config: the table's prefabs where they match, and the rune effects, which
        /// EffectPlayer looks up by prefab name. Effects the code keeps until it stops them loop.
        /// </summary>
        private static EffectConfig MakeEffectConfig(Dictionary<string, GameObject> effects)
        {
            var config = ScriptableObject.CreateInstance<EffectConfig>();
            config.name = "effect";
            config.pointHits = new[] { effects["fx_point_hit_1"], effects["fx_point_hit_2"], effects["fx_point_hit_3"] };
            config.lineHit = effects["fx_line_hit"];
            config.columnHit = effects["fx_column_hit"];
            config.chainHit = effects["fx_chain_hit"];
            config.kill = effects["fx_hit_dead"];
            config.smoke = effects["fx_smoke"];
            config.treatLine = effects["fx_treat_line"];
            config.devourBuff = effects["fx_buff_devour"];
            config.features = new[]
            {
                new FeatureEffect { type = FeatureType.Treat, effect = effects["fx_heal"] },
                new FeatureEffect { type = FeatureType.Recovery, effect = effects["fx_heal"] },
                new FeatureEffect { type = FeatureType.Devour, effect = effects["fx_devour"] },
                new FeatureEffect { type = FeatureType.FastMove, effect = effects["fx_fast_move"] },
                new FeatureEffect { type = FeatureType.Alpha, effect = Particle("fx_alpha", true) },
                new FeatureEffect { type = FeatureType.Cyclone, effect = Particle("fx_cyclone", true) },
            };
            config.runes = new[]
            {
                Particle("rune_cast"), Particle("rune_hit"), Particle("tornado"),
                Particle("reinforce_white", true), Particle("reinforce_yellow", true), Particle("fire", true),
                Particle("shield", true), Particle("seal", true), Particle("frozen", true),
            };
            return config;
        }

        /// <summary>A floating number: DamageView over a TextMesh.</summary>
        private static GameObject MakeDamage(string name)
        {
            var prefab = EngineLoop.NewAsset(name);
            var text = prefab.AddComponent<TextMesh>();
            Set(prefab.AddComponent<DamageView>(), "text", text);
            return prefab;
        }

        /// <summary>A sword: dynamic body and circle collider on layer Sword, a model with a trail.</summary>
        private static GameObject MakeSword(string name)
        {
            var prefab = EngineLoop.NewAsset(name);
            prefab.layer = SwordLayer;
            var sword = prefab.AddComponent<Sword>(); // with its Rigidbody2D and CircleCollider2D
            prefab.GetComponent<CircleCollider2D>().radius = SwordRadius;

            var model = Child(prefab, "Model");
            AddSprite(model, name);
            Child(model, "Trail").AddComponent<TrailRenderer>();
            Set(sword, "model", model.transform);
            return prefab;
        }

        /// <summary>A monster border: the collider on layer Monster and a view node with three sprites.</summary>
        private static GameObject MakeBorder(ShapeType shape)
        {
            var prefab = EngineLoop.NewAsset(shape.ToString());
            prefab.layer = Monster;
            // The engine stand-in has circle and box colliders; the polygons get a circle.
            if (shape == ShapeType.Square) prefab.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            else prefab.AddComponent<CircleCollider2D>().radius = 0.55f;

            var border = prefab.AddComponent<Border>();
            var view = Child(prefab, "View");
            Set(border, "shapeType", shape);
            Set(border, "viewNode", view.transform);
            Set(border, "sprNormal", AddSprite(Child(view, "Normal"), shape + "_normal"));
            Set(border, "sprWeak", AddSprite(Child(view, "Weak"), shape + "_weak"));
            Set(border, "sprShield", AddSprite(Child(view, "Shield"), shape + "_shield"));
            Set(border, "hole", new Vector2(-30f, 30f));
            return prefab;
        }

        /// <summary>A monster: icon and hurt sprites, the node its border's view goes under, hp number, skill marks.</summary>
        private static GameObject MakeMonster(string name)
        {
            var prefab = EngineLoop.NewAsset(name);
            prefab.layer = Monster;
            var monster = prefab.AddComponent<MonsterUnit>();
            var animator = prefab.AddComponent<Animator>();
            animator.runtimeAnimatorController = AnimatorController(name, "Idle", "Devour");

            var view = Child(prefab, "View");
            var hp = Child(prefab, "Hp", new Vector3(0f, -0.45f, 0f));
            var selectable = Child(prefab, "Selectable");
            AddSprite(selectable, "selectable");
            selectable.SetActive(false);
            var skill = Child(prefab, "Skill", new Vector3(0.45f, 0.45f, 0f));
            var round = Child(skill, "Round");

            Set(monster, "sprIcon", AddSprite(Child(view, "Icon"), null));
            Set(monster, "sprHurt", AddSprite(Child(view, "Hurt"), null));
            Set(monster, "viewNode", view.transform);
            Set(monster, "borderNode", Child(view, "Border").transform);
            Set(monster, "hpNode", hp.transform);
            Set(monster, "hpTween", Child(hp, "Number").AddComponent<ScrollNumber>()); // with its TextMesh
            Set(monster, "selectableMark", selectable);
            Set(monster, "skillNode", skill.transform);
            Set(monster, "skillIcon", AddSprite(Child(skill, "Icon"), null));
            Set(monster, "roundNode", round.transform);
            Set(monster, "txtRound", Child(round, "Text").AddComponent<TextMesh>());
            Set(monster, "animator", animator);
            return prefab;
        }

        /// <summary>A prop: its animator on the root, the icon, and a trigger collider on layer Prop.</summary>
        private static GameObject MakeProp()
        {
            var prefab = EngineLoop.NewAsset("Prop");
            prefab.layer = Prop;
            var prop = prefab.AddComponent<PropUnit>();
            prefab.AddComponent<Animator>().runtimeAnimatorController = AnimatorController("Prop", "Idle", "Place", "Hit");
            Set(prop, "sprIcon", AddSprite(Child(prefab, "Icon"), null));

            var collider = Child(prefab, "Collider").AddComponent<CircleCollider2D>();
            collider.radius = 0.5f;
            collider.isTrigger = true;
            return prefab;
        }

        #endregion

        #region Scene

        /// <summary>Builds the battle scene's objects and wakes them, the Initializer last.</summary>
        public static void Build()
        {
            var roots = new List<GameObject>();
            GameObject Root(string name, int layer = 0)
            {
                var go = new GameObject(name) { layer = layer };
                go.SetActive(false);
                roots.Add(go);
                return go;
            }

            // Main camera: orthographic over the field, shaken by hits; AdaptedCamera fits it to the field.
            var cameraObj = Root("Main Camera");
            cameraObj.tag = "MainCamera";
            cameraObj.transform.position = new Vector3(0f, 0f, -10f);
            var cam = cameraObj.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 8f;
            cameraObj.AddComponent<AudioListener>();
            cameraObj.AddComponent<CameraShake>();
            cameraObj.AddComponent<AdaptedCamera>();

            Root("EffectLayer").tag = "EffectLayer";
            Root("DamageLayer").tag = "DamageLayer";

            AddBattleArgs(Root("BattleArgs"));

            // The field's edges: walls left, right and on top, the Recycle line below the hero.
            AddEdge(Root("LeftWall", Wall), new Vector2(0f, 0.5f), new Vector2(-0.5f, 0f), new Vector2(1f, 40f));
            AddEdge(Root("RightWall", Wall), new Vector2(1f, 0.5f), new Vector2(0.5f, 0f), new Vector2(1f, 40f));
            AddEdge(Root("TopWall", Wall), new Vector2(0.5f, 1f), new Vector2(0f, 0.5f), new Vector2(40f, 1f));
            AddEdge(Root("Recycle", Recycle), new Vector2(0.5f, 0f), Vector2.zero, new Vector2(40f, 2f));

            // The plane Controller casts touches onto (3D, layer Wall).
            Root("TouchPlane", Wall).AddComponent<BoxCollider>().size = new Vector3(40f, 40f, 0.1f);

            AddFactories(Root("FactoryCluster"));
            AddController(Root("Controller"));
            Root("TimeController").AddComponent<TimeController>();
            Root("MonsterLegion").AddComponent<MonsterLegion>();
            AddImmortal(Root("Hero", Hero));

            var proxy = Root("UnityProxy").AddComponent<UnityProxy>();
            proxy.onInit = new UnityEvent();
            proxy.onRelease = new UnityEvent();

            AddSeason(Root("Season"));
            Root("Initializer").AddComponent<Initializer>();

            foreach (var root in roots)
            {
                root.SetActive(true);
            }
        }

        private static void AddBattleArgs(GameObject go)
        {
            var args = go.AddComponent<BattleArgs>();

            args.scene = new SceneConfig();
            Set(args.scene, "width", FieldWidth);
            Set(args.scene, "maxVerticalMargin", 2f);
            Set(args.scene, "minCellHeight", 1.5f);
            Set(args.scene, "matrixColumns", 6);
            Set(args.scene, "enemyLines", 5);
            Set(args.scene, "playerLines", 3);

            args.immortal = new ImmortalConfig();
            Set(args.immortal, "swordSurroundRadius", 0.5f);
            Set(args.immortal, "emitInterval", 0.12f);
            Set(args.immortal, "surroundPeriod", 3f);
            Set(args.immortal, "recycleTimeout", 5f);

            // A pulse: up and back down over the tween.
            var pulse = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            args.monster = new MonsterConfig
            {
                dissolveMat = new Material(Shader.Find("Sprites/Dissolve")) { name = "Dissolve" },
                hurtColor = new Color(1f, 0.2f, 0.2f, 1f),
                scaleCurve = pulse,
                scaleDuration = 0.15f,
                scaleTo = 1.1f,
                hurtCurve = pulse,
                hurtDuration = 0.2f,
                dissolveDuration = 0.5f,
                hpHideDuration = 0.3f,
                moveDuration = 0.3f,
                beDevourDuration = 0.4f,
            };

            args.sword = new SwordConfig
            {
                radius = SwordRadius,
                trailTime = 0.3f,
                emitScale = 1.3f,
                scaleDuration = 0.2f,
                emitSpeed = 20f,
                recycleMinSpeed = 10f,
                recycleAngleSpeed = 720f,
                recycleSlowdown = 10f,
                bezierFactor1 = 0.3f,
                bezierFactor2 = 0.5f,
                runeTriggerInterval = 0.5f,
            };

            // Sound ids of lua/Data/Sound.lua.
            args.sound = new SoundConfig
            {
                swordEmits = new uint[] { 50, 51, 52 },
                swordHits = new uint[] { 53, 54, 55, 56 },
                swordWeaknessHit = 57,
                swordDefenseHits = new uint[] { 58, 59 },
                lightningHits = new uint[] { 60, 61, 62 },
                deaths = new uint[] { 63, 64 },
                mirrorHits = new uint[] { 72, 73, 74 },
                swordRecycles = new uint[] { 76, 77, 78 },
                chainHit = 67,
                fatalHit = 68,
                fireTrigger = 69,
                tornadoTrigger = 71,
                frozen = 70,
                devour = 75,
                battleWin = 65,
                battleLose = 66,
            };
        }

        /// <summary>A solid box collider placed by SceneAdapt at an anchor of the field.</summary>
        private static void AddEdge(GameObject go, Vector2 anchor, Vector2 offset, Vector2 size)
        {
            go.AddComponent<BoxCollider2D>().size = size;
            var adapt = go.AddComponent<SceneAdapt>();
            Set(adapt, "anchor", anchor);
            Set(adapt, "offset", offset);
        }

        private static void AddFactories(GameObject go)
        {
            var cluster = go.AddComponent<FactoryCluster>();
            var monsters = Child(go, "MonsterFactory").AddComponent<MonsterFactory>();
            Set(monsters, "smallPreheat", 6);
            Set(monsters, "bigPreheat", 2);
            Set(monsters, "buffPreheat", 2);
            Set(cluster, "monster", monsters);
            Set(cluster, "border", Child(go, "BorderFactory").AddComponent<BorderFactory>());
            Set(cluster, "sword", Child(go, "SwordFactory").AddComponent<SwordFactory>());
            Set(cluster, "damage", Child(go, "DamageFactory").AddComponent<DamageFactory>());
        }

        /// <summary>The aim: the first preview line on a child (Controller copies it), and its limits.</summary>
        private static void AddController(GameObject go)
        {
            var controller = go.AddComponent<Controller>();
            var line = Child(go, "Line").AddComponent<LineRenderer>();
            line.sharedMaterial = new Material(Shader.Find("Sprites/AimLine")) { name = "AimLine" };
            Set(controller, "line", line);
            Set(controller, "maxLines", 4);
            Set(controller, "initReflectTimes", 1);
            Set(controller, "lineTile", 2f);
            Set(controller, "maxReflectLength", 4f);
            Set(controller, "maxEmitAngle", 80f);
            Set(controller, "fineAimAngle", 2f);
        }

        /// <summary>The hero at the bottom of the field, its emit point, sword root and (inactive) extra mirror.</summary>
        private static void AddImmortal(GameObject go)
        {
            var adapt = go.AddComponent<SceneAdapt>();
            Set(adapt, "anchor", new Vector2(0.5f, 0f));
            Set(adapt, "offset", new Vector2(0f, 2f));
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = AnimatorController("Hero", "Idle", "Aim", "Emit");
            AddSprite(Child(go, "Model"), "hero");

            var mirror = Child(go, "ExtraMirror", new Vector3(0f, -0.6f, 0f));
            mirror.layer = Wall;
            AddSprite(mirror, "mirror");
            mirror.AddComponent<BoxCollider2D>().size = new Vector2(FieldWidth, 0.2f);
            var extraMirror = mirror.AddComponent<ExtraMirror>();
            Set(extraMirror, "textHp", Child(mirror, "Hp").AddComponent<ScrollNumber>());
            mirror.SetActive(false);

            var immortal = go.AddComponent<Immortal>();
            Set(immortal, "emitPoint", Child(go, "EmitPoint", new Vector3(0f, 0.5f, 0f)).transform);
            Set(immortal, "swordRoot", Child(go, "Swords").transform);
            Set(immortal, "animator", animator);
            Set(immortal, "extraMirror", extraMirror);
        }

        /// <summary>The seasons behind the field: two sprites and the cross-fade animator.</summary>
        private static void AddSeason(GameObject go)
        {
            go.transform.position = new Vector3(0f, 0f, 10f);
            go.AddComponent<Animator>().runtimeAnimatorController = AnimatorController("Season", "Idle", "ChangeAlpha");
            var season = go.AddComponent<SeasonController>();
            season.backSeasonRenderer = AddSprite(Child(go, "Back"), null);
            season.foreSeasonRenderer = AddSprite(Child(go, "Fore"), null);
            season.switchInterval = 60;
        }

        #endregion

        #region Helpers

        /// <summary>A child object on its parent's layer, at a local position.</summary>
        private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            var go = new GameObject(name) { layer = parent.layer };
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>A SpriteRenderer with a blank sprite of that name (none if null).</summary>
        private static SpriteRenderer AddSprite(GameObject go, string sprite)
        {
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sharedMaterial = SpriteMaterial;
            if (sprite != null) renderer.sprite = new Sprite { name = sprite };
            return renderer;
        }

        /// <summary>An animator controller asset with the named states.</summary>
        private static RuntimeAnimatorController AnimatorController(string name, params string[] states)
        {
            return new RuntimeAnimatorController(states) { name = name };
        }

        /// <summary>Sets a serialized field (public, or private with [SerializeField]) as the scene file does.</summary>
        private static void Set(object target, string field, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, flags);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }

            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        #endregion
    }
}
