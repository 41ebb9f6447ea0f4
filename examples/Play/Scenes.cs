/*
 * Builds the game's two scenes in code and registers a builder for each scene name with Host. Each
 * builder creates objects through Make and Ui, then fills the scripts' serialized fields by name
 * with Set. Panel, Button and Text create a UI element and store its component in the named field
 * in one step, so every field name must exist on the owner's class or the build throws. The
 * objects are created in the order in which the scripts need each other at wake-up. Some panels
 * are deactivated once their children are in place.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the game's two scenes from its own classes and sets their serialized fields, as Unity's
/// scene files would. There is no art: objects carry only the components the scripts use.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("MainMenu", BuildMainMenu);
        Host.RegisterScene("ViaLatina", BuildViaLatina);
    }

    /// <summary>
    /// Sets a serialized field by its name, looking through the base classes too.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // The type chain is searched class by class from the most derived type upward, with
        // DeclaredOnly. Private fields declared on a base class are not returned when searching a
        // derived type, so this walk is needed to reach them. The first class that declares the
        // name wins.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                // SetValue throws when value cannot be assigned to the field's type, so the Image
                // from Panel can only go into an Image-typed field.
                info.SetValue(target, value);
                return;
            }
        }
        // A misspelt field name stops the scene build here instead of leaving the field unset.
        throw new ArgumentException($"{target.GetType().Name} has no field {field}");
    }

    private static GameObject Make(string name, Transform parent, Vector3 position, params Type[] components)
    {
        var go = new GameObject(name);
        // Passing false keeps the given values as local ones. With a null parent the object is a
        // root, and position is its world position.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    private static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        // UI objects get a RectTransform and are never positioned here.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    private static Transform Panel(object owner, string field, Transform parent, string name)
    {
        var panel = Ui(name, parent, typeof(Image));
        Set(owner, field, panel.GetComponent<Image>());
        // The transform is returned rather than the Image so that the caller can build the panel's
        // children under it.
        return panel.transform;
    }

    private static Button Button(object owner, string field, Transform parent, string name)
    {
        var button = Ui(name, parent, typeof(Button)).GetComponent<Button>();
        Set(owner, field, button);
        return button;
    }

    private static TMP_Text Text(object owner, string field, Transform parent, string name)
    {
        var text = Ui(name, parent, typeof(TMP_Text)).GetComponent<TMP_Text>();
        // A null owner builds a text that no script field points to, as used for the skin button
        // prefab's label.
        if (owner != null) Set(owner, field, text);
        return text;
    }

    /// <summary>
    /// Clips carry only a name and hold no sound data.
    /// </summary>
    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private static CosmeticsManager.CosmeticItem Skin(string name, bool unlocked) =>
        new CosmeticsManager.CosmeticItem { name = name, unlockedByDefault = unlocked };

    private static void BuildMainMenu()
    {
        // The persistent managers come first so that they are awake when UIManager wakes.
        Make("CurrencyManager", null, Vector3.zero, typeof(CurrencyManager));
        Make("PriceManager", null, Vector3.zero, typeof(PriceManager));
        Make("UpgradeManager", null, Vector3.zero, typeof(UpgradeManager));
        var cosmetics = Make("CosmeticsManager", null, Vector3.zero, typeof(CosmeticsManager)).GetComponent<CosmeticsManager>();
        // ChariotRed and ChariotGold are unlocked by default and ChariotBlue is not.
        Set(cosmetics, "chariotSkins", new[] { Skin("ChariotRed", true), Skin("ChariotGold", true), Skin("ChariotBlue", false) });

        GameObject canvas = Ui("CanvasMainUI", null, typeof(Canvas), typeof(UIManager));
        var ui = canvas.GetComponent<UIManager>();
        Transform c = canvas.transform;
        Set(ui, "mainMenuCanvas", canvas);
        Set(ui, "panelBackground", Ui("Background", c, typeof(Image)));
        Set(ui, "imageFiefdomLogo", Ui("FiefdomLogo", c, typeof(Image)));
        // Each of these texts is stored twice. Text puts the TMP_Text into titleText, and the
        // outer Set puts its GameObject into textMainTitle; Gravitas and Denarii work the same
        // way.
        Set(ui, "textMainTitle", Text(ui, "titleText", c, "Title").gameObject);
        Set(ui, "textGravitas", Text(ui, "gravitasText", c, "Gravitas").gameObject);
        Set(ui, "textDenarii", Text(ui, "denariiText", c, "Denarii").gameObject);

        Transform main = Panel(ui, "panelMain", c, "PanelMain");
        // Buttons get no text child, so Commands names them by GameObject name and the typed
        // "click Play" presses this one. Names such as Back and Title repeat across panels.
        Button(ui, "playButton", main, "Play");
        Button(ui, "quitButton", main, "Quit");
        Button(ui, "storeButton", main, "Store");
        Button(ui, "accountButton", main, "Account");
        Button(ui, "settingsButton", main, "Settings");
        Button(ui, "competitionButton", main, "Competition");
        Button(ui, "buttonAppearance", main, "Appearance");

        Transform settings = Panel(ui, "panelSettings", c, "PanelSettings");
        Text(ui, "titleSettingsText", settings, "Title");
        Button(ui, "buttonAudio", settings, "Audio");
        Button(ui, "buttonGraphics", settings, "Graphics");
        Button(ui, "buttonBack", settings, "Back");

        Transform store = Panel(ui, "panelStore", c, "PanelStore");
        Text(ui, "titleStoreText", store, "Title");
        Button(ui, "buttonChariots", store, "Chariots");
        Button(ui, "buttonUpgrades", store, "Upgrades");
        Button(ui, "buttonConsumables", store, "Consumables");
        Button(ui, "buttonBanker", store, "Banker");
        Button(ui, "buttonStoreBack", store, "Back");

        // The upgrade buttons and texts are stored on the UpgradesPanel script, while UIManager
        // gets only the panel itself.
        var upgrades = Ui("PanelUpgrades", c, typeof(Image), typeof(UpgradesPanel)).GetComponent<UpgradesPanel>();
        Set(ui, "upgradesPanel", upgrades);
        Transform u = upgrades.transform;
        // Field and object names are built from each item. For example, apple gives the field
        // appleUpgradeText on an object named appleText, and appleUpgradeButton on a button named
        // UpgradeApple.
        foreach (string item in new[] { "apple", "energy", "wheels", "nitroats", "veruta" })
        {
            Text(upgrades, item + "UpgradeText", u, item + "Text");
            Button(upgrades, item + "UpgradeButton", u, "Upgrade" + char.ToUpper(item[0]) + item.Substring(1));
        }
        Button(upgrades, "upgradesBackButton", u, "Back");
        // The insufficient-funds panel is nested inside the upgrades panel and is owned by
        // UpgradesPanel.
        Transform funds = Panel(upgrades, "panelInsufficientFunds", u, "PanelInsufficientFunds");
        Text(upgrades, "fundsMessage", funds, "FundsMessage");
        Button(upgrades, "closeFundsButton", funds, "CloseFunds");

        Transform consumables = Panel(ui, "panelConsumables", c, "PanelConsumables");
        Text(ui, "titleConsumablesText", consumables, "Title");
        // For example, nitroats gives the field nitroatsText on an object of the same name, and
        // nitroatsBuyButton on a button named BuyNitroats; all of these are stored on UIManager.
        foreach (string item in new[] { "nitroats", "wheels", "veruta", "revives" })
        {
            Text(ui, item + "Text", consumables, item + "Text");
            Button(ui, item + "BuyButton", consumables, "Buy" + char.ToUpper(item[0]) + item.Substring(1));
        }
        Button(ui, "consumablesBackButton", consumables, "Back");

        Transform account = Panel(ui, "panelAccount", c, "PanelAccount");
        Text(ui, "titleAccountText", account, "Title");
        Button(ui, "buttonLogin", account, "Login");
        Button(ui, "buttonProfile", account, "Profile");
        Button(ui, "buttonAccountBack", account, "Back");

        Transform competition = Panel(ui, "panelCompetition", c, "PanelCompetition");
        Text(ui, "titleCompetitionText", competition, "Title");
        Button(ui, "buttonLeaderboard", competition, "Leaderboard");
        Button(ui, "buttonEvents", competition, "Events");
        Button(ui, "buttonCompetitionBack", competition, "Back");

        Transform course = Panel(ui, "panelCourseSelection", c, "PanelCourseSelection");
        Button(ui, "buttonViaLatina", course, "ViaLatina");
        Button(ui, "buttonCourseBack", course, "Back");

        Transform banker = Panel(ui, "panelBanker", c, "PanelBanker");
        Text(ui, "titleBankerText", banker, "Title");
        Button(ui, "buttonConvert", banker, "Convert");
        Button(ui, "buttonPurchase", banker, "Purchase");
        Button(ui, "buttonBankerBack", banker, "Back");
        // The convert warning is a child of the banker panel, not of the canvas.
        Transform warning = Panel(ui, "panelConvertWarning", banker, "PanelConvertWarning");
        Text(ui, "convertWarningText", warning, "Warning");
        Button(ui, "buttonYesConvert", warning, "Yes");
        Button(ui, "buttonCancel", warning, "Cancel");

        Transform appearance = Panel(ui, "panelAppearance", c, "PanelAppearance");
        Button(ui, "buttonChariotSkin", appearance, "ChariotSkin");
        Button(ui, "buttonAvatarSkin", appearance, "AvatarSkin");
        Button(ui, "buttonHorsesSkin", appearance, "HorsesSkin");
        Button(ui, "buttonAppearanceBack", appearance, "Back");

        Transform chariot = Panel(ui, "panelChariotAppearance", c, "PanelChariotAppearance");
        Text(ui, "chariotAppearanceText", chariot, "Title");
        // SkinGrid has only a RectTransform and is stored as a Transform, to hold skin buttons
        // made from skinButtonPrefab.
        Set(ui, "skinGrid", Ui("SkinGrid", chariot).transform);
        Button(ui, "buttonChariotChangeAppearance", chariot, "Confirm");
        Button(ui, "buttonChariotAppearanceBack", chariot, "Back");
        // The prefab comes from Host.Prefab rather than Ui. Its Label child is built with no
        // owner, so no field points at that text.
        GameObject skinButton = Host.Prefab("SkinButton", typeof(RectTransform), typeof(Button));
        Text(null, null, skinButton.transform, "Label");
        Set(ui, "skinButtonPrefab", skinButton);
    }

    private static void BuildViaLatina()
    {
        // SceneCleanup comes first so that leftovers are gone before anything else wakes.
        Make("SceneCleanup", null, Vector3.zero, typeof(SceneCleanup));
        // GameManager and RaceManager are kept here so that the player and HUD built later can be
        // wired into them.
        var game = Make("GameManager", null, Vector3.zero, typeof(GameManager)).GetComponent<GameManager>();
        var race = Make("RaceManager", null, Vector3.zero, typeof(RaceManager)).GetComponent<RaceManager>();
        Make("InputManager", null, Vector3.zero, typeof(InputManager));

        GameObject hudCanvas = Ui("HUD", null, typeof(Canvas), typeof(HUDManager));
        var hud = hudCanvas.GetComponent<HUDManager>();
        Transform h = hudCanvas.transform;
        // Each HUD field name doubles as its object's name.
        foreach (string field in new[] { "speedText", "energyText", "chariotHPText", "runTimeText", "gravitasText", "offRoadText", "verutaText", "wheelsText", "nitroatsText", "revivesText" })
        {
            Text(hud, field, h, field);
        }
        GameObject popup = Ui("RevivePopup", h, typeof(Image));
        Set(hud, "revivePopup", popup);
        Text(hud, "reviveMessageText", popup.transform, "ReviveMessage");
        Button(hud, "reviveButton", popup.transform, "Revive");
        Button(hud, "reviveMainMenuButton", popup.transform, "ReviveMainMenu");
        GameObject end = Ui("EndPanel", h, typeof(Image));
        Set(hud, "endPanel", end);
        Text(hud, "endTitleText", end.transform, "EndTitle");
        Text(hud, "endDetailsText", end.transform, "EndDetails");
        Button(hud, "endMainMenuButton", end.transform, "EndMainMenu");
        // Both panels are deactivated only after their children are built and stored, so
        // HUDManager holds every reference while they start hidden.
        popup.SetActive(false);
        end.SetActive(false);

        var pool = Make("MessagePoolManager", null, Vector3.zero, typeof(MessagePoolManager)).GetComponent<MessagePoolManager>();
        Set(pool, "gravitasTextPrefab", Host.Prefab("GravitasText", typeof(RectTransform), typeof(TMP_Text)));
        Set(pool, "boostTextPrefab", Host.Prefab("BoostText", typeof(RectTransform), typeof(TMP_Text)));
        // Pooled message texts belong to the HUD canvas.
        Set(pool, "canvas", hudCanvas.GetComponent<Canvas>());

        GameObject pauseCanvas = Ui("PauseCanvas", null, typeof(Canvas), typeof(PauseManager));
        var pause = pauseCanvas.GetComponent<PauseManager>();
        GameObject pausePanel = Ui("PausePanel", pauseCanvas.transform, typeof(Image));
        Set(pause, "pausePanel", pausePanel);
        Text(pause, "pauseTitleText", pausePanel.transform, "PauseTitle");
        Button(pause, "resumeButton", pausePanel.transform, "Resume");
        Button(pause, "mainMenuButton", pausePanel.transform, "PauseMainMenu");
        GameObject confirmation = Ui("ConfirmationPanel", pauseCanvas.transform, typeof(Image));
        Set(pause, "confirmationPanel", confirmation);
        Text(pause, "warningText", confirmation.transform, "Warning");
        Button(pause, "cancelButton", confirmation.transform, "Cancel");
        Button(pause, "confirmButton", confirmation.transform, "Confirm");
        // The pause and confirmation panels also start hidden, after PauseManager has its
        // references.
        pausePanel.SetActive(false);
        confirmation.SetActive(false);

        // A flat terrain from x -100 to 100 and z -50 to 2550, long enough for 240 s at speed 10, with 2-unit alphamap cells: the road
        // (layer 1) runs along x = 0, with a pond (layer 2, water) on its left, at x -30 to -8 and z -10
        // to 30.
        var terrain = Make("Terrain", null, new Vector3(-100f, 0f, -50f), typeof(Terrain)).GetComponent<Terrain>();
        // The size matches the alphamap grid: 100 columns of 2 units give 200 in x, and 1300 rows
        // of 2 units give 2600 in z.
        terrain.terrainData = new TerrainData { size = new Vector3(200f, 50f, 2600f) };
        // The map is indexed [z, x, layer], as the engine's TerrainData reads it, with one weight
        // per layer: 0 ground, 1 road, 2 pond.
        var alphamaps = new float[1300, 100, 3];
        for (int z = 0; z < 1300; z++)
        {
            for (int x = 0; x < 100; x++)
            {
                // These are cell centres. The terrain starts at x -100 and z -50 with 2-unit
                // cells, so cell x 0 is centred on -99 and cell z 0 on -49.
                float worldX = x * 2f - 99f, worldZ = z * 2f - 49f;
                bool pond = worldX > -30f && worldX < -8f && worldZ > -10f && worldZ < 30f;
                // Each cell gets weight 1 on exactly one layer, and pond is checked before road.
                // For example, x 50 gives worldX 1, which falls within |x| < 6, so it is road;
                // cells x 47 to 52 (worldX -5 to 5) form the road. The pond covers cells x 35 to
                // 45 and z 20 to 39.
                alphamaps[z, x, pond ? 2 : Math.Abs(worldX) < 6f ? 1 : 0] = 1f;
            }
        }
        // Writing from cell 0,0 lets the array cover the whole terrain.
        terrain.terrainData.SetAlphamaps(0, 0, alphamaps);

        GameObject player = BuildPlayer(terrain);
        // The player is built before the arches and obstacles, and the managers made earlier
        // receive its components here.
        Set(game, "playerTransform", player.transform);
        Set(race, "playerMovement", player.GetComponent<PlayerMovement>());
        Set(race, "hudManager", hud);
        Set(race, "gameManager", game);

        Make("ArchManager", null, Vector3.zero, typeof(ArchManager));
        for (int i = 1; i <= 3; i++)
        {
            // Three arches sit at z 60, 100 and 140 (40 × i + 20), numbered 1 to 3. archManager is
            // left unset, so each ArchController finds the ArchManager made just above in its
            // Start.
            var arch = Make("Arch" + i, null, new Vector3(0f, 0f, 40f * i + 20f), typeof(ArchController), typeof(Collider), typeof(AudioSource));
            // Arches are triggers, so the chariot drives through them and OnTriggerEnter fires.
            arch.GetComponent<Collider>().isTrigger = true;
            var controller = arch.GetComponent<ArchController>();
            Set(controller, "archNumber", i);
            Set(controller, "archPassSound", Clip("ArchPass"));
            Set(controller, "gate", Make("Gate" + i, arch.transform, Vector3.zero));
            Text(controller, "rewardText", arch.transform, "Reward" + i);
        }
        var finish = Make("FinishArch", null, new Vector3(0f, 0f, 240f), typeof(FinishArchController), typeof(Collider), typeof(AudioSource));
        finish.GetComponent<Collider>().isTrigger = true;
        // The finish arch is number 4, at z 240. Set finds archNumber and archPassSound even where
        // a base class declares them.
        Set(finish.GetComponent<FinishArchController>(), "archNumber", 4);
        Set(finish.GetComponent<FinishArchController>(), "archPassSound", Clip("FinishPass"));
        // The finish line sits 10 units past the finish arch.
        Make("FinishLine", null, new Vector3(0f, 0f, 250f), typeof(FinishLine), typeof(Collider)).GetComponent<Collider>().isTrigger = true;

        // The log pile has a trigger for the chariot and a solid collider the hay wagon hits.
        var logPile = Make("LogPile", null, new Vector3(0f, 0f, 80f), typeof(LogPile), typeof(Collider), typeof(Collider));
        logPile.tag = "LogPile";
        // Only the Collider that GetComponent returns becomes the trigger; the other keeps
        // isTrigger false.
        logPile.GetComponent<Collider>().isTrigger = true;
        Set(logPile.GetComponent<LogPile>(), "raceManager", race);
        Set(logPile.GetComponent<LogPile>(), "logPileHitSound", Clip("LogPileHit"));
        // The fallen tree's collider stays solid, unlike the log pile's trigger.
        var tree = Make("FallenTree", null, new Vector3(0f, 0f, 120f), typeof(FallenTree), typeof(Collider)).GetComponent<FallenTree>();
        Set(tree, "raceManager", race);
        Set(tree, "fallenTreeHitSound", Clip("FallenTreeHit"));

        // The wagon starts on its first waypoint. The waypoints at x -8 and 8 take it across the
        // road at z 170.
        var wagon = Make("HayWagon", null, new Vector3(-8f, 0f, 170f), typeof(HayWagonController), typeof(Rigidbody), typeof(Collider), typeof(AudioSource));
        var wagonController = wagon.GetComponent<HayWagonController>();
        Set(wagonController, "terrain", terrain);
        Set(wagonController, "waypoints", new[] { Make("WagonPoint1", null, new Vector3(-8f, 0f, 170f)).transform, Make("WagonPoint2", null, new Vector3(8f, 0f, 170f)).transform });
        Set(wagonController, "horseAnimators", new[] { Make("WagonHorse1", wagon.transform, new Vector3(-1f, 0f, 2f), typeof(Animator)).GetComponent<Animator>(), Make("WagonHorse2", wagon.transform, new Vector3(1f, 0f, 2f), typeof(Animator)).GetComponent<Animator>() });
        Set(wagonController, "wagonSound", wagon.GetComponent<AudioSource>());
        // The rolling clip is set on the AudioSource itself, while the hit sound goes in a
        // separate clip field.
        wagon.GetComponent<AudioSource>().clip = Clip("WagonRolling");
        Set(wagonController, "wagonHitSound", Clip("WagonHit"));

        Make("VerutaStack", null, new Vector3(0f, 0f, 20f), typeof(VerutaStack), typeof(Collider)).GetComponent<Collider>().isTrigger = true;
        // The water trigger sits at x -19, z 10, the centre of the painted pond (x -30 to -8, z
        // -10 to 30). It is on the Water layer, index 4 in the engine's built-in list.
        var water = Make("Water", null, new Vector3(-19f, 0f, 10f), typeof(Collider));
        water.layer = LayerMask.NameToLayer("Water");
        water.GetComponent<Collider>().isTrigger = true;
        // The bridge carries the Bridge tag and a solid collider.
        Make("Bridge", null, new Vector3(0f, 0f, 200f), typeof(Collider)).tag = "Bridge";
    }

    private static GameObject BuildPlayer(Terrain terrain)
    {
        // The player starts half a unit up at z 0, behind the veruta stack and the first arch.
        var player = Make("Player", null, new Vector3(0f, 0.5f, 0f), typeof(Rigidbody), typeof(Collider), typeof(PlayerMovement));
        player.tag = "Player";
        var movement = player.GetComponent<PlayerMovement>();
        Set(movement, "terrain", terrain);
        // Only minSpeed is overridden; the other PlayerMovement values keep their class defaults.
        Set(movement, "minSpeed", 2f);
        // The first AudioSource is the one other scripts find with GetComponent.
        foreach (string source in new[] { "audioSourceNitro", "audioSourceTrot", "audioSourceGallop", "audioSourceMovement", "audioSourceResting", "audioSourceWind", "audioSourceVeruta" })
        {
            // Seven AudioSources go on the player object itself, one per field, added in the
            // listed order.
            Set(movement, source, player.AddComponent<AudioSource>());
        }
        foreach (string clip in new[] { "nitroatsSound", "movementSound", "landingSound1", "landingSound2", "verutaFireSound", "wheelRepairSound", "horsesRestingSound", "windSound" })
        {
            Set(movement, clip, Clip(clip));
        }
        foreach (string particles in new[] { "landingDust", "nitroFlameRight", "nitroFlameLeft" })
        {
            // Each particle system is its own child object, named after its field.
            Set(movement, particles, Make(particles, player.transform, Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
        }
        // The two horses sit 1 unit to either side and 3 ahead of the player.
        Set(movement, "horseAnimators", new[] { Make("HorseLeft", player.transform, new Vector3(-1f, 0f, 3f), typeof(Animator)).GetComponent<Animator>(), Make("HorseRight", player.transform, new Vector3(1f, 0f, 3f), typeof(Animator)).GetComponent<Animator>() });
        Set(movement, "verutaSpawnPoint", Make("VerutaSpawnPoint", player.transform, new Vector3(0f, 1f, 2f)).transform);
        // The veruta projectile is a prefab tagged Veruta with a trigger collider.
        GameObject veruta = Host.Prefab("Veruta", typeof(Rigidbody), typeof(Collider), typeof(VerutaProjectile));
        veruta.tag = "Veruta";
        veruta.GetComponent<Collider>().isTrigger = true;
        Set(movement, "verutaPrefab", veruta);
        // The camera is a child 4 up and 8 behind. The MainCamera tag lets Camera.main return it.
        Make("Main Camera", player.transform, new Vector3(0f, 4f, -8f), typeof(Camera)).tag = "MainCamera";
        return player;
    }
}
