// Stand-in for the car-controller package (RCC_ classes): only the members the scripts use.
// The camera and the car physics are not rebuilt; the host sets the car's speed.
using UnityEngine;

public class RCC_Camera : MonoBehaviour
{
    public enum CameraMode { TPS }
    public CameraMode cameraMode;
    public float orbitY, minOrbitY, TPSHeightDamping;
}

public class RCC_Settings
{
    public enum ControlType { Sensor, Button, Steer }
    static RCC_Settings instance;
    public static RCC_Settings Instance => instance ?? (instance = new RCC_Settings());
    public float gyroSensitivity;
    public ControlType controlType;
}

public class RCC_CarControllerV3 : MonoBehaviour
{
    public float speed;
}
