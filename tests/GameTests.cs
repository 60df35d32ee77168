/*
 * Plays the example host through its Run commands against the stub engine and checks the menu, the
 * store and the parking level by reading objects, PlayerPrefs, static variables, the store
 * controller and console output. The constructor redirects the console into a buffer, resets the
 * static state that the tests change and then calls Program.Open. That state is shared
 * process-wide, so the tests must not run in parallel. Most tests follow one order: wait so that
 * Start and the coroutines run, then click or touch, then read the result.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts clean with the example's menu scene and plays it through the example's commands.
public class GameTests
{
    /// <summary>
    /// This matches the colorGreen the builders give Menu and PlayerCar, so highlighted colors
    /// compare equal.
    /// </summary>
    static readonly Color green = new Color(0, 1, 0);
    /// <summary>
    /// This collects everything written to the console, including the OpenURL lines and the Debug
    /// messages checked below.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Console.SetOut(output);
        // Prefs live in memory for the whole process, so a value saved in one test would otherwise
        // reach the next.
        PlayerPrefs.DeleteAll();
        // The controller is static and outlives scene loads, so it is cleared to make each test
        // start its own store.
        Purchaser.m_StoreController = null;
        StandardPurchasingModule.approvePurchases = false;
        // The platform and reachability are pinned so that results do not depend on the machine
        // running the tests.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.quitRequested = false;
        // One chained assignment clears all four flags.
        StaticVariables.noAds = StaticVariables.crashed = StaticVariables.parked = StaticVariables.buySkipToken = false;
        Advertisement.metaData.Clear();
        // This loads scene 0 last, after every reset, so the menu's Awake sees the clean state.
        Program.Open();
    }

    static void Run(params string[] lines) => Array.ForEach(lines, Program.Run);
    /// <summary>
    /// Like Program.Find, this also finds inactive objects, but it returns null instead of
    /// throwing.
    /// </summary>
    static GameObject Obj(string name) => SceneManager.objects.Find(o => o.name == name);
    static T Get<T>(string name) => Obj(name).GetComponent<T>();
    static float Orbit => Get<RCC_Camera>("RCCCamera").orbitY;
    /// <summary>
    /// This reads the first material of the first border model, which starts yellow.
    /// </summary>
    static Color Border => Get<MeshRenderer>("Area_Finish_Model_1").materials[0].color;

    // Menu scene

    [Fact]
    public void OpeningShowsProgressTokensAndPrices()
    {
        PlayerPrefs.SetInt("currentLevel", 21);
        // 1.9 s is 114 frames, and 0.2 s more makes 126. The buy buttons are expected to be hidden
        // at the first check and shown at the second.
        Run("wait 1.9");
        Assert.Equal("LEVEL 22/220 PROGRESS %9", Get<Text>("TextCurrentLevel").text + " " + Get<Text>("TextProgress").text);
        // With no saved value, the balance is expected to start at 2.
        Assert.Equal(2, PlayerPrefs.GetInt("tokenBalance"));
        Assert.False(Obj("ButtonSkipToken").activeInHierarchy);
        Run("wait 0.2");
        Assert.True(Obj("ButtonSkipToken").activeInHierarchy && Obj("ButtonRemoveAds").activeInHierarchy);
        Assert.Equal("$0.99 $1.99", Get<Text>("TextPriceBuy10SkipToken").text + " " + Get<Text>("TextPriceBuyNoAds").text);
    }

    [Fact]
    public void OpeningRulesForTokensSkipsAndOwnedNoAds()
    {
        // When the saved day is today's, skipCount is expected to stay at 3.
        PlayerPrefs.SetInt("day", DateTime.Today.Day);
        PlayerPrefs.SetInt("skipCount", 3);
        Run("wait 0.1");
        Assert.Equal(3, PlayerPrefs.GetInt("skipCount"));
        PlayerPrefs.SetInt("tokenBalance", 5);
        // Day % 28 + 1 always differs from today: day 5 gives 6, day 28 gives 1 and day 31 gives
        // 4. The next opening is therefore expected to reset skipCount to 0 but leave the balance
        // alone.
        PlayerPrefs.SetInt("day", DateTime.Today.Day % 28 + 1);
        PlayerPrefs.SetInt("noads", 1);
        // Scene 0 is reloaded so that Awake and Start read the new prefs.
        Run("scene 0", "wait 2.1");
        Assert.Equal(0, PlayerPrefs.GetInt("skipCount"));
        Assert.Equal(5, PlayerPrefs.GetInt("tokenBalance"));
        Assert.True(StaticVariables.noAds && !Obj("ButtonRemoveAds").activeInHierarchy);
        // With noads owned, ButtonSkipToken is expected to move to anchoredPosition (0, 10).
        Assert.Equal(new Vector2(0, 10), Get<RectTransform>("ButtonSkipToken").anchoredPosition);
    }

    [Fact]
    public void PendingSkipTokenPurchaseIsMadeAtOpening()
    {
        StandardPurchasingModule.approvePurchases = true;
        // A skip token purchase flagged before opening is expected to be bought at start and the
        // flag cleared. That gives the starting 2 plus 10, which is 12.
        StaticVariables.buySkipToken = true;
        Run("wait 0.1");
        Assert.Equal(12, PlayerPrefs.GetInt("tokenBalance"));
        Assert.False(StaticVariables.buySkipToken);
    }

    [Fact]
    public void ConsentOpensOnFirstRunAndIsHandedToAdsLater()
    {
        // At 0.9 s the consent panel is expected to be still closed; the click follows after 1.1
        // s.
        Run("wait 0.9");
        Assert.False(Obj("PanelConsent").activeInHierarchy);
        Run("wait 0.2", "click Menu ButtonConfirmConsent");
        Assert.True(Obj("PanelMain").activeInHierarchy && !Obj("PanelConsent").activeInHierarchy);
        // The consent is expected to be handed to ads only on a later menu load, not in the scene
        // where it was given.
        Assert.Empty(Advertisement.metaData);
        Run("scene 0", "wait 0.02");
        Assert.True(Obj("PanelMain").activeInHierarchy);
        Assert.Equal("true", Advertisement.metaData["gdpr"].Get("consent"));
    }

    [Fact]
    public void StartGameNeedsNetworkUnlessNoAds()
    {
        // LoadScene is synchronous in the stub, so the level's PlayerCar can be found straight
        // after the click.
        Run("wait 0.1", "click Menu StartGame");
        Assert.NotNull(GameObject.Find("PlayerCar"));
        Application.internetReachability = NetworkReachability.NotReachable;
        // Without a network, the menu is expected to show PanelInternetReachability instead of
        // loading the level.
        Run("scene 0", "wait 0.1", "click Menu StartGame");
        Assert.True(Obj("PanelInternetReachability").activeInHierarchy && !Obj("PanelMain").activeInHierarchy);
        Run("click Menu ButtonMainMenu");
        Assert.True(!Obj("PanelInternetReachability").activeInHierarchy && Obj("PanelMain").activeInHierarchy);
        // Owning noads is expected to let the game start even with no network.
        PlayerPrefs.SetInt("noads", 1);
        Run("click Menu StartGame");
        Assert.NotNull(GameObject.Find("PlayerCar"));
    }

    [Fact]
    public void CarColorPaintsBodyAndDoors()
    {
        // Color 2 is the Blue entry of materialColors. The body changes its slot 1, as
        // bodyMaterialIndex is 1, and each door its slot 0.
        Run("wait 0.1", "click Menu CarColorSettings 2");
        Assert.Equal("Blue Blue Blue", Get<Renderer>("body").materials[1].name + " "
            + Get<Renderer>("doorLeft").materials[0].name + " " + Get<Renderer>("doorRight").materials[0].name);
        Assert.Equal(2, PlayerPrefs.GetInt("CarColorSelected"));
        Assert.True(Engine.bodyMaterialIndex == 1 && Engine.isHaveRightDoor);
        // With the right door off, choosing Red (1) is expected to leave that door Blue.
        Get<Menu>("Menu").isHaveRightDoor = false;
        Run("click Menu CarColorSettings 1");
        Assert.Equal("Blue", Get<Renderer>("doorRight").materials[0].name);
    }

    [Fact]
    public void ControlTypeIsHandedOnAndKept()
    {
        Run("wait 0.1", "click Menu CarControlSettings 1");
        Assert.Equal(RCC_Settings.ControlType.Button, RCC_Settings.Instance.controlType);
        // Loading scene 1 and then scene 0 rebuilds the menu; the choice survives because the
        // RCC_Settings instance is static.
        Run("scene 1", "scene 0", "wait 0.1");
        Assert.Equal(green, Get<Image>("ImageButton").color);
        Assert.Equal(Color.grey, Get<Image>("ImageSteer").color);
    }

    [Fact]
    public void SteerPositionIsHighlightedAndSaved()
    {
        Run("wait 0.1", "click Menu SteerPositionSettings 1");
        Assert.Equal(green, Get<Image>("ImageSteerRight").color);
        Assert.Equal(Color.grey, Get<Image>("ImageSteerLeft").color);
        Assert.True(StaticVariables.steerPosition == 1 && PlayerPrefs.GetInt("steerPosition") == 1);
    }

    [Fact]
    public void GyroSensitivityGoesToSettings()
    {
        // The slider value is set first, and the click reads it and is expected to print it as
        // "2.5".
        Run("slide SliderSensitivity 2.5", "click Menu ChangeGyroSensitivity");
        Assert.Equal(2.5f, RCC_Settings.Instance.gyroSensitivity);
        Assert.Equal("2.5", Get<Text>("TextSliderSensitivityRate").text);
    }

    [Fact]
    public void OptionsLinksAndQuit()
    {
        Run("click Menu OpenClosePanelOptions");
        Assert.True(Obj("PanelOptions").activeInHierarchy && !Obj("PanelMain").activeInHierarchy);
        Run("click Menu OpenClosePanelOptions");
        Assert.True(!Obj("PanelOptions").activeInHierarchy && Obj("PanelMain").activeInHierarchy);
        // Each link prints one OpenURL line in order; the carriage returns are removed so the
        // check also holds with Windows line ends.
        Run("click Menu RateUs r", "click Menu ButtonOtherGame o", "click Menu ButtonGoLink l", "click Menu ButtonQuitGame");
        Assert.Equal("OpenURL r\nOpenURL o\nOpenURL l\n", output.ToString().Replace("\r", ""));
        Assert.True(Application.quitRequested);
    }

    // Store

    [Fact]
    public void StoreStartsAndRefusesAProductWithoutPrice()
    {
        // Without a price, AddProduct marks noads unavailable, so even an approved purchase is
        // expected to be refused and logged.
        StandardPurchasingModule.prices.Remove("noads");
        StandardPurchasingModule.approvePurchases = true;
        Run("wait 0.1", "click Menu ButtonBuyRemoveAd");
        Assert.True(Purchaser.m_StoreController.products.WithID("skiptoken10").availableToPurchase);
        Assert.Contains("Not purchasing product", output.ToString());
        Assert.Equal(0, PlayerPrefs.GetInt("noads"));
    }

    [Fact]
    public void BuyingTokensIsUnpaidUnlessApproved()
    {
        // The stub store declines by default, so OnPurchaseFailed is expected in the output and
        // the balance stays 2.
        Run("wait 0.1", "click Menu ButtonBuy10Token");
        Assert.Contains("OnPurchaseFailed", output.ToString());
        Assert.Equal(2, PlayerPrefs.GetInt("tokenBalance"));
        StandardPurchasingModule.approvePurchases = true;
        Run("click Menu ButtonBuy10Token");
        Assert.Equal("12", Get<Text>("TextTokenBalance").text);
    }

    [Fact]
    public void BuyingNoAdsIsUnpaidUnlessApproved()
    {
        // 2.1 s is 126 frames, enough for the buy buttons to be shown.
        Run("wait 2.1", "click Menu ButtonBuyRemoveAd");
        Assert.True(Obj("ButtonRemoveAds").activeInHierarchy);
        StandardPurchasingModule.approvePurchases = true;
        Run("click Menu ButtonBuyRemoveAd");
        Assert.False(Obj("ButtonRemoveAds").activeInHierarchy);
        // After the purchase, ButtonSkipToken is expected to take pivot (0.5, 0).
        Assert.Equal(new Vector2(0.5f, 0), Get<RectTransform>("ButtonSkipToken").pivot);
        Assert.True(StaticVariables.noAds && PlayerPrefs.GetInt("noads") == 1);
    }

    [Fact]
    public void NoAdsReceiptIsRestoredOnApplePlatformsAndByCheckProduct()
    {
        StandardPurchasingModule.approvePurchases = true;
        Run("wait 2.1", "click Menu ButtonBuyRemoveAd");
        // Only the prefs and the flag are wiped. The static store controller and the receipt set
        // by the approved purchase are left in place for the restore.
        PlayerPrefs.DeleteAll();
        StaticVariables.noAds = false;
        // On Linux, restore is expected to be refused with a message and to save nothing.
        Run("scene 0", "wait 2.1", "click Purchaser RestorePurchases");
        Assert.Contains("Not supported on this platform", output.ToString());
        Assert.Equal(0, PlayerPrefs.GetInt("noads"));
        // On an Apple platform, the store's RestoreTransactions replays the receipted product
        // through ProcessPurchase.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Run("click Purchaser RestorePurchases");
        Assert.True(StaticVariables.noAds && !Obj("ButtonRemoveAds").activeInHierarchy);
        // CheckProduct is expected to find the receipt again after the prefs are wiped and to save
        // noads once more.
        PlayerPrefs.DeleteAll();
        Run("click Menu CheckProduct");
        Assert.Equal("Restored", Get<Text>("TextRestore").text);
        Assert.Equal(1, PlayerPrefs.GetInt("noads"));
    }

    // Parking level

    [Fact]
    public void AnchorFollowsTheCar()
    {
        // One frame after the drive, CarAround is expected to have the car's position and y angle.
        Run("scene 1", "drive 3 4 45 0", "wait 0.02");
        Assert.Equal("(3.00, 0.00, 4.00) 45", Obj("CarAround").transform.position + " " + Obj("CarAround").transform.rotation.eulerAngles.y);
    }

    [Fact]
    public void AutoTopViewSwitchesOffAndOn()
    {
        Run("scene 1", "wait 0.02", "touch CarAround OnCollisionEnter Wall");
        // The label color after a hit is kept so that the second click can be checked against it.
        Color label = Get<Text>("TextAutoTopCam").color;
        Run("click CarAround ButtonAutoTopCam");
        Assert.Equal(Color.grey, Get<Text>("TextAutoTopCam").color);
        Assert.Equal(35, Orbit);
        Assert.Equal(1, PlayerPrefs.GetInt("autotopcamera"));
        Run("click CarAround ButtonAutoTopCam");
        Assert.Equal(label, Get<Text>("TextAutoTopCam").color);
        // A default of 1 is passed so that a missing key would fail; the stored value must really
        // be 0.
        Assert.Equal(0, PlayerPrefs.GetInt("autotopcamera", 1));
    }

    [Fact]
    public void SavedOffSettingMeansNoTopView()
    {
        // A saved 1 is expected to keep the top view off: after a hit, the label is grey and the
        // orbit stays 35.
        PlayerPrefs.SetInt("autotopcamera", 1);
        Run("scene 1", "wait 0.02", "touch CarAround OnCollisionEnter Wall");
        Assert.Equal(Color.grey, Get<Text>("TextAutoTopCam").color);
        Assert.Equal(35, Orbit);
    }

    [Fact]
    public void TopViewReturnsAfterTheLastContact()
    {
        // Two contacts are expected to raise the orbit to 90.
        Run("scene 1", "wait 0.02", "touch CarAround OnCollisionEnter Wall", "touch CarAround OnCollisionEnter Cone");
        Assert.Equal(90, Orbit);
        // With Cone still touching, 0.7 s after Wall leaves the orbit is expected to stay at 90.
        Run("touch CarAround OnCollisionExit Wall", "wait 0.7");
        Assert.Equal(90, Orbit);
        Run("touch CarAround OnCollisionExit Cone", "wait 0.5");
        Assert.Equal(90, Orbit);
        // 30 frames after the last exit it is still 90, and after 39 frames it is 35, so the
        // return is expected between 0.5 s and 0.65 s after the last contact.
        Run("wait 0.15");
        Assert.Equal(35, Orbit);
    }

    [Fact]
    public void NewHitWithinTheDelayKeepsTopView()
    {
        // A new hit 0.3 s after the exit is expected to cancel the return, although 0.8 s pass in
        // all.
        Run("scene 1", "wait 0.02", "touch CarAround OnCollisionEnter Wall", "touch CarAround OnCollisionExit Wall",
            "wait 0.3", "touch CarAround OnCollisionEnter Cone", "wait 0.5");
        Assert.Equal(90, Orbit);
    }

    [Fact]
    public void CrashFlashesTheHitObjectOnlyWithContacts()
    {
        Run("scene 1", "wait 0.02");
        // A Collision built here has an empty contacts array, and it is expected to cause no
        // crash; touch adds one contact point.
        Obj("PlayerCar").SendMessage("OnCollisionEnter", new Collision { gameObject = Obj("Cone") });
        Assert.False(Get<Rigidbody>("PlayerCar").isKinematic || StaticVariables.crashed);
        Run("touch PlayerCar OnCollisionEnter Cone");
        Assert.True(Get<Rigidbody>("PlayerCar").isKinematic && StaticVariables.crashed);
        // 19 frames after the crash, the hit cone is expected to wear the Crashed material, and
        // after 18 more its own again.
        Run("wait 0.32");
        Assert.Equal("Crashed", Get<Renderer>("Cone").materials[0].name);
        Run("wait 0.3");
        Assert.Equal("Cone", Get<Renderer>("Cone").materials[0].name);
    }

    [Fact]
    public void ParkingInsideTheAreaTurnsBordersGreenAfterAQuarterSecond()
    {
        // Near the centre (10, 20), at 275 degrees against a 90 degree bay and at speed 0.5, the
        // first OnTriggerStay is expected to leave the borders yellow, while one 6 frames later
        // turns them green.
        Run("scene 1", "wait 0.2", "drive 10.5 19.5 275 0.5", "touch PlayerCar OnTriggerStay Area_Finish");
        Assert.Equal(Color.yellow, Border);
        Run("wait 0.1", "touch PlayerCar OnTriggerStay Area_Finish");
        Assert.True(Border.Equals(green) && StaticVariables.parked);
        Run("touch PlayerCar OnTriggerExit Area_Finish");
        Assert.True(Border.Equals(Color.yellow) && !StaticVariables.parked);
    }

    [Theory]
    [InlineData("drive 10 20 290 0")]
    [InlineData("drive 11 20 270 0")]
    [InlineData("drive 10 21 270 0")]
    [InlineData("drive 10 20 270 1")]
    [InlineData("drive 10 20 150 0", 30)]
    public void EachParkingConditionFailingTurnsBordersRed(string drive, float bay = 90)
    {
        // Each row keeps the car at the bay centre, at 270 degrees and at rest, except for one
        // value: angle 290, x 11, z 21, speed 1, or the bay turned to 30 with the car at 150.
        Run("scene 1", "wait 0.3", drive);
        // The bay is turned after the drive and before the touch, so only the row that passes a
        // bay angle changes it from 90.
        Obj("Area_Finish").transform.rotation = Quaternion.Euler(0, bay, 0);
        Run("touch PlayerCar OnTriggerStay Area_Finish");
        Assert.True(Border.Equals(Color.red) && !StaticVariables.parked);
    }
}
