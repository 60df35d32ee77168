/*
 * Keeps this object on the player car so its collisions are reported around the car. While the
 * feature is on and the camera is in TPS mode, a contact tilts the RCC camera to a top view; when
 * the last contact ends, a delayed coroutine restores the normal orbit unless a new contact began.
 * A settings button toggles the feature and saves it to PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarAroundControl : MonoBehaviour {

    public RCC_Camera rcc_camera;
    public Transform playerCar;
    public Text textAutoTopCam;

    bool enter;
    bool waitExitCoroutineStarted;
    int collisionCount;
    bool on = true;          // switcher for on/off button in settings
    float defaultHeightDamping;
    Color defaultColor;

    void Awake()
    {
        rcc_camera = GameObject.Find("RCCCamera").GetComponent<RCC_Camera>();
        playerCar = GameObject.Find("PlayerCar").transform;

    }

    private void Start()
    {
        // A stored 1 means the feature is off, so the saved flag is the inverse of on.
        if (PlayerPrefs.GetInt("autotopcamera", 0) == 1)
        {
            on = false;
            defaultColor = textAutoTopCam.color;
            textAutoTopCam.color = Color.grey;
        }
        else
        {
            on = true;
        }


    }

    void Update()
    {
        transform.position = playerCar.position;
        transform.rotation = playerCar.rotation;
    }

    public void ButtonAutoTopCam()
    {
        if (on)
        {
            on = false;
            defaultColor = textAutoTopCam.color;
            textAutoTopCam.color = Color.grey;
            rcc_camera.minOrbitY = 5f;
            rcc_camera.orbitY = 35f;
            PlayerPrefs.SetInt("autotopcamera", 1);
        }
        else
        {
            on = true;
            textAutoTopCam.color = defaultColor;
            PlayerPrefs.SetInt("autotopcamera", 0);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // Counts overlapping contacts, e.g. two obstacles touching gives 2, so the exit check
        // fires only when the last one leaves.
        collisionCount++;
        if (rcc_camera.cameraMode == RCC_Camera.CameraMode.TPS && !enter && on)
        {
            defaultHeightDamping = rcc_camera.TPSHeightDamping;
            rcc_camera.orbitY = 90f;
            enter = true;
        }
    }

    void OnCollisionExit(Collision col)
    { 
        enter = false;
        // Checked before the decrement, so a count of 1 here means this exit ends the final
        // contact.
        if (!waitExitCoroutineStarted && collisionCount == 1 && on)
        {
            StartCoroutine(WaitExit());
        }
        collisionCount--;
    }


    IEnumerator WaitExit()
    {
        waitExitCoroutineStarted = true;
        // The 0.6 second wait gives a new contact time to set enter again and cancel the restore.
        yield return new WaitForSeconds(0.6f);
        if (!enter && rcc_camera.cameraMode == RCC_Camera.CameraMode.TPS)
        {
            rcc_camera.minOrbitY = 5f;
            rcc_camera.orbitY = 35f;
        }
        waitExitCoroutineStarted = false;
    }

}
