/*
 * Renders a 3D hero-and-sword scene into a RenderTexture that a FairyGUI Image shows inside a
 * GGraph. The constructor finds the scene's shared camera and a persistent
 * SwordModelRoot/RenderImage hierarchy, reusing it across instances; while the image is on stage,
 * Render runs each frame and draws that hierarchy into the texture. LoadHeroAndSwordRoot builds
 * the hero page and LoadSwordShowRoot the sword gallery, both on one HeroAndSword prefab instance,
 * chaining out and enter coroutines through callbacks. The last requested paths choose the
 * transitions, and the trail and material arrays carry state from loading to out animations and
 * stage events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using UnityEngine.Rendering;

using SelmeTix.Time;
using ImmortalSword.LuaApi;
using SelmeTix.Unity;
using ImmortalSword.Asset;
using XLua;

/// <summary>
/// 3d model viewer
/// </summary>
[LuaCallCSharp]
public class RenderImage
{
    /// <summary>
    /// Callback type used to chain animation coroutines: an out animation invokes it once its wait
    /// ends, and the next load starts from it.
    /// </summary>
    public delegate void EventCallbackSwordOut();
    //渲染的相机
    private Camera _camera;
    private Image _image;
    public GameObject _SwordModelRoot;
    private Transform _root;
    public Transform _background;
    /// <summary>
    /// Instance of the HeroAndSword prefab under modelRoot; each load coroutine finds or
    /// instantiates it first, and every later Find("SwordRoot") or Find("HeroRoot") depends on it
    /// being set.
    /// </summary>
    public Transform _heroAndSwordModelTrans;
    private Transform _model;
    //渲染的目标
    private RenderTexture _renderTexture;
    private int _width;
    private int _height;
    private bool _cacheTexture;
    /// <summary>
    /// Degrees added to modelRoot's Y rotation on each Render call; 0 leaves the rotation alone.
    /// </summary>
    private float _rotating;

    /// <summary>
    /// Paths of the last requested models, compared with new requests to choose which out and enter
    /// transitions play; empty means nothing has been requested yet.
    /// </summary>
    private string _lastHeroPath = "";
    private string _lastSwordPath = "";
    private string _lastSwordShowPath = "";

    // path, model
    private string _ModelPath = "Prefabs/HeroAndSword/HeroAndSword.prefab";

    /// <summary>
    /// The whole RenderImage hierarchy sits on HIDDEN_LAYER and is switched to RENDER_LAYER only
    /// inside Render.
    /// </summary>
    const int RENDER_LAYER = 0;
    const int HIDDEN_LAYER = 23;

    /// <summary>
    /// Trail renderers of the six sword copies, indexed by SwordPosRoot number minus one;
    /// LoadSwordModel fills them and SwordModelOut toggles them.
    /// </summary>
    TrailRenderer[] trailList1 = new TrailRenderer[6];   //拖尾
    TrailRenderer[] trailList2 = new TrailRenderer[6];   //拖尾
    /// <summary>
    /// Materials of the six gallery swords, indexed like the BgSword slots, kept so that stage
    /// events can restyle them.
    /// </summary>
    Material[] Swordmaterial = new Material[6]; //材质
    /// <summary>
    /// Replaced by the caller's array in LoadSwordShowRoot; a sword number found in it gets the
    /// dimmed style.
    /// </summary>
    int[] SwordIdArr = new int[12];               //玩家拥有剑的图纸列表
    /// <summary>
    /// Per-slot flag set while the gallery loads and read in OnAddedToStage to restore each
    /// material's tint.
    /// </summary>
    bool[] SwordIsUnlock = new bool[6];           //剑是否解锁获得过
    public Transform modelRoot { get; private set; }

    public RenderImage(GGraph holder)
    {

        // Size is truncated to whole pixels and stays fixed for the texture's lifetime; a 300.6 x
        // 200.4 holder gives a 300 x 200 texture.
        _width = (int)holder.width;
        _height = (int)holder.height;
        _cacheTexture = true;

        _image = new Image();
        holder.SetNativeObject(_image);

        // Needs a BattleGame object with a Camera_ShowSwordModel child in the scene; the camera is
        // shared and is not created here.
        GameObject cameraGo = GameObject.Find("BattleGame").transform.Find("Camera_ShowSwordModel").gameObject;
        _camera = cameraGo.GetComponent<Camera>();
        _SwordModelRoot = GameObject.Find("SwordModelRoot");

        // The root is marked DontDestroyOnLoad, so the built hierarchy and its loaded models
        // outlive scene changes and later viewers find it by name.
        if (_SwordModelRoot == null)
        {
            _SwordModelRoot = new GameObject("SwordModelRoot");
            UnityEngine.Object.DontDestroyOnLoad(_SwordModelRoot);
        }

        Transform rootGo = _SwordModelRoot.transform.Find("RenderImage");

        // When the hierarchy already exists, its model_root and background children are reused
        // rather than created, so models loaded by an earlier viewer stay in place.
        if (rootGo == null)
        {
            _root = new GameObject("RenderImage").transform;
            _root.SetParent(_SwordModelRoot.transform, false);
            // Children created afterwards start on the default layer, but Render reapplies
            // HIDDEN_LAYER to everything under the root after each frame.
            SetLayer(_root.gameObject, HIDDEN_LAYER);

            modelRoot = new GameObject("model_root").transform;
            modelRoot.SetParent(_root, false);

            _background = new GameObject("background").transform;
            _background.SetParent(_root, false);
        }
        else
        {
            _root = rootGo;
            modelRoot = rootGo.Find("model_root").transform;
            _background = rootGo.Find("background").transform;
        }
        _image.onAddedToStage.Add(OnAddedToStage);
        _image.onRemovedFromStage.Add(OnRemoveFromStage);

        // When the image is already on stage, setup runs at once; otherwise the camera stays off
        // until the added-to-stage event arrives.
        if (_image.stage != null)
            OnAddedToStage();
        else
            _camera.gameObject.SetActive(false);
    }

    public void Dispose()
    {
        // The camera is the scene's, shared with later viewers: it is left (inactive) in place.
        DestroyTexture();

        _image.Dispose();
        _image = null;
    }

    /// <summary>
    /// Single-image overload: the quad gets no second UV set and no _Tex2.
    /// </summary>
    public void SetBackground(GObject image)
    {
        SetBackground(image, null);
    }

    /// <summary>
    /// Builds a quad on the background object that shows the part of image1, and optionally image2,
    /// lying under this viewer's rect, so the 3D render lines up with the UI behind it; each call
    /// creates a new mesh and material.
    /// </summary>
    public void SetBackground(GObject image1, GObject image2)
    {
        Image localImage = (Image)image1.displayObject;
        Image localImage2 = image2 != null ? (Image)image2.displayObject : null;

        // Moves the quad along z to the camera's far clip distance, behind the models.
        var p = _background.position;
        p.z = _camera.farClipPlane;
        _background.position = p;

        Vector2[] uv = new Vector2[4];
        Vector2[] uv2 = null;

        // The viewer rect is converted into each image's local space before clipping, so each
        // image's UVs cover only what lies behind the viewer.
        Rect textureUVRect = GetImageUVRect(localImage,
            _image.TransformRect(new Rect(0, 0, _width, _height), localImage), uv);
        if (localImage2 != null)
        {
            GetImageUVRect(localImage2, _image.TransformRect(new Rect(0, 0, _width, _height), localImage2), uv2 = new Vector2[4]);
        }

        Vector3[] vertices = new Vector3[4];
        // Maps each UV corner, relative to the UV rect, into -1..1; unless the texture is rotated,
        // corner 0 becomes (-1,-1), 1 becomes (-1,1), 2 becomes (1,1) and 3 becomes (1,-1).
        for (int i = 0; i < 4; i++)
        {
            var vec = uv[i];
            vertices[i] = new Vector3(
                (vec.x - textureUVRect.x) / textureUVRect.width * 2 - 1,
                (vec.y - textureUVRect.y) / textureUVRect.height * 2 - 1,
                0);
        };

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = uv;
        if (uv2 != null)
            mesh.uv2 = uv2;
        mesh.colors32 = new Color32[]
        {
            Color.white, Color.white, Color.white, Color.white
        };
        // Two triangles, 0-1-2 and 2-3-0, cover the quad.
        mesh.triangles = new int[]
        {
            0, 1, 2, 2, 3, 0
        };

        MeshFilter mf = _background.gameObject.GetComponent<MeshFilter>();
        if (null == mf)
        {
            mf = _background.gameObject.AddComponent<MeshFilter>();
        }
        mf.mesh = mesh;

        MeshRenderer mr = _background.gameObject.GetComponent<MeshRenderer>();
        if (null == mr)
        {
            mr = _background.gameObject.AddComponent<MeshRenderer>();
        }
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;

        // The shader is found by name at runtime; the second image's texture goes to its _Tex2
        // property.
        Material material = new Material(Shader.Find("Game/FullScreen"));
        material.mainTexture = localImage.texture.nativeTexture;
        if (localImage2 != null)
            material.SetTexture("_Tex2", localImage2.texture.nativeTexture);
        mr.material = material;
    }

    /// <summary>
    /// Returns the UV rect of the part of the image covered by localRect and writes its corners
    /// into uv as bottom-left, top-left, top-right, bottom-right. Image coordinates run top-down
    /// while UVs run bottom-up, so y is flipped as height minus y.
    /// </summary>
    private Rect GetImageUVRect(Image image, Rect localRect, Vector2[] uv)
    {
        Rect textureRect = new Rect(0, 0, image.size.x, image.size.y);
        Rect clippedRect = FairyGUI.Utils.ToolSet.Intersection(ref textureRect, ref localRect);

        Rect textureUVRect = image.texture.uvRect;
        // With a nine-slice grid, the UV rect is first narrowed to the grid's centre cell, and the
        // clipped rect is then mapped onto the stretched centre; widthScale and heightScale are
        // the displayed size minus the fixed border widths.
        if (image.scale9Grid.HasValue)
        {
            Rect sourceGridRect = image.scale9Grid.Value;
            float textureWidth = image.texture.width;
            float textureHeight = image.texture.height;
            textureUVRect = Rect.MinMaxRect(
                Mathf.Lerp(textureUVRect.xMin, textureUVRect.xMax, sourceGridRect.xMin / textureWidth),
                Mathf.Lerp(textureUVRect.yMin, textureUVRect.yMax, (textureHeight - sourceGridRect.yMax) / textureHeight),
                Mathf.Lerp(textureUVRect.xMin, textureUVRect.xMax, sourceGridRect.xMax / textureWidth),
                Mathf.Lerp(textureUVRect.yMin, textureUVRect.yMax, (textureHeight - sourceGridRect.yMin) / textureHeight));

            float widthScale = textureRect.width - (textureWidth - sourceGridRect.width);
            float heightScale = textureRect.height - (textureHeight - sourceGridRect.height);
            textureUVRect = Rect.MinMaxRect(
                Mathf.Lerp(textureUVRect.xMin, textureUVRect.xMax, (clippedRect.x - sourceGridRect.x) / widthScale),
                Mathf.Lerp(textureUVRect.yMin, textureUVRect.yMax, (textureRect.height - clippedRect.yMax - (textureHeight - sourceGridRect.yMax)) / heightScale),
                Mathf.Lerp(textureUVRect.xMin, textureUVRect.xMax, (clippedRect.xMax - sourceGridRect.x) / widthScale),
                Mathf.Lerp(textureUVRect.yMin, textureUVRect.yMax, (textureRect.height - clippedRect.yMin - sourceGridRect.y) / heightScale));
        }
        else
        {
            // Plain case: for a 200x100 image with full UVs and a clipped rect of (50,25,100,50),
            // xMin = 50/200 = 0.25, yMin = (100-75)/100 = 0.25, xMax = 150/200 = 0.75 and yMax =
            // (100-25)/100 = 0.75.
            textureUVRect = Rect.MinMaxRect(
                Mathf.Lerp(textureUVRect.xMin, textureUVRect.xMax, clippedRect.xMin / textureRect.width),
                Mathf.Lerp(textureUVRect.yMin, textureUVRect.yMax, (textureRect.height - clippedRect.yMax) / textureRect.height),
                Mathf.Lerp(textureUVRect.xMin, textureUVRect.xMax, clippedRect.xMax / textureRect.width),
                Mathf.Lerp(textureUVRect.yMin, textureUVRect.yMax, (textureRect.height - clippedRect.yMin) / textureRect.height));
        }

        uv[0] = textureUVRect.position;
        uv[1] = new Vector2(textureUVRect.xMin, textureUVRect.yMax);
        uv[2] = new Vector2(textureUVRect.xMax, textureUVRect.yMax);
        uv[3] = new Vector2(textureUVRect.xMax, textureUVRect.yMin);

        // For atlas-rotated textures the corner UVs are rotated, but the unrotated rect is
        // returned, and SetBackground places vertices from it.
        if (image.texture.rotated)
            FairyGUI.Utils.ToolSet.RotateUV(uv, ref image.texture.uvRect);

        return textureUVRect;
    }
    //初始化玩家模型
    public void LoadHeroAndSwordRoot(string heroPath, string swordPath, EventCallbackSwordOut _callback)
    {
        // The callback runs right after the coroutine starts, not after the models finish loading.
        Timer.SetCoroutine(LoadHeroAndSwordRootModel(heroPath, swordPath));
        _callback();
    }

    public void PlayAniTest(string _stateName)//播放拔剑动画
    {
        // Plays the given state on the sword group; ShowIdle then switches it to idle after two
        // seconds.
        _heroAndSwordModelTrans.Find("SwordRoot").GetComponent<Animator>().Play(_stateName,0,0);
        Timer.SetCoroutine(ShowIdle());
    }

    IEnumerator ShowIdle()
    {
        yield return new WaitForSeconds(2f);
        _heroAndSwordModelTrans.Find("SwordRoot").GetComponent<Animator>().Play("idle", 0, 0);
    }

    /// <summary>
    /// Shows the hero page (sword group, hero and Background1 on; Background2 and the gallery off),
    /// then picks a transition by comparing the paths with the last request: both changed, only the
    /// sword, only the hero, or neither.
    /// </summary>
    IEnumerator LoadHeroAndSwordRootModel(string heroPath, string swordPath)//载入玩家模型方法
    {
        _heroAndSwordModelTrans = modelRoot.Find("HeroAndSword");


        if (_heroAndSwordModelTrans == null)
        {
            var result = new YieldResult<GameObject>();
            yield return Loader.LoadAsset<GameObject>(_ModelPath, result);
            GameObject heroAndSwordGo = GameObject.Instantiate(result.Value);
            heroAndSwordGo.name = "HeroAndSword";
            _heroAndSwordModelTrans = heroAndSwordGo.transform;
            _heroAndSwordModelTrans.SetParent(modelRoot, false);

        }
        GameObject SwordRoot = _heroAndSwordModelTrans.Find("SwordRoot").gameObject;
        SwordRoot.SetActive(true);
        GameObject HeroRoot = _heroAndSwordModelTrans.Find("HeroRoot").gameObject;
        HeroRoot.SetActive(true);
        GameObject Background1 = _heroAndSwordModelTrans.Find("Background1").gameObject;
        Background1.SetActive(true);
        GameObject Background2 = _heroAndSwordModelTrans.Find("Background2").gameObject;
        Background2.SetActive(false);
        GameObject SwordShowModelRoot = _heroAndSwordModelTrans.Find("SwordShowModelRoot").gameObject;
        SwordShowModelRoot.SetActive(false);

        // Both paths differ: if a hero was shown, the sword and hero out animations start
        // together, and after the hero's one-second out the new hero enters and then the swords
        // enter. On the first call the hero loads directly.
        if (_lastHeroPath != heroPath & _lastSwordPath != swordPath)
        {
            if (_lastHeroPath != "")//如果前一个英雄不为空
            {
                Timer.SetCoroutine(SwordModelOut("out", delegate () {   }));//剑出场动画
                Timer.SetCoroutine(HeroModelOut(delegate
           {
               Timer.SetCoroutine(LoadHeroModel(heroPath, delegate ()//英雄出场动画
               {
                   Timer.SetCoroutine(LoadSwordModel("enter", swordPath));//玩家拔剑动画
               }));
           }));
            }
            else
            {
                Timer.SetCoroutine(LoadHeroModel(heroPath, delegate () { Timer.SetCoroutine(LoadSwordModel("enter", swordPath)); }));
            }
        }
        else if (_lastSwordPath != swordPath)
        {
            // Only the sword differs: the hero stays, the swords leave with change1 and the new
            // swords enter with change2.
            Timer.SetCoroutine(SwordModelOut("change1", delegate {
                Timer.SetCoroutine(LoadSwordModel("change2", swordPath));
            }));
        }
        else if (_lastHeroPath != heroPath)
        {
            // Only the hero differs: the old hero leaves and the new one enters, and the swords
            // are kept.
            Timer.SetCoroutine(HeroModelOut(delegate {
                Timer.SetCoroutine(LoadHeroModel(heroPath, delegate ()
                {

                }));

            }));
        }
        else
        {
            // Same hero and sword: replays ShowIdle on the hero unless its current clip is idle_2;
            // this needs a hero child already loaded.
            Animator animator = HeroRoot.transform.GetChild(0).GetComponent<Animator>();
            if (animator.GetCurrentAnimatorClipInfo(0)[0].clip.name != "idle_2")
            {
                animator.Play("ShowIdle", 0, 0);
            }
        }
        // Recorded as soon as the transition is chosen, before the started coroutines finish, so a
        // repeat call during loading takes the unchanged branch.
        _lastHeroPath = heroPath;
        _lastSwordPath = swordPath;


    }
    public void UnloadHeroAndSwordRootModel()//卸载玩家模型方法
    {
        // Destroy takes effect at the end of the frame, so childCount does not shrink during this
        // loop and every child is reached.
        for (int i = 0; i < modelRoot.transform.childCount; i++)
        {
            GameObject.Destroy(modelRoot.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Instantiates six copies of the sword into SwordPosRoot1..6. SwordRoot stays hidden during
    /// the load and is shown, with the state played, once the sixth copy is parented.
    /// </summary>
    IEnumerator LoadSwordModel(string _stateName, string model)//玩家拔剑动画载入剑模型方法
    {
        GameObject SwordRoot = _heroAndSwordModelTrans.Find("SwordRoot").gameObject;
        SwordRoot.SetActive(false);

        var result = new YieldResult<GameObject>();
        yield return Loader.LoadAsset<GameObject>(model, result);
        for (var i = 1; i < 7; i++)
        {
            GameObject swordGo = GameObject.Instantiate(result.Value);
            Transform swordT = swordGo.transform;
            Transform transGo = SwordRoot.transform.Find("SwordPosRoot" + i).transform;
            swordT.SetParent(transGo, false);

            if (i == 6)
            {
                SwordRoot.SetActive(true);
                _heroAndSwordModelTrans.Find("SwordRoot").GetComponent<Animator>().Play(_stateName, 0, 0);

                uint soundId = (uint)UnityEngine.Random.Range(15, 17);//获取剑动画声音
                if (soundId == 17)
                {
                    soundId = 16;
                }
                LuaMedia.PlaySound(soundId);
            }

            Transform bladeT1 = swordGo.transform.Find("Sword");

            TrailRenderer Trail1 = bladeT1.transform.Find("Trail1").GetComponent<TrailRenderer>();
            TrailRenderer Trail2 = bladeT1.transform.Find("Trail2").GetComponent<TrailRenderer>();

            // Trails are kept off with a 0.35 s length; SwordModelOut turns them on during the out
            // animation.
            Trail1.time = 0.35f;
            Trail1.enabled = false;
            Trail2.time = 0.35f;
            Trail2.enabled = false;

            trailList1[i-1] = Trail1;
            trailList2[i-1] = Trail2;

            bladeT1.GetComponent<Animator>().Play("sword01_idle2", 0, 0);
        }
    }




    /// <summary>
    /// Parents the new hero under HeroRoot, plays its enter state and calls back at once, without
    /// waiting for the animation.
    /// </summary>
    IEnumerator LoadHeroModel(string model, EventCallbackSwordOut _callback)//玩家出场动画载入人物模型方法
    {
        var result = new YieldResult<GameObject>();
        yield return Loader.LoadAsset<GameObject>(model, result);
        GameObject heroGo = GameObject.Instantiate(result.Value);
        Transform heroT = heroGo.transform;
        Transform transGo = _heroAndSwordModelTrans.Find("HeroRoot").transform;
        heroT.SetParent(transGo, false);
        heroGo.GetComponent<Animator>().Play("enter", 0, 0);
        LuaMedia.PlaySound(13);


        _callback();
    }

    /// <summary>
    /// Enables all stored trails and plays the given state on the sword group (change1 also plays
    /// change on the hero). After one second it turns the trails off, destroys the swords and calls
    /// back.
    /// </summary>
    public IEnumerator SwordModelOut(string _stateName, EventCallbackSwordOut _callback)//玩家退场动画
    {

        for (int i = 0; i < 6; i++)
        {
            // A slot may be empty or hold a destroyed renderer; Unity's bool conversion is false
            // for both, so such slots are skipped.
            if (trailList1[i])
            {
                trailList1[i].enabled = true;
            }
            if (trailList2[i])
            {
                trailList2[i].enabled = true;
            }
        }
        if (_stateName == "change1")
        {
            _heroAndSwordModelTrans.Find("HeroRoot").transform.GetChild(0).GetComponent<Animator>().Play("change", 0, 0);
        }

        Animator SwordAnimator = _heroAndSwordModelTrans.Find("SwordRoot").GetComponent<Animator>();
        if (SwordAnimator)
        {
            SwordAnimator.Play(_stateName, 0, 0);
            LuaMedia.PlaySound(14);
        }
        yield return new WaitForSeconds(1f);

        for (int i = 0; i < 6; i++)
        {
            if (trailList1[i])
            {
                trailList1[i].enabled = false;
            }
            if (trailList2[i])
            {
                trailList2[i].enabled = false;
            }
        }

        SwordDestroy();
        _callback();
    }
    void SwordDestroy()//玩家退场动画摧毁剑模型方法
    {
        // Clears all six sword slots; the trail arrays keep references to the destroyed renderers,
        // which test false afterwards.
        Transform SwordRoot = _heroAndSwordModelTrans.Find("SwordRoot").transform;
        for (int i = 1; i < 7; i++)
        {
            Transform SwordPos = SwordRoot.Find("SwordPosRoot" + i).transform;
            for (int j = 0; j < SwordPos.childCount; j++)
            {
                GameObject.Destroy(SwordPos.transform.GetChild(j).gameObject);
            }
        }
    }

    /// <summary>
    /// Needs a hero as HeroRoot's first child: plays out, waits one second, destroys all heroes,
    /// then calls back.
    /// </summary>
    public IEnumerator HeroModelOut(EventCallbackSwordOut _callback)//人物退场动画
    {
        Transform HeroModelRoot = _heroAndSwordModelTrans.Find("HeroRoot").transform;
        HeroModelRoot.transform.GetChild(0).GetComponent<Animator>().Play("out", 0, 0);
        yield return new WaitForSeconds(1f);
        HeroDestroy();
        _callback();
    }
    public void HeroDestroy()//摧毁人物模型方法
    {
        Transform HeroModelRoot = _heroAndSwordModelTrans.Find("HeroRoot").transform;
        for (int i = 0; i < HeroModelRoot.childCount; i++)
        {
            GameObject.Destroy(HeroModelRoot.transform.GetChild(i).gameObject);
        }
    }


    //初始化剑展示页
    public void LoadSwordShowRoot(string swordPath, int _swordIndex,int[] _swordIdArr, EventCallbackSwordOut _callback)
    {
        // The caller's array is stored by reference and read while the gallery loads; the callback
        // runs before that load completes.
        SwordIdArr = _swordIdArr;
        Timer.SetCoroutine(LoadSwordShowRootModel(swordPath, _swordIndex));
        _callback();
    }

    /// <summary>
    /// Shows the gallery page. When the sword path has changed, it replaces the featured sword and
    /// refills the six background slots with other swords; otherwise it only resets the featured
    /// sword's idle.
    /// </summary>
    IEnumerator LoadSwordShowRootModel(string swordPath, int _swordIndex)
    {
        _heroAndSwordModelTrans = modelRoot.Find("HeroAndSword");


        if (_heroAndSwordModelTrans == null)
        {
            var result = new YieldResult<GameObject>();
            yield return Loader.LoadAsset<GameObject>(_ModelPath, result);
            GameObject heroAndSwordGo = GameObject.Instantiate(result.Value);
            heroAndSwordGo.name = "HeroAndSword";
            _heroAndSwordModelTrans = heroAndSwordGo.transform;
            _heroAndSwordModelTrans.SetParent(modelRoot, false);
        }
        GameObject SwordRoot = _heroAndSwordModelTrans.Find("SwordRoot").gameObject;
        SwordRoot.SetActive(false);
        GameObject HeroRoot = _heroAndSwordModelTrans.Find("HeroRoot").gameObject;
        HeroRoot.SetActive(false);
        GameObject Background1 = _heroAndSwordModelTrans.Find("Background1").gameObject;
        Background1.SetActive(false);
        GameObject Background2 = _heroAndSwordModelTrans.Find("Background2").gameObject;
        Background2.SetActive(true);
        GameObject SwordShowModelRoot = _heroAndSwordModelTrans.Find("SwordShowModelRoot").gameObject;
        SwordShowModelRoot.SetActive(true);

        if (_lastSwordShowPath != swordPath)
        {
            Timer.SetCoroutine(SwordShowModelOut(delegate {
                Timer.SetCoroutine(LoadSwordShowModel(swordPath));
            }));
            Transform SwordBgRoot = Background2.transform.Find("BgSwordRoot");

            // Background sword numbers start at 1, or at _swordIndex - 6 when above 6, and skip
            // the selected one. For example, _swordIndex 3 fills the slots with 1, 2, 4, 5, 6 and
            // 7, and _swordIndex 9 fills them with 3 to 8.
            int swordIndex = 1;
            if (_swordIndex > 6)
            {
                swordIndex = _swordIndex - 6;
            }
            for (int i = 1; i < 7; i++)
            {
                Transform BgSword = SwordBgRoot.transform.Find("BgSword" + i);
                for (int j = 0; j < BgSword.childCount; j++)
                {
                    GameObject.Destroy(BgSword.transform.GetChild(j).gameObject);
                }
                if (swordIndex == _swordIndex)//如果当前摧毁剑对应摧毁 和选择剑一样的 则跳过
                {
                    swordIndex ++;
                }

                if (swordIndex > 12)//跳过了选择剑最大 是12 则摧毁 12
                {
                    swordIndex = 12;
                }


                // Two-digit numbers drop the leading zero: 7 gives Sword_07.prefab and 11 gives
                // Sword_11.prefab.
                string PrePath = "Prefabs/" + "Sword" + "/" + "Sword_0" + swordIndex + ".prefab";
                if (swordIndex >= 10)
                {
                    PrePath = "Prefabs/Sword/Sword_"  +  swordIndex + ".prefab";
                }

                // Each slot's load is awaited in turn, so the six swords appear one after another.
                var result = new YieldResult<GameObject>();
                yield return Loader.LoadAsset<GameObject>(PrePath, result);

                GameObject swordGo = GameObject.Instantiate(result.Value);
                swordGo.transform.SetParent(BgSword, false);

                Transform bladeT = swordGo.transform.Find("Sword");
                bladeT.GetComponent<Animator>().Play("show_idle", 0, 0);
                Transform meshT = bladeT.transform.Find("Mesh");
                // Renderer.material returns a per-object instance, so the property changes below
                // affect only this sword.
                Swordmaterial[i-1] = meshT.GetComponent<Renderer>().material;//获取剑材质

                // A number found in SwordIdArr gets flag false, tint 0 and alpha 0.3; any other
                // gets flag true, tint 1 and alpha 1.
                if (Array.IndexOf(SwordIdArr, swordIndex) != -1)
                {
                    SwordIsUnlock[i-1] = false;
                    Swordmaterial[i - 1].SetFloat("_OpenTint", 0f);
                    Swordmaterial[i - 1].SetFloat("_AlphaScale", 0.3f);//获得过剑变暗
                }
                else
                {
                    if (!SwordIsUnlock[i - 1])
                    {
                        SwordIsUnlock[i - 1] = true;
                    }
                    Swordmaterial[i - 1].SetFloat("_OpenTint", 1f);
                    Swordmaterial[i - 1].SetFloat("_AlphaScale", 1f);
                }
                swordIndex ++;
            }


        }
        else
        {
            // Assumes a featured sword was loaded earlier; sword01_idle2 restarts only if another
            // clip is playing.
            var animator = SwordShowModelRoot.transform.GetChild(0).Find("Sword").GetComponent<Animator>();//兼容切换menu页卡
            if (animator != null)
            {
                if (animator.GetCurrentAnimatorClipInfo(0)[0].clip.name != "sword01_idle2")
                {
                    animator.Play("sword01_idle2", 0, 0);
                }
            }

        }
        // As on the hero page, this is recorded before the started loads complete.
        _lastSwordShowPath = swordPath;
    }
    IEnumerator LoadSwordShowModel(string model)//剑展示载入剑模型方法
    {
        Transform SwordShowModelRoot = _heroAndSwordModelTrans.Find("SwordShowModelRoot");
        var result = new YieldResult<GameObject>();
        yield return Loader.LoadAsset<GameObject>(model, result);
        GameObject swordGo = GameObject.Instantiate(result.Value);
        swordGo.transform.SetParent(SwordShowModelRoot, false);

        // Plays the sword's idle state and the root's ss_enter state.
        swordGo.transform.Find("Sword").GetComponent<Animator>().Play("sword01_idle2", 0, 0);
        SwordShowModelRoot.GetComponent<Animator>().Play("ss_enter", 0, 0);

        LuaMedia.PlaySound(12);
    }
    public IEnumerator SwordShowModelOut(EventCallbackSwordOut _callback)//剑退场动画
    {
        // Waits 0.01 s before clearing the featured sword and calling back.
        yield return new WaitForSeconds(0.01f);
        SwordShowDestroy();
        _callback();

    }
    void SwordShowDestroy()//剑退场动画摧毁剑模型方法
    {
        Transform SwordShowModelRoot = _heroAndSwordModelTrans.Find("SwordShowModelRoot").transform;
        for (int i = 0; i < SwordShowModelRoot.childCount; i++)
        {
            GameObject.Destroy(SwordShowModelRoot.transform.GetChild(i).gameObject);
        }
    }
        //设置自动旋转
    public void StartRotate(float delta)
    {
        // Added to modelRoot's Y angle on every Render; 0.5 turns it 30 degrees per second at 60
        // frames per second.
        _rotating = delta;
    }

    public void StopRotate()
    {
        _rotating = 0;
    }

    /// <summary>
    /// Created once, with a 24-bit depth buffer and no mipmaps or multisampling; blending is turned
    /// off on the image.
    /// </summary>
    private void CreateTexture()
    {
        if (_renderTexture != null)
            return;

        _renderTexture = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGB32);
        _renderTexture.antiAliasing = 1;
        _renderTexture.filterMode = FilterMode.Bilinear;
        _renderTexture.anisoLevel = 0;
        _renderTexture.useMipMap = false;
        _image.texture = new NTexture(_renderTexture);
        _image.blendMode = FairyGUI.BlendMode.Off;
    }

    /// <summary>
    /// Clears the image's texture as well, so the image never keeps a destroyed RenderTexture.
    /// </summary>
    private void DestroyTexture()
    {
        if (_renderTexture != null)
        {
            GameObject.Destroy(_renderTexture);
            _renderTexture = null;
            _image.texture = null;
        }
    }

    /// <summary>
    /// Registers Render as a per-frame FairyGUI update, enables the camera, restores the sword
    /// styles and draws one frame at once.
    /// </summary>
    void OnAddedToStage()
    {
        if (_renderTexture == null)
            CreateTexture();

        Timers.inst.AddUpdate(Render);
        _camera.gameObject.SetActive(true);

        // As after loading, an unlocked sword gets tint 1 and alpha 1, the others tint 0 and
        // alpha 0.3. OnRemoveFromStage resets them to tint 0, alpha 1.
        for (int i = 0; i < 6; i++)
        {
            if (Swordmaterial[i] != null)
            {
                if (SwordIsUnlock[i])
                {
                    Swordmaterial[i].SetFloat("_OpenTint", 1f);
                    Swordmaterial[i].SetFloat("_AlphaScale", 1f);
                }
                else
                {
                    Swordmaterial[i].SetFloat("_OpenTint", 0f);
                    Swordmaterial[i].SetFloat("_AlphaScale", 0.3f);
                }
            }
        }
        Render();
    }

    void OnRemoveFromStage()
    {
        // _cacheTexture is set true in the constructor, so the texture survives removal and is
        // reused when the image is added again.
        if (!_cacheTexture)
            DestroyTexture();

        // Stops the per-frame rendering and turns the shared camera off.
        Timers.inst.Remove(Render);
        _camera.gameObject.SetActive(false);

        for (int i = 0; i < 6; i++)
        {
            if (Swordmaterial[i] != null)
            {
                Swordmaterial[i].SetFloat("_OpenTint", 0f);
                Swordmaterial[i].SetFloat("_AlphaScale", 1f);
            }
        }

    }

    /// <summary>
    /// Rotates the model root, then switches the hierarchy to RENDER_LAYER only for this render. It
    /// clears the target to transparent and renders, restores the previously active RenderTexture
    /// and hides the hierarchy again.
    /// </summary>
    void Render(object param = null)
    {
        if (_rotating != 0 && modelRoot != null)
        {
            var euler = modelRoot.localRotation.eulerAngles;
            euler.y += _rotating;
            modelRoot.localRotation = Quaternion.Euler(euler);
        }
        SetLayer(_root.gameObject, RENDER_LAYER);

        _camera.targetTexture = _renderTexture;
        var rt = RenderTexture.active;
        RenderTexture.active = _renderTexture;
        GL.Clear(true, true, Color.clear);
        _camera.Render();
        RenderTexture.active = rt;
        SetLayer(_root.gameObject, HIDDEN_LAYER);
    }

    void SetLayer(GameObject go, int layer)
    {
        // Passing true includes inactive children, and the result also contains go's own
        // transform.
        Transform[] trans = go.GetComponentsInChildren<Transform>(true);
        foreach (Transform tran in trans)
            tran.gameObject.layer = layer;
    }
}
