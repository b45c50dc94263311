using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The two scenes as the host registers them, and the helpers their builders share. A builder makes
/// the objects the code looks up or needs in a given shape; the engine stand-in's field filling makes
/// the rest. Objects are made inactive and switched on once the scene is complete, as Unity wakes a
/// scene only after loading all of it.
/// </summary>
public static class Scenes
{
    /// <summary>Registers the builders of the scenes the game loads by name.</summary>
    public static void RegisterAll()
    {
        SceneManager.Register(GameUtil.SCENE_MAIN_MENU, MainMenuScene.Build);
        SceneManager.Register(GameUtil.SCENE_GAME, GameScene.Build);
    }

    /// <summary>
    /// The scene's object carrying these components, named <paramref name="name"/>: the object that
    /// already carries the first of them (made by the field filling, or kept from the last scene),
    /// else a new inactive placeholder. Under <paramref name="parent"/> when one is given.
    /// </summary>
    public static GameObject Object(string name, Transform parent, params Type[] types)
    {
        Component existing = types.Select(Find).FirstOrDefault(c => c != null);
        GameObject go = existing != null ? existing.gameObject : null;
        if (go == null)
        {
            go = new GameObject(name);
            go.isPlaceholder = true;
            go.SetActive(false);
        }
        go.name = name;
        if (parent != null && go.transform.parent != parent)
        {
            go.transform.parent = parent;
            go.SetActive(true);
        }
        foreach (Type type in types)
        {
            if (Own(go, type) == null)
            {
                Component mine = go.AddComponent(type);
                Component stray = Find(type, mine);
                if (stray != null)
                {
                    Replace(stray, mine);
                }
            }
        }
        return go;
    }

    /// <summary>A root object of the scene: see <see cref="Object"/>.</summary>
    public static GameObject Root(string name, params Type[] types)
    {
        return Object(name, null, types);
    }

    /// <summary>New child objects of <paramref name="parent"/>, one per name, each carrying a T.</summary>
    public static T[] Children<T>(Transform parent, params string[] names) where T : Component
    {
        return Children(parent, names).Select(go => go.GetComponent<T>()).ToArray();
    }

    /// <summary>New placeholder child objects of <paramref name="parent"/>, one per name.</summary>
    public static GameObject[] Children(Transform parent, params string[] names)
    {
        return names.Select(n =>
        {
            GameObject go = new GameObject(n);
            go.isPlaceholder = true;
            go.transform.parent = parent;
            return go;
        }).ToArray();
    }

    /// <summary>"prefix0", "prefix1", ...: names for a row of like objects.</summary>
    public static string[] Names(string prefix, int count)
    {
        return Enumerable.Range(0, count).Select(i => prefix + i).ToArray();
    }

    /// <summary>Switches the given objects on, in order: their Awake and OnEnable run now.</summary>
    public static void Activate(params GameObject[] objects)
    {
        foreach (GameObject go in objects)
        {
            go.SetActive(true);
        }
    }

    static IEnumerable<Component> AllComponents()
    {
        return Engine.AllObjects().Where(go => go.transform.parent == null)
            .SelectMany(root => root.GetComponentsInChildren<Component>(true));
    }

    static Component Find(Type type)
    {
        return Find(type, null);
    }

    static Component Find(Type type, Component except)
    {
        return AllComponents().FirstOrDefault(c => c.GetType() == type && c != except);
    }

    static Component Own(GameObject go, Type type)
    {
        return go.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.GetType() == type && c.gameObject == go);
    }

    /// <summary>
    /// The field filling made <paramref name="stray"/> on an object of its own before the object meant
    /// to carry it had it: every reference to it now points to <paramref name="mine"/>, and it goes.
    /// </summary>
    static void Replace(Component stray, Component mine)
    {
        foreach (Component c in AllComponents().ToList())
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && ReferenceEquals(f.GetValue(c), stray))
                    {
                        f.SetValue(c, mine);
                    }
                }
            }
        }
        if (stray.gameObject.isPlaceholder && stray.transform.parent == null)
        {
            UnityEngine.Object.DestroyImmediate(stray.gameObject);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(stray);
        }
    }
}

/// <summary>
/// The MainMenu scene: the controllers, pages and dialogs of the main menu, and the one object kept
/// across scenes (MainController with the Facebook controller and the billing listener). At start
/// the main menu shows; pages and dialogs wait inactive until the code opens them.
/// </summary>
public static class MainMenuScene
{
    static readonly Type[] Pages =
    {
        typeof(GUILobby), typeof(GUIRooms), typeof(GUIShop), typeof(GUIGeneralPanelTop), typeof(GUISettings),
        typeof(GUIPrivacy), typeof(GUIFriends), typeof(GUIReferral), typeof(GUISystemMail), typeof(GUIMission),
        typeof(GUIProfile), typeof(GUIRanking), typeof(GUIGate), typeof(PanNews), typeof(CoinEffectController),
    };

    static readonly Type[] Dialogs =
    {
        typeof(DialogLoading), typeof(DialogServerError), typeof(DialogNoInternet), typeof(DialogMessage2),
        typeof(DialogMessage), typeof(DialogNoMatch), typeof(DialogCoinsNotEnough), typeof(DialogNote),
        typeof(DialogTutorial), typeof(DialogCompetition), typeof(DialogName), typeof(DialogFirstPurchase),
        typeof(DialogSinglePlayer), typeof(DialogLevelRule), typeof(DialogNewVersionFound), typeof(DialogMenuMessage),
        typeof(DialogGameRecord), typeof(DialogGameRecordDetail), typeof(DialogFacebookLogin), typeof(DialogFriendSearch),
        typeof(DialogFriendInfo), typeof(DialogReferralHelp), typeof(DialogSystemMail), typeof(DialogDailyReward),
        typeof(DialogFreeCoins), typeof(DialogExit), typeof(DialogPurchasing),
    };

    /// <summary>Makes the scene's objects, then switches on those a player sees at start.</summary>
    public static void Build()
    {
        // DontDestroy keeps this root across scenes; on a later load the kept one is reused as is.
        GameObject main = Scenes.Root("MainController", typeof(DontDestroy), typeof(MainController), typeof(Prime31.GoogleIABEventListener));
        Scenes.Object("FacebookController", main.transform, typeof(FacebookController));
        GameObject camera = Scenes.Root("Camera", typeof(Camera));

        GameObject menu = Scenes.Root("GUIMainMenu", typeof(GUIMainMenu), typeof(GUIRoomController));
        GameObject connection = Scenes.Root("ConnectionController", typeof(ConnectionController));
        foreach (Type type in Pages.Concat(Dialogs))
        {
            Scenes.Root(type.Name, type);
        }

        FillRows(menu);
        Scenes.Activate(main, camera, connection, menu);
    }

    /// <summary>The rows, tabs and slots the code indexes: arrays the scene holds filled.</summary>
    static void FillRows(GameObject menu)
    {
        GUIMainMenu mainMenu = menu.GetComponent<GUIMainMenu>();
        mainMenu.imgTitles = Scenes.Children(menu.transform, Scenes.Names("imgTitle", 4));

        GUIRoomController rooms = menu.GetComponent<GUIRoomController>();
        rooms.leisureRoomControllers = Scenes.Children<ItemRoomController>(rooms.LobbyRoomLeisure.transform, Scenes.Names("room", 2));
        rooms.ratioRoomControllers = Scenes.Children<ItemRoomController>(rooms.LobbyRoomRatio.transform, Scenes.Names("room", 3));
        rooms.challengeRoomControllers = Scenes.Children<ItemRoomController>(rooms.LobbyRoomChallenge.transform, Scenes.Names("room", 3));
        // The inner room lists wait hidden until a room type is chosen (GUIRoomController.BtnRoom*Clicked).
        foreach (GameObject panel in new[] { rooms.LobbyBtnPage, rooms.LobbyRoomLeisure, rooms.LobbyRoomRatio, rooms.LobbyRoomChallenge })
        {
            panel.SetActive(false);
        }

        // GUIShop.ShopItemClickedCoroutine parses the item's name as its index; the tool item is "11".
        GUIShop shop = Find<GUIShop>();
        shop.shopItemControllers = Scenes.Children<ShopItemController>(shop.transform, Scenes.Names("", 10));
        shop.toolItemControllers = Scenes.Children<ToolItemController>(shop.transform, "11");
        shop.panels = Scenes.Children(shop.transform, Scenes.Names("panel", 3));
        shop.imgTabs = Scenes.Children<UISprite>(shop.transform, Scenes.Names("imgTab", 3));
        shop.imgText = Scenes.Children<UISprite>(shop.transform, Scenes.Names("imgText", 3));

        GUISettings settings = Find<GUISettings>();
        settings.panels = Scenes.Children(settings.transform, Scenes.Names("panel", 3));
        settings.imgTabs = Scenes.Children<UISprite>(settings.transform, Scenes.Names("imgTab", 3));
        settings.imgText = Scenes.Children<UISprite>(settings.transform, Scenes.Names("imgText", 3));
        settings.imgRankStarArr = Scenes.Children<UISprite>(settings.transform, Scenes.Names("imgRankStar", 5));
        settings.settingRows = Scenes.Children(settings.settingsRowsParent, "1_Language", "2_Vibrate", "3_Chat");
        // GUISettings.CreateAchievementList looks up the item's parts by name.
        Scenes.Children<UILabel>(settings.itemAchievementPrefab.transform, "LblName");
        Scenes.Children<UISprite>(settings.itemAchievementPrefab.transform, "ImgStatus");

        GUIFriends friends = Find<GUIFriends>();
        friends.panels = Scenes.Children(friends.transform, Scenes.Names("panel", 2));
        friends.imgTabs = Scenes.Children<UISprite>(friends.transform, Scenes.Names("imgTab", 2));
        friends.imgText = Scenes.Children<UISprite>(friends.transform, Scenes.Names("imgText", 2));

        // Each referral indicator row holds five slots.
        ReferralIndicatorRowController referRow = Find<GUIReferral>().indicatorRowPrefab.GetComponent<ReferralIndicatorRowController>();
        referRow.imgReferIndicators = Scenes.Children<UISprite>(referRow.transform, Scenes.Names("imgReferIndicator", 5));
        referRow.lblReferIndicators = Scenes.Children<UILabel>(referRow.transform, Scenes.Names("lblReferIndicator", 5));
        DialogTutorial tutorial = Find<DialogTutorial>();
        tutorial.goRules = new[] { tutorial.panRule1, tutorial.panRule2, tutorial.panRule3, tutorial.panRule4, tutorial.panRule5 };

        DialogLevelRule levelRule = Find<DialogLevelRule>();
        levelRule.panels = Scenes.Children(levelRule.transform, Scenes.Names("panel", 3));
        levelRule.imgTabs = Scenes.Children<UISprite>(levelRule.transform, Scenes.Names("imgTab", 3));

        // One row per DialogFreeCoins.FreeCoinsItemType, in its order.
        DialogFreeCoins freeCoins = Find<DialogFreeCoins>();
        freeCoins.itemRows = Scenes.Children(freeCoins.transform, "BankruptRedemption", "DailyReward", "VideoAds", "Tapjoy", "LikeQuatevioFB", "LikeDarkChessFB");

        GameObject dailyReward = Find<DialogDailyReward>().gameObject;
        CalendarController calendar = Scenes.Object("CalendarController", dailyReward.transform, typeof(CalendarController)).GetComponent<CalendarController>();
        calendar.dayControllerArr = Scenes.Children<DailyRewardCalendarDayController>(calendar.transform, Enumerable.Range(1, 31).Select(d => d.ToString()).ToArray());
    }

    static T Find<T>() where T : Component
    {
        return Engine.AllObjects().Select(go => go.GetComponentsInChildren<T>(true).FirstOrDefault()).First(c => c != null);
    }
}
