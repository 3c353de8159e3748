// The start. Unity is the host that starts the game; this program does the host's part and no
// more: it creates the persistent services that the main-menu scene holds, each the game's own
// class on its own GameObject, then runs the stand-in engine's frame loop until the game calls
// Application.Quit or standard input ends. What the game logs is printed by the stand-in Debug.
using System;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Services
{
    /// <summary>
    /// Creates the main-menu scene's persistent services. As in a loaded scene, each object's
    /// fields are in place before its Awake runs: the objects are built inactive, joined up,
    /// then activated; their Start runs on the first frame.
    /// </summary>
    public static void Create()
    {
        GameObject networking = Inactive("NetworkingController");
        networking.AddComponent<NetworkingPrefabPool>();
        NetworkingController networkingController = networking.AddComponent<NetworkingController>();
        networkingController.disconnectCanvas = Child<NetworkingDisconnectCanvas>(networking, "DisconnectCanvas");
        networkingController.playerLeftCanvas = Child<NetworkingPlayerLeftCanvas>(networking, "PlayerLeftCanvas");
        // The notices are shown only when a player disconnects or leaves; an active disconnect
        // notice pauses the game (timeScale 0) from the first frame.
        networkingController.disconnectCanvas.gameObject.SetActive(false);
        networkingController.playerLeftCanvas.gameObject.SetActive(false);

        GameObject save = Inactive("SaveController");
        save.AddComponent<SaveController>().autosaveController = Child<AutosaveController>(save, "AutosaveController");

        GameObject audio = Service<AudioController>();
        GameObject settings = Service<SettingsController>();
        GameObject localization = Service<LocalizationController>();

        GameObject achievements = Inactive("AchievementController");
        AchievementController achievementController = achievements.AddComponent<AchievementController>();
        achievementController.list = achievements.AddComponent<AchievementList>();
        achievementController.steamAchievements = Child<AchievementSteamController>(achievements, "AchievementSteamController");
        achievementController.playerLevel = Child<PlayerLevelController>(achievements, "PlayerLevelController");
        achievementController.playerLevel.xpGraphs = achievementController.playerLevel.gameObject.AddComponent<XpManager>();
        achievementController.popUpPanel = PopUpPanel(achievements);

        GameObject demo = Service<DemoController>();
        GameObject scenario = Service<ScenarioController>();
        GameObject analytics = Service<AnalyticsController>();

        foreach (GameObject service in new[] { networking, save, audio, settings, localization, achievements, demo, scenario, analytics })
        {
            service.SetActive(true);
        }
    }

    /// <summary>
    /// The achievement pop-up, a child of the persistent controller so that it shows in every
    /// scene; inactive as the scene holds it until an achievement is shown. It has the parts that
    /// showing a card uses: the panel's Animator, and the card's Animator, texts, images and toggles.
    /// </summary>
    private static AchievementPopUpPanel PopUpPanel(GameObject achievements)
    {
        AchievementPopUpPanel panel = Child<AchievementPopUpPanel>(achievements, "AchievementPopUpPanel");
        panel.gameObject.SetActive(false);
        SetInInspector(panel, "anim", panel.gameObject.AddComponent<Animator>());
        AchievementCard card = Child<AchievementCard>(panel.gameObject, "AchievementCard");
        card.gameObject.AddComponent<Animator>();
        SetInInspector(panel, "achievementCard", card);
        foreach (string image in new[] { "imageBackground", "rewardImage", "completionSlider" })
        {
            SetInInspector(card, image, Child<Image>(card.gameObject, image));
        }
        foreach (string text in new[] { "nameText", "requirementText" })
        {
            SetInInspector(card, text, Child<TextMeshProUGUI>(card.gameObject, text).gameObject.AddComponent<LocalizedText>());
        }
        foreach (string toggle in new[] { "isActiveToggle", "isInactiveToggle" })
        {
            SetInInspector(card, toggle, Child<Toggle>(card.gameObject, toggle));
        }
        SetInInspector(card, "completionPercentageText", Child<TextMeshProUGUI>(card.gameObject, "completionPercentageText"));
        SetInInspector(card, "lockedImage", Child<Image>(card.gameObject, "lockedImage").gameObject);
        return panel;
    }

    /// <summary>Sets a serialized field as the scene does, private ones too.</summary>
    private static void SetInInspector(Component target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static GameObject Inactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    private static GameObject Service<T>() where T : Component
    {
        GameObject gameObject = Inactive(typeof(T).Name);
        gameObject.AddComponent<T>();
        return gameObject;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }
}

public static class Program
{
    public static void Main()
    {
        Services.Create();

        bool inputEnded = false;
        Thread input = new Thread(() => { while (Console.In.ReadLine() != null) { } inputEnded = true; });
        input.IsBackground = true;
        input.Start();

        // At least one frame runs, so the services' Start (their loads and saves) always happens.
        do
        {
            EngineLoop.Frame();
            Thread.Sleep(16);
        }
        while (!EngineLoop.QuitRequested && !inputEnded);

        // Input ended: quit as closing the window does, so the services get OnApplicationQuit.
        Application.Quit();
    }
}
