/*
 * Tracks collisions and parking for the car it is attached to. Start finds Area_Finish and its
 * four border models by name. A coroutine sets controlState every 0.25 s, and OnTriggerStay clears
 * it after each check, so parking is judged at most once per interval. A good park turns the
 * borders green and sets StaticVariables.parked. A failed check turns them red, and leaving the
 * area turns them yellow and clears parked. Any collision with contacts freezes the rigidbody,
 * sets StaticVariables.crashed and starts flashing the object that was hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCar : MonoBehaviour
{

    private RCC_CarControllerV3 carController;

    public Material crashedObjectMaterial;
    public Material[] originalMaterials;
    private bool originalMaterialCached;
    /// <summary>
    /// Holds Area_Finish_Model_1 to _4. A missing name leaves a null slot, which the colour loops
    /// below would then use.
    /// </summary>
    private GameObject[] areaFinishBorders = new GameObject[4];
    private GameObject finish_area;
    private bool controlState;
    public Color colorGreen;

    void Start()
    {
        carController = GetComponent<RCC_CarControllerV3>();

        finish_area = GameObject.Find("Area_Finish");
        for (int i = 0; i < 4; i++)
        {
            areaFinishBorders[i] = GameObject.Find("Area_Finish_Model_" + (i + 1));
        }

        StartCoroutine(DelayedUpdate(0.1f));
        StartCoroutine(DelayedControl(0.25f));
    }
    void Update()
    {

    }

    IEnumerator DelayedUpdate(float delay)
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);

        }
    }
    IEnumerator DelayedControl(float delay)
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);
            controlState = true;
            
        }
    }
    /// <summary>
    /// Saves the hit object's materials, then loops forever. Every 0.3 s it fills every slot with
    /// crashedObjectMaterial, waits 0.3 s and restores the saved materials, a 0.6 s blink cycle. If
    /// the object is destroyed, the loop keeps waiting but does nothing.
    /// </summary>
    IEnumerator CrashedObjectAnimation(GameObject crashedObject)
    {
        if (crashedObject != null)
        {
            originalMaterials = new Material[crashedObject.GetComponent<Renderer>().materials.Length];
            for (int i = 0; i < crashedObject.GetComponent<Renderer>().materials.Length; i++)
                originalMaterials[i] = crashedObject.GetComponent<Renderer>().materials[i];
            originalMaterialCached = true;
        }
        // The local copy keeps this object's own array, so a later crash that replaces
        // originalMaterials does not change what this coroutine restores.
        Material[] objectMaterials = originalMaterials;


        while (true)
        {
            yield return new WaitForSeconds(0.3f);

            if (crashedObject != null)
            {
                Material[] allMaterials = new Material[crashedObject.GetComponent<Renderer>().materials.Length];
                for (int i = 0; i < crashedObject.GetComponent<Renderer>().materials.Length; i++)
                    allMaterials[i] = crashedObjectMaterial;

                crashedObject.GetComponent<Renderer>().materials = allMaterials;

                yield return new WaitForSeconds(0.3f);

                crashedObject.GetComponent<Renderer>().materials = objectMaterials;
            }
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // Collisions with no contact points are ignored, so they neither freeze the car nor set
        // crashed.
        if (col.contacts.Length < 1)
            return;

        StartCoroutine(CrashedObjectAnimation(col.gameObject));
        GetComponent<Rigidbody>().isKinematic = true;
        StaticVariables.crashed = true;
    }

    void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.name == "Area_Finish" && controlState)
        {
            // Yaw is folded into 0–180 so a car parked facing either way counts. A car at 190°
            // against a finish at 5° gives 10 and 5, so the angle is 5 and passes. After the
            // fold-back, the angle is at most 90.
            float carAngle = Mathf.Abs(transform.rotation.eulerAngles.y) % 180;
            float finishAngle = Mathf.Abs(finish_area.transform.rotation.eulerAngles.y) % 180;

            float angle = Mathf.Abs(carAngle - finishAngle);
            if (angle > 90)
                angle = 180 - angle;
            float dis_x = Mathf.Abs(transform.position.x - finish_area.transform.position.x);
            float dis_z = Mathf.Abs(transform.position.z - finish_area.transform.position.z);

            // All four conditions must hold: angle under 15°, both x and z offsets under 1, and
            // speed under 1.
            if (angle < 15 && dis_x < 1 && dis_z < 1 && carController.speed < 1)
            {
                for (int i = 0; i < 4; i++)
                    areaFinishBorders[i].GetComponent<MeshRenderer>().materials[0].color = colorGreen;

                StaticVariables.parked = true;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                    areaFinishBorders[i].GetComponent<MeshRenderer>().materials[0].color = Color.red;
                StaticVariables.parked = false;
            }
            // Clearing the flag waits for DelayedControl to set it again before the next check.
            controlState = false;
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.name == "Area_Finish")
        {
            for (int i = 0; i < 4; i++)
                areaFinishBorders[i].GetComponent<MeshRenderer>().materials[0].color = Color.yellow;
            StaticVariables.parked = false;
        }
    }
}
