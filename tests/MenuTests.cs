/*
 * Drives the main menu through text steps and checks the visible screen, the button list and saved
 * PlayerPrefs. It covers panel navigation, Gravitas and Denarii purchases, the Banker exchange,
 * skin selection, debug keys, scene changes and the managers that outlive them. Several tests
 * write balances straight into PlayerPrefs before driving the menu, then read the saved keys back
 * afterwards. A button listed with "(disabled)" can't be pressed.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void NavigationShowsOnePanelAtATime()
    {
        // Only one panel's buttons are listed at each step, so matching this whole top-level list
        // after a Back shows that the previous panel was hidden.
        string main = "[Play] [Quit] [Store] [Account] [Settings] [Competition] [Appearance]";
        Assert.Contains("Gravitas: 0\nDenarii: 0", Run());
        Assert.Equal("[Audio] [Graphics] [Back]", Buttons(Run("click Settings")));
        Assert.Equal(main, Buttons(Run("click Back")));
        Assert.Equal("[Login] [Profile] [Back]", Buttons(Run("click Account")));
        Assert.Equal("[Audio] [Graphics] [Back]", Buttons(Run("click Back")));
        Assert.Equal("[Leaderboard] [Events] [Back]", Buttons(Run("click Back", "click Competition")));
        Assert.Equal("[ChariotSkin] [AvatarSkin] [HorsesSkin] [Back]", Buttons(Run("click Back", "click Appearance")));
        Assert.Equal("[ViaLatina] [Back]", Buttons(Run("click Back", "click Play")));
        Assert.Equal("[Chariots] [Upgrades] [Consumables] [Banker] [Back]", Buttons(Run("click Back", "click Store")));
        // Convert is disabled because the balance is still 0 Gravitas, short of the 1,000 that one
        // exchange takes.
        Assert.Equal("[Convert (disabled)] [Purchase] [Back]", Buttons(Run("click Banker")));
        Assert.Equal("[Chariots] [Upgrades] [Consumables] [Banker] [Back]", Buttons(Run("click Back")));
        Assert.Equal(main, Buttons(Run("click Back")));
    }

    [Fact]
    public void ConsumablesAreBoughtForGravitasAndSaved()
    {
        // 450 Gravitas buys four consumables at 100 each and leaves 50, less than a fifth costs,
        // so every Buy button ends disabled.
        PlayerPrefs.SetInt("TotalGravitas", 450);
        Run("click Store", "click Consumables", "click BuyNitroats", "click BuyWheels", "click BuyVeruta");
        string screen = Run("click BuyRevives");

        Assert.Contains("Gravitas: 50", screen);
        Assert.Contains("Revives: 4 - Cost: 100", screen);
        Assert.Equal("[BuyNitroats (disabled)] [BuyWheels (disabled)] [BuyVeruta (disabled)] [BuyRevives (disabled)] [Back]", Buttons(screen));
        // One purchase takes each count from 3 to 4, as the Revives line shows, and the new count
        // is saved under its own key.
        foreach (string key in new[] { "NitroatsCount", "WheelCount", "VerutaCount", "RevivesCount" })
        {
            Assert.Equal(4, PlayerPrefs.GetInt(key));
        }
    }

    [Fact]
    public void PurchasesAreRefusedWhenFundsRunShort()
    {
        PlayerPrefs.SetInt("TotalGravitas", 99);
        Run("click Store", "click Consumables");
        // The button is pressed through its UIManager field; 99 Gravitas is below the cost of 100,
        // so nothing is spent and the count key is never written, which the default of 3 in the
        // next read shows.
        Press(Find<UIManager>(), "nitroatsBuyButton");
        Assert.Equal(99, PlayerPrefs.GetInt("TotalGravitas"));
        Assert.Equal(3, PlayerPrefs.GetInt("NitroatsCount", 3));

        PlayerPrefs.SetInt("Denarii", 25);
        // 25 Denarii is 5 short, so this apple upgrade costs 30; the level stays 1, and CloseFunds
        // clears the message.
        Run("click Back", "click Upgrades", "click UpgradeApple");
        Press(Find<UpgradesPanel>(), "appleUpgradeButton");
        string screen = Run();
        Assert.Contains("Not enough Denarii! Need 5 more.", screen);
        Assert.Equal(1, UpgradeManager.Instance.GetAppleUpgradeLevel());
        Assert.DoesNotContain("Not enough", Run("click CloseFunds"));
    }

    [Fact]
    public void BankerConvertsGravitasIntoDenarii()
    {
        // F adds 1,000 Gravitas and 100 Denarii, exactly one exchange: 1,000 Gravitas become 10
        // Denarii, giving 0 and 110, after which Convert is disabled again.
        Run("key F", "click Store", "click Banker");
        Assert.Contains("NOTE: 1,000 Gravitas will be exchanged for 10 Denarii. Will you convert?", Run("click Convert"));
        Assert.DoesNotContain("NOTE", Run("click Cancel"));
        string screen = Run("click Convert", "click Yes");

        Assert.Contains("Gravitas: 0\nDenarii: 110", screen);
        Assert.Equal("[Convert (disabled)] [Purchase] [Back]", Buttons(screen));
    }

    [Fact]
    public void FailedConversionChangesNothing()
    {
        Run("key F", "click Store", "click Banker", "click Convert");
        // Spending one Gravitas while the note is open leaves 999, so Yes has to check the balance
        // again; both balances stay as they are and the note still closes.
        CurrencyManager.Instance.SpendGravitas(1);
        string screen = Run("click Yes");

        Assert.Contains("Gravitas: 999\nDenarii: 100", screen);
        Assert.DoesNotContain("NOTE", screen);
    }

    [Fact]
    public void EnergyUpgradeGoesToLevelFiveAndFeedsTheRace()
    {
        // 150 Denarii pay for all five energy levels exactly, leaving 0; at the top level the menu
        // shows 135, and the race started afterwards uses that energy.
        PlayerPrefs.SetInt("Denarii", 150);
        Run("click Store", "click Upgrades");
        for (int i = 0; i < 5; i++) Run("click UpgradeEnergy");

        Assert.Contains("Horse Energy: 135 - Level: Max", Run());
        Assert.Contains("[UpgradeEnergy (disabled)]", Run());
        Assert.Equal(0, PlayerPrefs.GetInt("Denarii"));
        Assert.Equal("[Chariots] [Upgrades] [Consumables] [Banker] [Back]", Buttons(Run("click Back")));
        Assert.Contains("Energy: 135", Run("click Back", "click Play", "click ViaLatina", "wait 1"));
    }

    [Fact]
    public void LockedSkinsCantBePressedAndConfirmSavesTheSelection()
    {
        // ChariotBlue stays locked, so the driver finds no pressable button for it, while
        // ChariotGold is saved as index 1 only after Confirm.
        string screen = Run("click Appearance", "click ChariotSkin");
        Assert.Contains("[ChariotRed] [ChariotGold] [ChariotBlue (disabled)]", screen);
        Assert.StartsWith("No pressable button", Run("click ChariotBlue"));

        Run("click ChariotGold", "click Confirm");
        Assert.Equal(1, PlayerPrefs.GetInt("ChariotSkinIndex"));
    }

    [Fact]
    public void MenuKeysAddResetAndUnlock()
    {
        // F adds funds, U unlocks skins, and R zeroes both balances, locks the skins again and
        // resets the Veruta upgrade level bought here.
        Assert.Contains("Gravitas: 1000\nDenarii: 100", Run("key F"));
        Run("click Store", "click Upgrades", "click UpgradeVeruta", "click Back", "click Back", "click Appearance", "click ChariotSkin");
        Assert.Contains("[ChariotBlue]", Run("key U"));

        string screen = Run("key R");
        Assert.Contains("Gravitas: 0\nDenarii: 0", screen);
        Assert.Contains("[ChariotBlue (disabled)]", screen);
        Assert.Equal(0, UpgradeManager.Instance.GetVerutaUpgradeLevel());
    }

    [Fact]
    public void ViaLatinaLoadsTheNextFrameAndQuitEnds()
    {
        // The race scene loads one frame after the click, so this step still shows the menu
        // heading with an empty body; one frame later the race starts at speed 10.0 and the menu
        // canvas is gone.
        Assert.Equal("== MainMenu ==\n\n", Run("click Play", "click ViaLatina"));
        Assert.StartsWith("== ViaLatina ==\nSpeed: 10.0", Run("wait 1"));
        Assert.Null(GameObject.Find("CanvasMainUI"));

        // The host is reset and the menu reloaded so Quit is clicked on a fresh menu, and the
        // click is seen through Host.QuitRequested.
        Host.Reset();
        Host.LoadScene("MainMenu");
        Run("click Quit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void ManagersPersistAndLaterCopiesRemoveThemselves()
    {
        // The instance captured before the race has to be the one alive after returning to the
        // menu, with a single copy of each manager left once the menu scene loads again.
        var currency = CurrencyManager.Instance;
        StartRace();
        Assert.Same(currency, Find<CurrencyManager>());
        Run("key Escape", "click PauseMainMenu", "click Confirm", "wait 1");

        Assert.Single(Object.FindObjectsByType<CurrencyManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<PriceManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<UpgradeManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<CosmeticsManager>(FindObjectsSortMode.None));
        Assert.Same(currency, CurrencyManager.Instance);
        Assert.Same(currency, Find<CurrencyManager>());
    }
}
