/*
 * Drives a ViaLatina race frame by frame and checks the HUD text, the player's transform and
 * Rigidbody, Time.timeScale and saved PlayerPrefs. It covers driving and energy, off-road and HP
 * deaths with revives, the time limit, arch rewards and best times, consumables with their
 * cooldowns, obstacles, javelins, air time, pausing and scene cleanup. Wait and hold counts are
 * frames; the 11995-frame wait that reads 239.9s means about 0.02 s per frame, so 250 frames make
 * five seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests : GameTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with a race freshly begun.
    /// </summary>
    public RaceTests() => StartRace();

    private static Vector3 Position => Player.transform.position;

    [Fact]
    public void DrivingFollowsKeysMouseAndRoad()
    {
        // 150 frames of W reach the top speed of 20.0 and drain energy to 80; braking with S slows
        // to 2.0, and 400 idle frames refill energy to 100.
        string screen = Run("hold W 150");
        Assert.Contains("Speed: 20.0", screen);
        Assert.Contains("Energy: 80", screen);
        Assert.Contains("Speed: 2.0", Run("hold S 200"));
        Assert.Contains("Energy: 100", Run("wait 400"));

        // Steering right for 30 frames turns the chariot to a yaw of 90 and off the road; the
        // warning is up within 200 more frames, and off-road speed is 12.0.
        Assert.DoesNotContain("Off road", Run("steer 1 30"));
        Assert.Equal(90f, Player.transform.eulerAngles.y, 0.1f);
        Assert.Contains("Off road! Back to the road within", Run("wait 200"));
        Assert.Contains("Speed: 12.0", Run("wait 100"));
    }

    [Fact]
    public void EmptyEnergyRestsTheHorsesForFiveSeconds()
    {
        // Counts one-frame W holds until the resting message appears, which takes 600 to 700
        // frames of full throttle.
        int frames = 0;
        while (!Run("hold W 1").Contains("Horses resting!")) frames++;
        Assert.InRange(frames, 600, 700);
        // While the horses rest, speed is held at 2.0 even with W down; the five-second rest is
        // about 250 frames, so the message is gone within 10 frames after these 246.
        Assert.Contains("Speed: 2.0", Run("hold W 245"));
        Assert.Contains("Horses resting!", Run());
        string screen = Run("hold W 10");
        Assert.DoesNotContain("Horses resting!", screen);
        Assert.DoesNotContain("Speed: 2.0", screen);
    }

    [Fact]
    public void OffRoadDeathRevivesAtTheLastArch()
    {
        // Passing Arch1 sets the revive point; 300 off-road frames end the run and freeze time at
        // timeScale 0 behind the popup.
        Run("touch Arch1", "steer 1 30");
        string screen = Run("wait 300");
        Assert.Contains("You strayed too far from the road!\nRevives left: 3", screen);
        Assert.Equal("[Revive] [ReviveMainMenu]", Buttons(screen));
        Assert.Equal(0f, Time.timeScale);

        // A revive uses one of the three, puts the chariot back at x 0 and z about 60 with a yaw
        // of 0, restarts time and clears the off-road warning.
        Assert.Contains("Revives: 2", Run("click Revive"));
        Assert.Equal(0f, Position.x);
        Assert.Equal(60f, Position.z, 0.5f);
        Assert.Equal(0f, Player.transform.eulerAngles.y, 0.1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("Off road", Run("wait 5"));
    }

    [Fact]
    public void ZeroHPOpensThePopupAndWithoutRevivesTheRaceIsLost()
    {
        // Each touch of FallenTree costs 25 HP, so four bring 100 to 0; the popup shows on the
        // next frame, and a revive restores 100 HP.
        for (int i = 0; i < 4; i++) Run("touch FallenTree", "leave FallenTree");
        Assert.Contains("Your chariot has been destroyed!", Run("wait 1"));
        Assert.Contains("HP: 100", Run("click Revive"));

        // With no revives saved, the same loss offers only the way back to the menu, and arriving
        // there sets timeScale back to 1.
        PlayerPrefs.SetInt("RevivesCount", 0);
        for (int i = 0; i < 4; i++) Run("touch FallenTree", "leave FallenTree");
        string screen = Run("wait 1");
        Assert.Contains("Race lost!\nNo revives left.", screen);
        Assert.Equal("[EndMainMenu]", Buttons(screen));
        Assert.StartsWith("== MainMenu ==", Run("click EndMainMenu", "wait 1"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TimeLimitEndsTheRace()
    {
        // 11995 frames read 239.9s; the next 10 cross the 240s limit, and the clock then stays at
        // 240.0.
        Assert.Contains("Time: 239.9s", Run("wait 11995"));
        string screen = Run("wait 10");
        Assert.Contains("Time's up!\nThe 240s limit has passed.\nChariot HP: 100", screen);
        Assert.Contains("Time: 240.0s", Run("wait 10"));
    }

    [Fact]
    public void ArchesPayAFallingRewardAndTheFinishEndsTheRace()
    {
        // An arch's reward falls over time: Arch1 offers 37 after 634 frames, the amount is saved
        // to TotalGravitas at once, and its gate is deactivated.
        Run("wait 634");
        Assert.Contains("Arch 1: 37 Gravitas", Run());
        GameObject gate = GameObject.Find("Gate1");
        string screen = Run("touch Arch1");
        Assert.Contains("Gravitas: 37", screen);
        Assert.DoesNotContain("Arch 1:", screen);
        Assert.False(gate.activeSelf);
        Assert.Equal(37, PlayerPrefs.GetInt("TotalGravitas"));

        // By now Arch 3 is down to 10, and 37 plus Arch2's payout plus 10 makes 96; the finish
        // adds 99 to reach 195 and saves the 57.74 s record under BestTime_ViaLatina.
        Run("touch Arch2", "wait 2249");
        Assert.Contains("Arch 3: 10 Gravitas", Run());
        Assert.Contains("Gravitas: 96", Run("touch Arch3"));

        screen = Run("touch FinishArch");
        Assert.Contains("Gravitas: 195", screen);
        Assert.Contains("Race finished!\nTime: 57.74s\nNew record!\nGravitas earned: 195", screen);
        Assert.Equal(57.74f, PlayerPrefs.GetFloat("BestTime_ViaLatina"), 0.01f);
    }

    [Fact]
    public void FinishShowsThePreviousBest()
    {
        // A best of 100 s is beaten and shown as the previous one, while a best of 0.01 s is kept
        // and reported unchanged.
        PlayerPrefs.SetFloat("BestTime_ViaLatina", 100f);
        Assert.Contains("New record! Previous best: 100.00s", Run("touch FinishArch"));

        PlayerPrefs.SetFloat("BestTime_ViaLatina", 0.01f);
        Run("click EndMainMenu", "wait 1");
        StartRace();
        Assert.Contains("Best time: 0.01s", Run("touch FinishArch"));
        Assert.Equal(0.01f, PlayerPrefs.GetFloat("BestTime_ViaLatina"));
    }

    [Fact]
    public void FinishLineEndsTheRaceOnce()
    {
        // OnRaceEnded is reached through its type, so the handler is removed before the asserts to
        // keep it out of later tests; touching the line twice still raises the event only once.
        int ended = 0;
        System.Action count = () => ended++;
        GameEvents.OnRaceEnded += count;
        Run("touch FinishLine", "leave FinishLine", "touch FinishLine");
        GameEvents.OnRaceEnded -= count;

        Assert.Equal(1, ended);
        Assert.Contains("Race finished!", Run());
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void WheelsNitroatsAndJavelinsAreSpentAndSaved()
    {
        // Each consumable starts at 3 and each use saves one less: the tree takes 25 HP, a Wheel
        // repairs 10 for 85, Nitroats lifts speed to 35.0, and Space throws one javelin.
        Run("touch FallenTree");
        string screen = Run("key R");
        Assert.Contains("HP: 85", screen);
        Assert.Contains("Wheels: 2", screen);
        screen = Run("key N");
        Assert.Contains("Speed: 35.0", screen);
        Assert.Contains("Nitroats: 2", screen);
        screen = Run("key Space");
        Assert.Contains("Veruta: 2", screen);
        Assert.Single(Object.FindObjectsByType<VerutaProjectile>(FindObjectsSortMode.None));
        Assert.Equal(2, PlayerPrefs.GetInt("WheelCount"));
        Assert.Equal(2, PlayerPrefs.GetInt("NitroatsCount"));
        Assert.Equal(2, PlayerPrefs.GetInt("VerutaCount"));
    }

    [Fact]
    public void ConsumablesRunOutWithAMessage()
    {
        // With every count at 0, each key shows its own message and no javelin is spawned.
        PlayerPrefs.SetInt("WheelCount", 0);
        PlayerPrefs.SetInt("NitroatsCount", 0);
        PlayerPrefs.SetInt("VerutaCount", 0);
        Assert.Contains("No Wheels left!", Run("key R"));
        Assert.Contains("No Nitroats left!", Run("key N"));
        Assert.Contains("No More Veruta!", Run("key Space"));
        Assert.Empty(Object.FindObjectsByType<VerutaProjectile>(FindObjectsSortMode.None));
    }

    [Fact]
    public void KeysHaveACooldownAndAreBlockedByPauseAndPopup()
    {
        // The second R in the same step falls inside the cooldown, so only one Wheel is spent; 25
        // frames later R is still ignored because the game is paused.
        Run("key R", "key R");
        Assert.Equal(2, PlayerPrefs.GetInt("WheelCount"));
        Run("wait 25", "key Escape", "key R");
        Assert.Equal(2, PlayerPrefs.GetInt("WheelCount"));

        // The off-road death popup blocks both keys too; NitroatsCount still returns the -1 read
        // default, so N saved nothing.
        Run("key Escape", "steer 1 30", "wait 300");
        Run("key R", "key N");
        Assert.Equal(2, PlayerPrefs.GetInt("WheelCount"));
        Assert.Equal(-1, PlayerPrefs.GetInt("NitroatsCount", -1));
    }

    [Fact]
    public void NitroatsEndsAfterItsDurationOrOffRoadAndIsNotSpentWhenRefused()
    {
        // The boost lasts about 150 frames: still 35.0 after 148, back to 20.0 five frames later.
        Run("key N");
        Assert.Contains("Speed: 35.0", Run("wait 148"));
        Assert.Contains("Speed: 20.0", Run("wait 5"));

        // Leaving the road ends a running boost, whose Nitroats is already spent; pressing N again
        // while off road is refused without spending, so the count stays 1.
        Run("wait 25", "key N", "steer 1 30");
        Assert.DoesNotContain("Speed: 35.0", Run());
        Assert.Equal(1, PlayerPrefs.GetInt("NitroatsCount"));
        Run("wait 25", "key N");
        Assert.Equal(1, PlayerPrefs.GetInt("NitroatsCount"));
    }

    [Fact]
    public void UpgradeLevelsSetRepairAndJavelinsPerThrow()
    {
        // The saved upgrade levels take effect in a race started after the host reset and the menu
        // reload.
        PlayerPrefs.SetInt("WheelsUpgradeLevel", 1);
        PlayerPrefs.SetInt("VerutaUpgradeLevel", 1);
        Host.Reset();
        Host.LoadScene("MainMenu");
        StartRace();

        // At Wheels level 1 a repair gives 20, so 75 becomes 95.
        Run("touch FallenTree", "key R");
        Assert.Contains("HP: 95", Run());
        Run("key Space");
        // Veruta level 1 throws three javelins at yaws 0, 10 and -10; eulerAngles reports -10 as
        // 350, so the sorted array ends with 350.
        float[] yaws = Object.FindObjectsByType<VerutaProjectile>(FindObjectsSortMode.None)
            .Select(v => (float)System.Math.Round(v.transform.eulerAngles.y)).OrderBy(y => y).ToArray();
        Assert.Equal(new[] { 0f, 10f, 350f }, yaws);
    }

    [Fact]
    public void ObstaclesCostHPAndKnockTheChariot()
    {
        // A FallenTree costs 25 HP and shoves the chariot, leaving a nonzero Rigidbody velocity.
        string screen = Run("touch FallenTree");
        Assert.Contains("HP: 75", screen);
        Assert.Contains("-25 HP!", screen);
        Assert.NotEqual(Vector3.zero, Player.GetComponent<Rigidbody>().linearVelocity);

        // Driving into a LogPile costs 25 HP, pays no Gravitas, slows the chariot to 15.0 and
        // removes the pile; the HayWagon then takes another 25.
        Run("hold W 100");
        screen = Run("touch LogPile");
        Assert.Contains("HP: 50", screen);
        Assert.Contains("Gravitas: 0", screen);
        Assert.Contains("Speed: 15.0", screen);
        Assert.Null(GameObject.Find("LogPile"));

        Assert.Contains("HP: 25", Run("touch HayWagon"));
    }

    [Fact]
    public void NitroatsMakesTheChariotImmune()
    {
        // While Nitroats is active, none of the three obstacles takes any HP.
        Run("key N", "touch FallenTree", "touch LogPile");
        Assert.Contains("HP: 100", Run("touch HayWagon"));
    }

    [Fact]
    public void JavelinsDestroyTreesAndLogPilesForGravitas()
    {
        // Each javelin is touched onto its target by its clone name, and the 25-frame wait clears
        // the throw cooldown; the two kills pay 100 Gravitas in all and leave no projectile.
        Run("key Space", "touch FallenTree Veruta(Clone)", "wait 25", "key Space");
        Assert.Contains("Gravitas: 100", Run("touch LogPile Veruta(Clone)"));
        Assert.Null(GameObject.Find("FallenTree"));
        Assert.Null(GameObject.Find("LogPile"));
        Assert.Empty(Object.FindObjectsByType<VerutaProjectile>(FindObjectsSortMode.None));
    }

    [Fact]
    public void HayWagonDrivesBackAndForthAndRemovesLogPiles()
    {
        // The wagon swings out to about x 7 and back to about x -7, and a LogPile it touches is
        // destroyed.
        GameObject wagon = GameObject.Find("HayWagon");
        Run("wait 100");
        Assert.InRange(wagon.transform.position.x, 6.9f, 8f);
        Run("wait 120");
        Assert.InRange(wagon.transform.position.x, -8f, -6.9f);

        Run("touch LogPile HayWagon");
        Assert.Null(GameObject.Find("LogPile"));
    }

    [Fact]
    public void HayWagonSoundStopsAtZeroHPAndRestartsOnRevive()
    {
        // The wagon's sound stops once HP reaches 0 and plays again after the revive.
        AudioSource sound = GameObject.Find("HayWagon").GetComponent<AudioSource>();
        Assert.True(sound.isPlaying);
        for (int i = 0; i < 4; i++) Run("touch FallenTree", "leave FallenTree");
        Assert.False(sound.isPlaying);
        Run("wait 1", "click Revive");
        Assert.True(sound.isPlaying);
    }

    [Fact]
    public void VerutaStackAddsThreeJavelins()
    {
        // The stack adds three to the starting three, saves 6 and disappears.
        Assert.Contains("Veruta: 6", Run("touch VerutaStack"));
        Assert.Equal(6, PlayerPrefs.GetInt("VerutaCount"));
        Assert.Null(GameObject.Find("VerutaStack"));
    }

    [Fact]
    public void AirTimePaysGravitasAndCostsHP()
    {
        // Rising 3 units and staying up for 55 frames earns 10 Gravitas and costs 10 HP, which the
        // landing reports as total damage.
        string screen = Run("lift 3", "wait 55");
        Assert.Contains("Gravitas: 10", screen);
        Assert.Contains("HP: 90", screen);
        Assert.Contains("Total HP Damage: -10", Run("lift -3"));
    }

    [Fact]
    public void WaterAndBridgesDontCountAsAir()
    {
        // HP reads 98 after each lifted spell over Water, on both visits, and over the Bridge; it
        // only drops to 96 once the Bridge is left while still lifted.
        Run("touch Water", "lift 3");
        Assert.Contains("HP: 98", Run("wait 15"));
        Run("lift -3", "leave Water", "steer -1 30", "wait 60", "touch Water", "lift 3");
        Assert.Contains("HP: 98", Run("wait 20"));

        Run("lift -3", "leave Water", "touch Bridge", "lift 3");
        Assert.Contains("HP: 98", Run("wait 20"));
        Run("leave Bridge");
        Assert.Contains("HP: 96", Run("wait 15"));
    }

    [Fact]
    public void GravitasFeedbackFadesAndTheTotalReachesTheMenu()
    {
        // The +50 Gravitas feedback lasts about 100 frames, and the saved 50 shows on the menu
        // after leaving through the pause confirm.
        Assert.Contains("+50 Gravitas", Run("touch Arch1"));
        Assert.Contains("+50 Gravitas", Run("wait 99"));
        Assert.DoesNotContain("+50 Gravitas", Run("wait 2"));

        Assert.Contains("Gravitas: 50\nDenarii: 0", Run("key Escape", "click PauseMainMenu", "click Confirm", "wait 1"));

        // A scene that holds two GameManagers keeps one of them.
        var build = typeof(Scenes).GetMethod("BuildViaLatina", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // The private scene builder is reached by reflection, and a second GameManager is created
        // after the scene's own; the Arch1 reward still shows.
        Host.RegisterScene("ViaLatina", () => { build.Invoke(null, null); new GameObject("GameManager", typeof(GameManager)); });
        StartRace();
        Assert.Contains("+50 Gravitas", Run("touch Arch1"));
        Assert.Single(Object.FindObjectsByType<GameManager>(FindObjectsSortMode.None));
    }

    [Fact]
    public void PauseStopsTimeAndConfirmsTheWayOut()
    {
        // Pausing sets timeScale to 0, so 50 frames leave the clock at 0.0s; Escape from the
        // warning goes back to the pause buttons instead of resuming.
        string screen = Run("key Escape");
        Assert.Contains("Paused", screen);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("Time: 0.0s", Run("wait 50"));

        Assert.Equal("[Resume] [PauseMainMenu]", Buttons(Run("key Escape", "key Escape")));
        Assert.Contains("Warning: All progress will be lost", Run("click PauseMainMenu"));
        Assert.Equal("[Resume] [PauseMainMenu]", Buttons(Run("key Escape")));
        Assert.Equal("[Cancel] [Confirm]", Buttons(Run("click PauseMainMenu")));
        Assert.StartsWith("== MainMenu ==", Run("click Confirm", "wait 1"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void LeftoverMenuCanvasIsRemovedWhenTheRaceWakes()
    {
        // The real menu canvas is renamed and kept across loads beside an empty object named
        // CanvasMainUI; after one race frame, neither that name nor any UIManager can be found.
        Host.Reset();
        Host.LoadScene("MainMenu");
        GameObject canvas = GameObject.Find("CanvasMainUI");
        canvas.name = "LeftoverUI";
        Object.DontDestroyOnLoad(canvas);
        Object.DontDestroyOnLoad(new GameObject("CanvasMainUI"));
        UnityEngine.SceneManagement.SceneManager.LoadScene("ViaLatina");
        Run("wait 1");

        Assert.Null(GameObject.Find("CanvasMainUI"));
        Assert.Null(Find<UIManager>());
    }
}
