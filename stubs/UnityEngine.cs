// Stand-in for the Unity engine: only what the scripts call, plus the frame step (PlayerLoop)
// and the scene list that the host uses to play the engine's part. Rendering, physics, input
// and the device are not rebuilt: the host delivers frames, clicks and physics messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        bool active = true;
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        /// <summary>
        /// There are no parents here, so this is only the object's own flag; Unity's value also
        /// needs every parent to be active.
        /// </summary>
        public bool activeInHierarchy => active;

        public GameObject(string name)
        {
            this.name = name;
            SceneManager.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public void SetActive(bool value) => active = value;
        public static GameObject Find(string name) => SceneManager.objects.Find(o => o.active && o.name == name);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        // As in Unity, a behaviour's Awake runs at once.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        // Calls the method, public or not, on each behaviour that has it; the value is converted
        // to the parameter's type, and a missing value gives the parameter's default.
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, MonoBehaviour.methodFlags);
                if (method == null)
                    continue;
                ParameterInfo[] parameters = method.GetParameters();
                method.Invoke(behaviour, parameters.Length == 0 ? null : new[] { value == null
                    ? parameters[0].DefaultValue : Convert.ChangeType(value, parameters[0].ParameterType) });
                received = true;
            }
            // A message with no receiver throws here, whereas Unity's SendMessage logs an error
            // and carries on.
            if (!received)
                throw new MissingMethodException("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot, anchoredPosition;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal double resumeTime;
        internal int yieldFrame;
    }

    public class MonoBehaviour : Component
    {
        internal const BindingFlags methodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal bool started;

        internal void Call(string methodName)
        {
            try
            {
                GetType().GetMethod(methodName, methodFlags, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            PlayerLoop.coroutines.Add(coroutine);
            PlayerLoop.Resume(coroutine);
            return coroutine;
        }
    }

    // The host's frame step: Start once, then Update, then the coroutines that are due.
    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static double time;
        static int frame;

        public static void Step(float deltaTime)
        {
            time += deltaTime;
            frame++;
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours())
                behaviour.Call("Update");
            // Coroutines are resumed whether or not their object is still active, whereas Unity
            // stops an object's coroutines when it is deactivated.
            foreach (Coroutine coroutine in coroutines.ToArray())
                if (coroutines.Contains(coroutine) && coroutine.yieldFrame < frame && coroutine.resumeTime <= time + 1e-5)
                    Resume(coroutine);
        }

        static MonoBehaviour[] Behaviours() =>
            SceneManager.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<MonoBehaviour>()).ToArray();

        // Runs to the next yield: a WaitForSeconds holds it for that much game time, else one frame.
        internal static void Resume(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutines.Remove(coroutine);
                    return;
                }
                coroutine.yieldFrame = frame;
                coroutine.resumeTime = time + ((coroutine.routine.Current as WaitForSeconds)?.seconds ?? 0);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                coroutines.Remove(coroutine);
            }
        }
    }

    public class WaitForSeconds
    {
        public float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteAll() => ints.Clear();
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, LinuxPlayer }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool quitRequested;
        public static RuntimePlatform platform = OperatingSystem.IsLinux() ? RuntimePlatform.LinuxPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// This is computed once from the host's network interfaces and never refreshed, whereas
        /// Unity's value follows the device.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        // The device's browser is not rebuilt: the address is printed.
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
        /// <summary>
        /// Nothing is stopped here: the host's read loop checks the flag and ends.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public static class AudioListener
    {
        public static float volume;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.WriteLine(e.GetType().Name + ": " + e.Message);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    // Kept as Euler angles in 0..360: the scripts only turn by and read back angles.
    public struct Quaternion
    {
        public Vector3 eulerAngles { get; private set; }
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { eulerAngles = new Vector3((x % 360 + 360) % 360, (y % 360 + 360) % 360, (z % 360 + 360) % 360) };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color red => new Color(1, 0, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public class Material
    {
        public string name;
        public Color color;
    }

    public class Renderer : Component
    {
        Material[] own = new Material[0];

        // As in Unity, the array is a copy; its materials are the renderer's own.
        public Material[] materials
        {
            get => (Material[])own.Clone();
            set => own = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component { }

    public struct ContactPoint { }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts = new ContactPoint[0];
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
        public Color color = new Color(0.196f, 0.196f, 0.196f);
    }

    public class Image : Component
    {
        public Color color;
    }

    public class Slider : Component
    {
        public float value;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The host's build settings: the builder of each scene, by index.
        public static Action[] scenes = new Action[0];
        public static readonly List<GameObject> objects = new List<GameObject>();

        // Drops the scene's objects and their coroutines; static fields are untouched.
        public static void LoadScene(int sceneBuildIndex)
        {
            // The new scene is built at once, inside this call, including each new behaviour's
            // Awake. Unity finishes LoadScene in the next frame, so lines after the call still run
            // in the old scene there.
            Action build = scenes[sceneBuildIndex];
            objects.Clear();
            PlayerLoop.coroutines.Clear();
            build();
        }
    }
}
