// The Game scene: the objects and components that the game's Game scene holds, found from the code that runs in it (no art: blank placeholders).
using System.Collections.Generic;
using System.Reflection;
using Rebellion;
using Rebellion.GameGuide;
using Rebellion.Item;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

public static class GameScene
{
    /// <summary>The scene set-up that Engine.RegisterScene("Game", GameScene.Build) runs.</summary>
    public static void Build()
    {
        // Roots found by name: GameController.Start reads "/GameUnit" and hands "/Bullets" to UnitSpawnRoot.
        // GameUnit is the player's game-wide unit (GameController.PlayerHeroEntity, the "GAME" ability target): a
        // scene-placed unit that sets itself up in Start, with the modifiers that abilities put on it.
        var gameUnit = new GameObject("GameUnit");
        gameUnit.AddComponent<UnitController>();
        gameUnit.AddComponent<UnitModifierCmp>();
        var gameUnitCmp = gameUnit.AddComponent<SimpleUnitCmp>();
        gameUnitCmp.InScene = true;
        gameUnitCmp.Team = UnitKind.Hero;
        // BulletManager's object is where bosses' bullets are parented.
        new GameObject("Bullets").AddComponent<BulletManager>();

        // MapSystem reads MapParent (with its collider) in Awake; MapOjbectsSpawner sits beside it.
        var mapParent = new GameObject("Map");
        mapParent.AddComponent<BoxCollider>();
        var mapSystemGo = new GameObject("MapSystem");
        var mapSystem = mapSystemGo.AddComponent<MapSystem>();
        mapSystem.MapParent = mapParent;
        mapSystemGo.AddComponent<MapOjbectsSpawner>();

        var spawnGo = new GameObject("UnitSpawnMgr");
        var spawnMgr = spawnGo.AddComponent<UnitSpawnMgr>();
        spawnMgr.CreepHolder = Program.Node(spawnGo.transform, "Creeps").transform;
        spawnMgr.ThinkerHolder = Program.Node(spawnGo.transform, "Thinkers").transform;
        spawnMgr.BossMessageCanvasPrefab = BossMessageCanvasPrefab();

        // The battle camera: CameraController's Awake places its WorldUICamera child.
        var cameraGo = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraGo.AddComponent<Camera>();
        Program.Node(cameraGo.transform, "WorldUICamera", false, typeof(Camera));
        cameraGo.AddComponent<CameraController>();

        new GameObject("DirectionGuideManager").AddComponent<DirectionGuideManager>();
        // MapSystem's chapter load sets the chapter's light through it.
        new GameObject("EnvironmentLightingSystem").AddComponent<EnvironmentLightingSystem>();

        // The canvases that GameGuide finds by name; GameController.Awake switches on ActiveObjs (the game canvas, off in the scene).
        var gameCanvas = new GameObject("GameCanvas", typeof(RectTransform), typeof(Canvas)) { tag = "UICanvas" };
        gameCanvas.SetActive(false);
        var messageCanvas = new GameObject("GameMessageCanvas", typeof(RectTransform), typeof(Canvas));
        BuildGameUI(gameCanvas.transform);
        BuildMiniMap(gameCanvas.transform);
        BuildChapterInfo(messageCanvas.transform);
        LoadingUI loading = BuildLoadingUI(messageCanvas.transform);
        // The damage numbers over hit units.
        var damage = Program.Node(messageCanvas.transform, "DamageDisplayManager").AddComponent<DamageDisplayManager>();
        damage.DamageRoot = damage.transform;

        // The speech box over units (DialogManager.Find<GameDialogBoxUI>: the basement's hero greets the player).
        var dialogBox = Program.Node(messageCanvas.transform, "GameDialogBox", false, typeof(RectTransform), typeof(CanvasGroup));
        Program.Node(dialogBox.transform, "Arrow", false, typeof(RectTransform));
        Program.Node(dialogBox.transform, "Panel/Text", false, typeof(RectTransform), typeof(Text));
        dialogBox.transform.Find("Panel").gameObject.AddComponent<RectTransform>();
        dialogBox.AddComponent<GameDialogBoxUI>();

        var controller = new GameObject("GameController").AddComponent<GameController>();
        controller.CreepHolder = spawnMgr.CreepHolder;
        controller.ActiveObjs = new[] { gameCanvas };
        controller.loadingUI = loading;
        controller.GameGuideCanvasPrefab = GameGuideCanvasPrefab();
    }

    /// <summary>The prefabs that the Game scene's code loads by path: blank placeholders holding the components their scripts find.</summary>
    public static void RegisterPrefabs()
    {
        Register("hero/hero_1", HeroPrefab("hero_1"));
        // The chapter-1 tileset that GameController.ApplyChapterTileset gives a texture (art: a blank placeholder).
        Engine.RegisterAsset("chapter_1/Chapter1Tileset", ScriptableObject.CreateInstance<CreativeSpore.SuperTilemapEditor.Tileset>());

        // The chest that a new run's first room holds (ConfigManager.GetChestObject, ChestType.basement and guide).
        GameObject chest = Engine.CreatePrefab("basementchest");
        chest.AddComponent<SkeletonAnimation>();
        Program.Node(chest.transform, "ItemRoot", true);
        chest.AddComponent<ChestController>();
        Engine.RegisterAsset("item/basementchest", chest);

        // DirectionGuideManager's arrows toward open doors and toward monsters.
        foreach (string guideName in new[] { "DoorGuide", "MonsterGuide" })
        {
            GameObject arrow = Engine.CreatePrefab(guideName);
            Program.Node(arrow.transform, "Direct/Arrow", true);
            Program.Node(arrow.transform, "Image", true, typeof(Image));
            if (guideName == "DoorGuide") arrow.AddComponent<DoorGuide>();
            else arrow.AddComponent<MonsterGuide>();
            Register("minimap/" + guideName, arrow);
        }

        // The minimap's marks, one prefab a kind (MiniMapMark.MarkTypeToString names them).
        for (MarkKind kind = MarkKind.StartPosition; kind <= MarkKind.BossPosition; kind++)
        {
            GameObject mark = Engine.CreatePrefab(kind.ToString());
            mark.AddComponent<RectTransform>();
            mark.AddComponent<Image>();
            SetSerialized(mark.AddComponent<MiniMapMark>(), "_markType", kind);
            Engine.RegisterAsset("minimap/" + MiniMapMark.MarkTypeToString(kind), mark);
        }

        // The text a buff shows over a unit (BuffEffectCmp.ShowInfo), pooled.
        GameObject buffInfo = Engine.CreatePrefab("BuffInfo");
        buffInfo.AddComponent<FollowTarget>();
        Program.Node(buffInfo.transform, "Text", true, typeof(TextMesh), typeof(BuffInfoEffect));
        Register("buff_icon/BuffInfo", buffInfo);

        // A hit's damage number (DamageDisplayManager) and the hero's lock-on marker (HeroCmp), pooled.
        GameObject display = Engine.CreatePrefab("DamageDisplay");
        display.AddComponent<Image>();
        display.AddComponent<ContentSizeFitter>();
        Program.Node(display.transform, "Text", true, typeof(Text), typeof(Outline));
        Program.Node(display.transform, "Icon", true, typeof(Image));
        display.AddComponent<DamageDisplay>();
        Register("ui/DamageDisplay", display);
        // The mark over the hero while a pick-up is in reach (ExpressionCmp.ShowAttentionEffect), pooled.
        GameObject attention = Engine.CreatePrefab("Attention");
        attention.AddComponent<SkeletonAnimation>();
        Register("common/Attention", attention);
        GameObject lockTarget = Engine.CreatePrefab("LockTarget");
        lockTarget.AddComponent<FollowTarget>();
        Register("common/LockTarget", lockTarget);

        // The game-over window that GameUI opens when the hero dies; its Again button starts a new run.
        GameObject gameOver = Engine.CreatePrefab("GameOver");
        Program.Node(gameOver.transform, "Panel/RewardText", true);
        Program.Node(gameOver.transform, "PanelInfo", true);
        gameOver.AddComponent<GameOverUI>().videoBn = Program.Node(gameOver.transform, "Panel/VideoButton", true, typeof(Image), typeof(Button));
        Engine.RegisterAsset("Prefab/Window/GameOver", gameOver);

        // The recycler's windows (RecycleManNPC): a slot prototype with its icon and OrnamentInfoUI, the selection
        // frame, and the pick-up effect that a removal plays.
        Register("common/MapSelectItemPickupEffect", Engine.CreatePrefab("MapSelectItemPickupEffect"));
        foreach (WindowId id in new[] { WindowId.RemoveWeaponUI, WindowId.RemoveOrnamentUI })
        {
            GameObject window = Engine.CreatePrefab(id.ToString());
            GameObject slot = Program.Node(window.transform, "Slots/Slot", true, typeof(RectTransform), typeof(Image), typeof(OrnamentInfoUI));
            slot.SetActive(false);
            WindowBase ui = id == WindowId.RemoveWeaponUI ? window.AddComponent<RemoveWeaponUI>() : window.AddComponent<RemoveOrnamentUI>();
            SetSerialized(ui, "_proto", slot);
            SetSerialized(ui, "_selectBg", Program.Node(window.transform, "SelectBg", true));
            SetSerialized(ui, "MapSelectItemPickupEffect", "common/MapSelectItemPickupEffect");
            Engine.RegisterAsset("Prefab/Window/" + id, window);
        }
    }

    /// <summary>Registers a prefab under its path; a pool of that path kept from an earlier start (pools outlive Engine.Reset) takes the new prefab.</summary>
    static void Register(string path, GameObject prefab)
    {
        Engine.RegisterAsset(path, prefab);
        TrashManRecycleBin bin = TrashMan.recycleBinForGameObjectName(path);
        if (bin != null) bin.prefab = prefab;
    }

    /// <summary>A hero (heroes.json "Prefab"): the body with HeroCmp and what it requires, a Spine model (with the outline
    /// that HeroCmp turns on near a pick-up) with its body collider, leg and hand, and one weapon holder.</summary>
    static GameObject HeroPrefab(string name)
    {
        GameObject hero = Engine.CreatePrefab(name);
        hero.AddComponent<BoxCollider2D>();
        hero.AddComponent<Rigidbody2D>();
        Program.Node(hero.transform, "GunFireLight", true);
        GameObject model = Program.Node(hero.transform, "Model", true, typeof(UnityEngine.Rendering.SortingGroup), typeof(cakeslice.Outline));
        GameObject body = Program.Node(model.transform, "Body", true, typeof(BoxCollider2D));
        body.layer = GameLayers.BodyLayer;
        AddSkeleton(model);
        AddSkeleton(Program.Node(model.transform, "Leg", true));
        Program.Node(model.transform, "Left", true);
        Program.Node(model.transform, "weapon", true, typeof(WeaponController));
        hero.AddComponent<HeroModelSpineCmp>();
        // The hand holds one weapon object that takes each weapon the hero switches to.
        model.AddComponent<SwitchWeapon>().Intrinsic = true;
        hero.AddComponent<HeroCmp>();
        hero.AddComponent<CritCmp>();
        hero.AddComponent<BuffEffectCmp>();
        // The "!" over the hero while a pick-up is in reach (HeroCmp.RegisterPickUpEvent).
        hero.AddComponent<ExpressionCmp>();
        hero.GetComponent<SwitchWeapon>().Intrinsic = true;
        hero.GetComponent<ModelSpineCmp>().SpawnAnimationName = "";
        hero.GetComponent<ModelSpineCmp>().DeathAnimationName = "";
        return hero;
    }

    /// <summary>A Spine skeleton with the animations that the unit states play (the prefab's serialized list).</summary>
    static void AddSkeleton(GameObject model)
    {
        model.AddComponent<SkeletonAnimation>();
        model.AddComponent<MeshRenderer>();
        var animation = model.AddComponent<AnimationController>();
        var defs = new List<AnimationController.AnimationDef>();
        foreach (string clip in new[] { "idle", "run", "move", "attack", "hurt" })
            defs.Add(new AnimationController.AnimationDef { name = clip });
        SetSerialized(animation, "AnimationDefList", defs);
    }

    /// <summary>Sets a private [SerializeField] of a prefab's script, as the prefab file holds it.</summary>
    static void SetSerialized(Component component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(component, value);

    /// <summary>GameUI and the children its Awake and Start find.</summary>
    static void BuildGameUI(Transform canvas)
    {
        var ui = Program.Node(canvas, "GameUI");
        Transform t = ui.transform;
        Program.Node(t, "BottomPanel/ActionButton/Button/Image/Charger", false, typeof(Image), typeof(ChargeUI));
        Program.Node(t, "BottomPanel/MobileJoystick", false, typeof(Image), typeof(Joystick));
        Program.Node(t, "HurtPanel", false, typeof(Image));
        Program.Node(t, "TopPanel/Gold/Image", false, typeof(Image));
        Program.Node(t, "TopPanel/Soul");
        Program.Node(t, "TopPanel/ServerGold/Text", false, typeof(Text));
        Program.Node(t, "TopPanel/Ticket/Text", false, typeof(Text));
        Program.Node(t, "TopPanel/Rongyao/name", false, typeof(Text));
        Program.Node(t, "TopPanel/Rongyao/head", false, typeof(RawImage));
        Program.Node(t, "TopPanel/Rongyao/Image (4)");
        Program.Node(t, "TopPanel/Rongyao/count", false, typeof(TMPro.TextMeshProUGUI));
        Program.Node(t, "TopPanel/Rongyao/bar", false, typeof(Image));
        Program.Node(t, "TopPanel/Rongyao/fullIcon");
        Program.Node(t, "TopPanel/Rongyao/notFullIcon");
        Program.Node(t, "TopPanel/Health2");
        Program.Node(t, "TopPanel/Weapons");
        Program.Node(t, "OrnamentsPanel");
        var gameUI = ui.AddComponent<GameUI>();
        gameUI.WindowContainer = Program.Node(t, "WindowContainer").transform;
    }

    /// <summary>MiniMap with its map image and the pool root of unused marks.</summary>
    static void BuildMiniMap(Transform canvas)
    {
        var miniMap = new GameObject("MiniMap", typeof(RectTransform));
        miniMap.transform.SetParent(canvas, false);
        Program.Node(miniMap.transform, "MapImage", false, typeof(Image), typeof(MapGraphic));
        Program.Node(miniMap.transform, "UnUseRoot");
        miniMap.AddComponent<MiniMap>();
    }

    /// <summary>ChapterInfoUI's two chapter banners and the clear effect.</summary>
    static void BuildChapterInfo(Transform canvas)
    {
        var info = Program.Node(canvas, "ChapterInfoUI");
        foreach (string banner in new[] { "Effect", "Effect2" })
        {
            Program.Node(info.transform, banner, false, typeof(SkeletonGraphic));
            Program.Node(info.transform, banner + "/Text", false, typeof(Text));
            for (int i = 1; i <= 4; i++) Program.Node(info.transform, banner + "/c" + i, false, typeof(Image));
        }
        Program.Node(info.transform, "EffectClear", false, typeof(SkeletonGraphic));
        info.AddComponent<ChapterInfoUI>();
    }

    /// <summary>The chapter loading screen: avatar, arrow, title and the rows of chapter levels.</summary>
    static LoadingUI BuildLoadingUI(Transform canvas)
    {
        var loading = Program.Node(canvas, "LoadingUI", false, typeof(Image));
        Transform t = loading.transform;
        foreach (string part in new[] { "Avatar", "Arrow", "Title" }) Program.Node(t, part);
        for (int i = 1; i <= 5; i++)
        {
            Program.Node(t, "UpperLevel/Level" + i);
            Program.Node(t, "LowerLevel/Level" + i + "/On");
            Program.Node(t, "LowerLevel/Level" + i + "/Text", false, typeof(Text));
        }
        return loading.AddComponent<LoadingUI>();
    }

    /// <summary>UnitSpawnMgr.BossMessageCanvasPrefab: the boss's health bar and its text.</summary>
    static GameObject BossMessageCanvasPrefab()
    {
        GameObject canvas = Engine.CreatePrefab("BossMessageCanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        var ui = canvas.AddComponent<BossMessageUI>();
        ui.HealthImages = new[] { Program.Node(canvas.transform, "Health/Bar", true, typeof(Image)).GetComponent<Image>() };
        ui.HealthTexts = new[] { Program.Node(canvas.transform, "Health/Text", true, typeof(Text)).GetComponent<Text>() };
        return canvas;
    }

    /// <summary>GameController.GameGuideCanvasPrefab: the guide with its highlight mask and dialog.</summary>
    static GameObject GameGuideCanvasPrefab()
    {
        GameObject guide = Engine.CreatePrefab("GameGuideCanvas");
        Program.Node(guide.transform, "Mask", true, typeof(Image));
        Program.Node(guide.transform, "Mask/HighLightImage", true, typeof(RectTransform), typeof(Image));
        Program.Node(guide.transform, "Mask/Arrow", true, typeof(SkeletonGraphic));
        // The spotlight material the mask draws with (a blank placeholder).
        guide.transform.Find("Mask").GetComponent<Image>().material = new Material(Shader.Find("UI/Default"));
        guide.transform.Find("Mask").gameObject.AddComponent<HighLightFocusTarget>();
        Program.Node(guide.transform, "Dialog", true, typeof(Text), typeof(GuideUIDialog));
        guide.AddComponent<GameGuide>();
        return guide;
    }
}
