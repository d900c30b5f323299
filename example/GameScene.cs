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
        spawnMgr.BossMessageCanvasPrefab = Resources.Load<GameObject>("ui/BossMessageCanvas");

        // The battle camera: CameraController's Awake places its WorldUICamera child.
        var cameraGo = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraGo.AddComponent<Camera>();
        Program.Node(cameraGo.transform, "WorldUICamera", false, typeof(Camera));
        cameraGo.AddComponent<CameraController>();

        new GameObject("DirectionGuideManager").AddComponent<DirectionGuideManager>();
        // MapSystem's chapter load sets the chapter's light through it.
        new GameObject("EnvironmentLightingSystem").AddComponent<EnvironmentLightingSystem>();

        // The canvases that GameGuide finds by name; GameController.Awake switches on ActiveObjs (the game canvas).
        var gameCanvas = new GameObject("GameCanvas", typeof(RectTransform), typeof(Canvas)) { tag = "UICanvas" };
        var messageCanvas = new GameObject("GameMessageCanvas", typeof(RectTransform), typeof(Canvas));
        BuildChapterInfo(messageCanvas.transform);
        BuildDialogs(messageCanvas.transform);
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

        GameController controller = BuildGameUI(gameCanvas.transform);
        BuildMiniMap(gameCanvas.transform);
        controller.CreepHolder = spawnMgr.CreepHolder;
        controller.ActiveObjs = new[] { gameCanvas };
        controller.loadingUI = loading;
        controller.GameGuideCanvasPrefab = Resources.Load<GameObject>("ui/GameGuideCanvas");
    }

    /// <summary>Sets a private [SerializeField] of a prefab's script, as the prefab file holds it.</summary>
    static void SetSerialized(Component component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(component, value);

    /// <summary>GameUI and the children its Awake and Start find; GameController starts before GameUI, whose Start
    /// switches the run's HUD off in the basement that GameController.Start loads.</summary>
    static GameController BuildGameUI(Transform canvas)
    {
        var ui = Program.Node(canvas, "GameUI", false, typeof(RectTransform));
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
        Program.Node(t, "TopPanel/Rongyao/Image (4)", false, typeof(RectTransform));
        Program.Node(t, "TopPanel/Rongyao/count", false, typeof(TMPro.TextMeshProUGUI));
        Program.Node(t, "TopPanel/Rongyao/bar", false, typeof(Image));
        Program.Node(t, "TopPanel/Rongyao/fullIcon");
        Program.Node(t, "TopPanel/Rongyao/notFullIcon");
        Program.Node(t, "TopPanel/Rongyao", false, typeof(Image), typeof(Button));
        Program.Node(t, "TopPanel/Health2");
        Program.Node(t, "TopPanel/Weapons");
        Program.Node(t, "TopPanel/PauseButton", false, typeof(RectTransform), typeof(Image), typeof(Button));
        // The panels that slide off the screen when a window opens (GameUI.Hide calls back from the first).
        Program.Node(t, "TopPanel", false, typeof(RectTransform), typeof(MoveOutOfScreen)).GetComponent<MoveOutOfScreen>().Top = true;
        Program.Node(t, "BottomPanel", false, typeof(RectTransform), typeof(MoveOutOfScreen));
        // The ornament slots (a hidden template copied per slot; a tap selects the slot that the next ornament picked up
        // fills, its saved call copied with it) and the ability icons with their info panel.
        Program.Node(t, "OrnamentsPanel/OrnamentSlot/Info", false, typeof(RectTransform), typeof(Image));
        GameObject slot = Program.Node(t, "OrnamentsPanel/OrnamentSlot", false, typeof(OrnamentInfoUI), typeof(Button));
        SavedCall(slot.GetComponent<Button>(), slot, "SetSelected");
        Program.Node(t, "OrnamentsPanel", false, typeof(RectTransform), typeof(OrnamentsPanel));
        GameObject abilities = Program.Node(t, "BottomPanel/AbilityDisplay", false, typeof(RectTransform));
        Program.Node(abilities.transform, "AbilityIconPanel/Icon/Image", false, typeof(RectTransform), typeof(Image));
        SetSerialized(Program.Node(abilities.transform, "AbilityIconPanel/Icon", false, typeof(RectTransform), typeof(AbilityIcon)).GetComponent<AbilityIcon>(),
            "_image", abilities.transform.Find("AbilityIconPanel/Icon/Image").GetComponent<Image>());
        Program.Node(abilities.transform, "AbilityInfoPanel/Text", false, typeof(RectTransform), typeof(Text));
        Program.Node(abilities.transform, "AbilityInfoPanel", false, typeof(CanvasGroup));
        SetSerialized(abilities.AddComponent<AbilityDisplayUI>(), "_select", Program.Node(abilities.transform, "Select", false, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        var controller = new GameObject("GameController").AddComponent<GameController>();
        var gameUI = ui.AddComponent<GameUI>();
        // The windows open beside the HUD: GameUI.Hide switches the HUD off before Pause or Respawn opens.
        gameUI.WindowContainer = Program.Node(canvas, "WindowContainer", false, typeof(RectTransform)).transform;
        t.Find("TopPanel/PauseButton").GetComponent<Button>().onClick.AddListener(gameUI.OnPauseClicked);
        t.Find("TopPanel/Rongyao").GetComponent<Button>().onClick.AddListener(gameUI.OnClickRongYao);
        // The hero's health and armor bars (HealthUI2 finds them by name), bound one way to the values that GameUI
        // mirrors from the hero by the scene's UnityWeld bindings.
        Transform health = t.Find("TopPanel/Health2");
        foreach (string bar in new[] { "Blood", "Armor", "TempArmor", "middlebar" })
            Program.Node(health, bar, false, typeof(RectTransform), typeof(Image));
        foreach (string bar in new[] { "Blood", "Armor", "TempArmor" }) Program.Node(health, bar + "/count", false, typeof(RectTransform), typeof(Text));
        health.gameObject.AddComponent<HealthUI2>();
        foreach (string value in new[] { "Health", "MaxHealth", "Armor", "MaxArmor", "ArmorTemp", "MaxArmorTemp" })
        {
            var binding = health.gameObject.AddComponent<UnityWeld.Binding.OneWayPropertyBinding>();
            binding.viewModelPropertyName = "GameUI." + value;
            binding.uiPropertyName = "HealthUI2." + value;
        }
        // The run's gold and the basement's diamonds, bound one way to GameUI's values through UnityWeld's int-to-string adapter.
        foreach (string value in new[] { "Gold", "Soul" })
        {
            var binding = Program.Node(t, "TopPanel/" + value + "/Text", false, typeof(RectTransform), typeof(Text), typeof(UnityWeld.Binding.OneWayPropertyBinding))
                .GetComponent<UnityWeld.Binding.OneWayPropertyBinding>();
            binding.viewModelPropertyName = "GameUI." + value;
            binding.uiPropertyName = "Text.text";
            binding.viewAdapterTypeName = "UnityWeld.Binding.Adapters.IntToStringAdapter";
        }
        return controller;
    }

    /// <summary>The message dialogs over the battle that DialogManager.Find looks up (each registers in Awake, hides in Start).</summary>
    static void BuildDialogs(Transform canvas)
    {
        Program.Node(canvas, "GameMessage", false, typeof(RectTransform), typeof(Text), typeof(GameMessageUI));
        Program.Node(canvas, "ItemMessage/Panel/Text", false, typeof(RectTransform), typeof(Text));
        Program.Node(canvas, "ItemMessage/Panel/Icon/Text", false, typeof(RectTransform), typeof(Text));
        Program.Node(canvas, "ItemMessage", false, typeof(RectTransform), typeof(ItemMessageUI));
        // The weapon cards: stats, three abilities (icon, name, description) and the weapon icon.
        foreach (var card in new[] { typeof(ItemMessageUI2), typeof(ItemMessageUI3) })
        {
            GameObject go = Program.Node(canvas, card.Name, false, typeof(RectTransform), typeof(Image));
            foreach (string stat in new[] { "Attack", "Ammo", "Speed", "Acc", "SkillName1", "SkillName2", "SkillName3", "SkillDesc1", "SkillDesc2", "SkillDesc3" })
                Program.Node(go.transform, stat, false, typeof(RectTransform), typeof(Text));
            // A tap on an ability slot tells the card which slot (OnAbilityNTouched: the ability swapper's window takes it).
            for (int i = 1; i <= 3; i++)
                SavedCall(Program.Node(go.transform, "Skill" + i, false, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>(), go, "OnAbility" + i + "Touched");
            Program.Node(go.transform, "WeaponIconBg/Icon", false, typeof(RectTransform), typeof(Image));
            go.AddComponent(card);
        }
        Program.Node(canvas, "ProgressBar/Image", false, typeof(RectTransform), typeof(Image));
        Program.Node(canvas, "ProgressBar", false, typeof(RectTransform), typeof(CanvasGroup), typeof(ProgressBarUI));
        GameObject route = Program.Node(canvas, "RouteMessage", false, typeof(RectTransform));
        SetSerialized(route.AddComponent<RouteMessage>(), "routeName", Program.Node(route.transform, "Name", false, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
        SetSerialized(route.GetComponent<RouteMessage>(), "routeDesc", Program.Node(route.transform, "Desc", false, typeof(Text)).GetComponent<Text>());
        SetSerialized(route.GetComponent<RouteMessage>(), "routeIcon", Program.Node(route.transform, "Icon", false, typeof(Image)).GetComponent<Image>());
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

    /// <summary>Joins a button to a method of a component on the target, as a saved call of the scene (copied with its object).</summary>
    static void SavedCall(Button button, GameObject target, string method) =>
        ((List<UnityEngine.Events.PersistentCall>)typeof(UnityEngine.Events.UnityEventBase).GetField("m_PersistentCalls", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(button.onClick)).Add(new UnityEngine.Events.PersistentCall { target = target, methodName = method });
}
