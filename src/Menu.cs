/*
 * Runs the main menu scene. On Start it turns vsync off and caps the frame rate at 60. It then
 * restores the saved car colour, control scheme and steer side from PlayerPrefs, applying them to
 * the scene's car renderers and to RCC_Settings. It shows level progress, resets the daily skip
 * counter, and shows either the consent panel or the main panel. State passes to other scenes
 * through StaticVariables and PlayerPrefs keys. Store prices and purchases go through Purchaser's
 * static store controller and its Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Advertisements;

public class Menu : MonoBehaviour 
{
	public string packageName;

	[Space (10)]
	public GameObject[] cars;
    public Material[] materialColors;

    public int bodyMaterialIndex;
    public int doorMaterialIndex;
    public bool isHaveRightDoor;

    [Space (10)]
    public Slider sliderSensitivity;
    public Text textSliderSensitivityRate;
    public Image imageSteer;
    public Image imageButton;
    public Image imageSensor;

    public Image imageSteerLeft;
    public Image imageSteerRight;


    [Space(10)]
    public GameObject panelOptions;
    public GameObject panelMain;
    public GameObject panelLoading;
    public GameObject panelConsent;
    public GameObject panelInternetReachability;
    public Color colorGreen;
    public Color colorGrey;
    public Text textCurrentLevel;
    public Text textProgress;

	[Space (10)]
	public Text textPriceBuy10SkipToken;
	public Text textPriceBuyNoAds;
	public GameObject buttonBuy10SkipToken;
	public GameObject buttonBuyNoAds;

    /// <summary>
    /// Cache for RCC_Settings.Instance, filled on first use of the RCCSettings property and reused
    /// after that.
    /// </summary>
    RCC_Settings RCCSettingsInstance;
    RCC_Settings RCCSettings
    {
        get
        {
            if (RCCSettingsInstance == null)
                RCCSettingsInstance = RCC_Settings.Instance;
            return RCCSettingsInstance;
        }
    }

    void Start()
    {
        // Unity ignores targetFrameRate while vSyncCount is above zero, so vsync is turned off
        // first.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Init();
    }

    void Init()
    {
        AudioListener.volume = 1;     

        // The saved colour, control and steer choices are applied before the panels open, so the
        // options panel already shows them highlighted.
        CarColorSettings();
        CarControlSettings();
		SteerPositionSettings ();

       

        LoadLevelInfo();
        LoadSkip();

		// GetInt returns 0 when the key is missing, so a first launch also shows the consent
		// panel, after a one-second delay. Only players who already confirmed consent get the
		// Unity Ads gdpr metadata set to true here.
		if (PlayerPrefs.GetInt ("consent") == 0) {
			StartCoroutine (OpenConsentPanel());
		} else {
			panelMain.SetActive (true);
			MetaData gdpr = new MetaData ("gdpr");
			gdpr.Set ("consent", "true");
			Advertisement.SetMetaData (gdpr);
		}

		// The flag is only ever raised here, never lowered, so a noAds value set earlier in the
		// session stays.
		if (PlayerPrefs.GetInt ("noads", 0) == 1) {
			StaticVariables.noAds = true;
		}


		// On the first launch only, the token balance is set to 2, overwriting any stored value.
		// The onetime key then blocks this on later launches.
		if (PlayerPrefs.GetInt("onetime", 0) == 0)
		{
			PlayerPrefs.SetInt("tokenBalance", 2);
			PlayerPrefs.SetInt("onetime", 1);
		}


		// A pending purchase request held in StaticVariables starts here. The flag is cleared so
		// reloading the menu does not start the purchase again.
		if (StaticVariables.buySkipToken) {
			ButtonBuy10Token ();
			StaticVariables.buySkipToken = false;
		}

		StartCoroutine (LoadInAppButtons());

    }

	/// <summary>
	/// If the store controller holds a receipt for noads, the flag is saved and the restore text
	/// and static flag are updated. GameObject.Find returns only active objects, so the null check
	/// skips a remove-ads button that is already hidden.
	/// </summary>
	public void CheckProduct(){
		Debug.Log ("Product Checked Buyed");
		if (Purchaser.m_StoreController.products.WithID ("noads").hasReceipt) {
			PlayerPrefs.SetInt ("noads", 1);
			GameObject.Find ("TextRestore").GetComponent<Text> ().text = "Restored";
			if(GameObject.Find ("ButtonRemoveAds") != null)
			GameObject.Find ("ButtonRemoveAds").SetActive (false);
            StaticVariables.noAds = true;
            Debug.Log("Product Checked Buyed");

		}
	}

	/// <summary>
	/// After waiting 2 s, the purchase buttons appear only if the skip-token price string is set.
	/// When noads is owned, its button is hidden and the skip button is re-pivoted to
	/// bottom-centre, 10 units up, to sit alone. The price is also kept in StaticVariables for
	/// other screens.
	/// </summary>
	IEnumerator LoadInAppButtons(){
		yield return new WaitForSeconds (2f);
		if (Purchaser.m_StoreController.products.WithID ("skiptoken10").metadata.localizedPriceString != null) {
			buttonBuyNoAds.SetActive (true);
			buttonBuy10SkipToken.SetActive (true);

			if (PlayerPrefs.GetInt ("noads", 0) == 1) {
				buttonBuyNoAds.SetActive (false);
				buttonBuy10SkipToken.GetComponent<RectTransform> ().pivot = new Vector2 (0.5f, 0);
				buttonBuy10SkipToken.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 10);
			} else {
				textPriceBuyNoAds.text = Purchaser.m_StoreController.products.WithID ("noads").metadata.localizedPriceString;
			}
			textPriceBuy10SkipToken.text = Purchaser.m_StoreController.products.WithID ("skiptoken10").metadata.localizedPriceString;
			StaticVariables.skipTokenPrice = Purchaser.m_StoreController.products.WithID ("skiptoken10").metadata.localizedPriceString;


		}

	}

	/// <summary>
	/// Players without noads need a network connection. No connection shows the internet panel.
	/// Wi-Fi or carrier data hides the main panel, shows loading and loads build scene 1. Players
	/// who own noads load the scene with no check.
	/// </summary>
	public void StartGame()
	{
		if (PlayerPrefs.GetInt ("noads",0) == 0) {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				panelMain.SetActive(false);
				panelInternetReachability.SetActive(true);
			} else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
				panelMain.SetActive (false);
				panelLoading.SetActive (true);
				SceneManager.LoadScene (1);
			} else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
				panelMain.SetActive (false);
				panelLoading.SetActive (true);
				SceneManager.LoadScene (1);
			}
		
		} else {
			panelMain.SetActive (false);
			panelLoading.SetActive (true);
			SceneManager.LoadScene (1);
		
		}
	}

    /// <summary>
    /// The saved level is zero-based. With currentLevel 54, the label reads "LEVEL 55/220".
    /// Progress uses integer division: 5400 / 220 = 24, so the fraction is truncated.
    /// </summary>
    void LoadLevelInfo()
    {
        StaticVariables.currentLevel = PlayerPrefs.GetInt("currentLevel", 0);
        textCurrentLevel.text = "LEVEL " + (StaticVariables.currentLevel + 1) + "/220";
        textProgress.text = "PROGRESS %" + (StaticVariables.currentLevel * 100 / 220);
    }
    /// <summary>
    /// Only the day of the month is stored and compared. When the stored day is 14 and today is the
    /// 15th, skipCount resets to 0 and 15 is stored.
    /// </summary>
    void LoadSkip()
    {
        if (PlayerPrefs.GetInt("day") != DateTime.Today.Day)
        {
            PlayerPrefs.SetInt("skipCount", 0);
            PlayerPrefs.SetInt("day", DateTime.Today.Day);
        }
    }
    public void RateUs(string GameUrl)
	{
		Application.OpenURL (GameUrl);
	}

    ///////////////////////// SETTINGS
    public void CarColorSettings(int colorId = -1)
    {
        if (colorId == -1)
            colorId = PlayerPrefs.GetInt("CarColorSelected", 0);
        else
            PlayerPrefs.SetInt("CarColorSelected", colorId);
        Material[] mats = new Material[GameObject.Find("body").GetComponent<Renderer>().materials.Length];
        for (int i = 0; i < GameObject.Find("body").GetComponent<Renderer>().materials.Length; i++)
        {
            mats[i] = GameObject.Find("body").GetComponent<Renderer>().materials[i];
        }
        mats[bodyMaterialIndex] = materialColors[colorId];
        GameObject.Find("body").GetComponent<Renderer>().materials = mats;


        Material[] mats2 = new Material[GameObject.Find("doorLeft").GetComponent<Renderer>().materials.Length];
        for (int i = 0; i < GameObject.Find("doorLeft").GetComponent<Renderer>().materials.Length; i++)
        {
            mats2[i] = GameObject.Find("doorLeft").GetComponent<Renderer>().materials[i];
        }
        mats2[doorMaterialIndex] = materialColors[colorId];
        GameObject.Find("doorLeft").GetComponent<Renderer>().materials = mats2;

        if (isHaveRightDoor) {
            Material[] mats3 = new Material[GameObject.Find("doorRight").GetComponent<Renderer>().materials.Length];
            for (int i = 0; i < GameObject.Find("doorRight").GetComponent<Renderer>().materials.Length; i++)
            {
                mats3[i] = GameObject.Find("doorRight").GetComponent<Renderer>().materials[i];
            }
            mats3[doorMaterialIndex] = materialColors[colorId];
            GameObject.Find("doorRight").GetComponent<Renderer>().materials = mats3;
        }

        Engine.bodyMaterialIndex = bodyMaterialIndex;
        Engine.doorMaterialIndex = doorMaterialIndex;
        Engine.isHaveRightDoor = isHaveRightDoor;
    }

    public void ChangeGyroSensitivity()
    {
        RCCSettings.gyroSensitivity = sliderSensitivity.value;
        // The ".0" format keeps one decimal and drops a leading zero, so 0.5 shows as ".5" and 1.5
        // as "1.5".
        textSliderSensitivityRate.text = sliderSensitivity.value.ToString(".0");
    }
    /// <summary>
    /// Maps 0 to Sensor, 1 to Button and 2 to Steer. Any other index leaves controlType unchanged.
    /// </summary>
    void ChangeControl(int index)
    {
        switch (index)
        {
            // Sensor
            case 0:
                RCCSettings.controlType = RCC_Settings.ControlType.Sensor;
                break;

            // Button
            case 1:
                RCCSettings.controlType = RCC_Settings.ControlType.Button;
                break;

            // Steer
            case 2:
                RCCSettings.controlType = RCC_Settings.ControlType.Steer;
                break;
        }
    }
    /// <summary>
    /// Passing -1 loads the saved side, with 0 as the default. Any other value is saved. Both
    /// images are greyed first, then 0 lights the left one and 1 the right one. Other values leave
    /// both grey.
    /// </summary>
    public void SteerPositionSettings(int steerPosition = -1)
    {
        if (steerPosition == -1)
            StaticVariables.steerPosition = PlayerPrefs.GetInt("steerPosition", 0);
        else
        {
            PlayerPrefs.SetInt("steerPosition", steerPosition);
            StaticVariables.steerPosition = steerPosition;
        }

        imageSteerLeft.color = colorGrey;
        imageSteerRight.color = colorGrey;

        if (StaticVariables.steerPosition == 0)
            imageSteerLeft.color = colorGreen;
        if (StaticVariables.steerPosition == 1)
            imageSteerRight.color = colorGreen;

    }
	/// <summary>
	/// With nothing saved, the control defaults to 2 (Steer). The matching icon turns green and the
	/// index is then applied to RCC_Settings.
	/// </summary>
	public void CarControlSettings(int controlId = -1)
    {
        int index = 2;

        if (controlId == -1)
            index = PlayerPrefs.GetInt("Control", 2);
        else
        {
            index = controlId;
            PlayerPrefs.SetInt("Control", controlId);
        }

        imageSensor.color = colorGrey;
        imageButton.color = colorGrey;
        imageSteer.color = colorGrey;

        if (index == 0)
            imageSensor.color = colorGreen;
        if (index == 1)
            imageButton.color = colorGreen;
        if (index == 2)
            imageSteer.color = colorGreen;

        ChangeControl(index);
    }

    //////////////////////// UI BUTTONS
	public void OpenClosePanelOptions()
	{
		if (panelOptions.activeInHierarchy) {
			panelOptions.SetActive (false);
			panelMain.SetActive (true);
		}
		else {
			panelOptions.SetActive (true);
			panelMain.SetActive (false);
		}
	}
    public void ButtonOtherGame(string otherGameUrl)
    {
        Application.OpenURL(otherGameUrl);
    }


	/// <summary>
	/// Closes the no-internet panel shown by StartGame and returns to the main panel.
	/// </summary>
	public void ButtonMainMenu(){
		panelInternetReachability.SetActive (false);
		panelMain.SetActive (true);
	}

    public void ButtonQuitGame()
    {
        Application.Quit();
    }
	/// <summary>
	/// Stores consent so later Init calls skip the consent panel and set the gdpr metadata instead.
	/// </summary>
	public void ButtonConfirmConsent(){
		PlayerPrefs.SetInt ("consent", 1);
		panelConsent.SetActive (false);
		panelMain.SetActive (true);
	}

	public void ButtonGoLink(string link){
		Application.OpenURL (link);
	}

	IEnumerator OpenConsentPanel(){
		yield return new WaitForSeconds (1f);
		panelConsent.SetActive (true);
	}

	/// <summary>
	/// Starts the store purchase. The tokens are credited later in Purchaser.ProcessPurchase, not
	/// here.
	/// </summary>
	public void ButtonBuy10Token(){
		Purchaser.Instance.Buy10SkipToken ();
	}

	public void ButtonBuyRemoveAd(){
		Purchaser.Instance.BuyNoAds ();
	}
}
