// The engine's part: builds the menu (scene 0) and the parking level (scene 1) in code, runs
// frames and delivers the clicks and physics messages typed on standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the engine's side from standard input, one command per line, until input ends or a quit is
/// requested.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Float parsing in Run and every number printed follow the invariant culture, so "0.5"
        // reads as one half and prints with a dot whatever the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Open();
        string line;
        // An empty line is read and ignored, and the loop also ends once Application.Quit has set
        // quitRequested, even with input left.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            // A failing command prints its innermost exception's message, and the loop goes on
            // with the next line. Because of that, an error thrown inside a method reached through
            // SendMessage reports the receiver's own message rather than the reflection wrapper.
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot do '" + line + "': " + e.GetBaseException().Message);
            }
        }
    }

    // Fills the store's price list, registers the two scenes and loads the menu.
    public static void Open()
    {
        StandardPurchasingModule.prices["skiptoken10"] = "$0.99";
        StandardPurchasingModule.prices["noads"] = "$1.99";
        // The array order sets the build indexes: BuildMenu is scene 0 and BuildLevel is scene 1,
        // which is what the "scene" command refers to.
        SceneManager.scenes = new Action[] { BuildMenu, BuildLevel };
        SceneManager.LoadScene(0);
    }

    public static void Run(string line)
    {
        // n holds every word after the first as a float, so n[0] is w[1]; a word that does not
        // parse becomes NaN. For "drive 3 4 45 0", n is {3, 4, 45, 0}.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] n = w.Skip(1).Select(s => float.TryParse(s, out float f) ? f : float.NaN).ToArray();
        switch (w.Length == 0 ? "" : w[0])
        {
            case "":
                break;
            case "wait":
                // Runs 60 frames per second of game time. "wait 0.5" gives Math.Round(30) = 30
                // steps of 1/60 s, "wait 0.02" gives Math.Round(1.2) = 1 step, and "wait 0.1"
                // gives 6. The loop stops early once a quit is requested.
                for (int i = 0; i < Math.Round(n[0] * 60) && !Application.quitRequested; i++)
                    PlayerLoop.Step(1 / 60f);
                break;
            case "click":
                // The form is click, object, method and an optional value. The fourth word is
                // handed on as a string, which the stub SendMessage converts to the parameter's
                // type, as in "click Menu CarColorSettings 2".
                Find(w[1]).SendMessage(w[2], w.Length > 3 ? w[3] : null);
                break;
            case "slide":
                // The value is the third word, which is n[1].
                Find(w[1]).GetComponent<Slider>().value = n[1];
                break;
            case "drive":
                // The form is drive, x, z, angle and speed. It places the car at (x, 0, z), turned
                // by the angle about y, and sets its speed; no frame is run.
                Transform car = Find("PlayerCar").transform;
                car.position = new Vector3(n[0], 0, n[1]);
                car.rotation = Quaternion.Euler(0, n[2], 0);
                car.GetComponent<RCC_CarControllerV3>().speed = n[3];
                break;
            case "touch":
                // A message starting with OnCollision gets a Collision holding the other object
                // and one contact point. Any other message, such as the trigger ones, gets the
                // other object's Collider, which is null if it has none.
                GameObject other = Find(w[3]);
                Find(w[1]).SendMessage(w[2], w[2].StartsWith("OnCollision")
                    ? new Collision { gameObject = other, contacts = new ContactPoint[1] } : other.GetComponent<Collider>());
                break;
            case "scene":
                SceneManager.LoadScene((int)n[0]);
                break;
            // With no object named, this prints each public static field of StaticVariables as
            // name and value.
            case "show" when w.Length == 1:
                foreach (var field in typeof(StaticVariables).GetFields())
                    Console.WriteLine(field.Name + " " + field.GetValue(null));
                break;
            case "show":
                GameObject o = Find(w[1]);
                // Prints the name and the active state first, then one part for each component
                // Show knows, joined by " | ". Components for which Show returns null are dropped.
                Console.WriteLine(string.Join(" | ", o.GetComponents<Component>().Select(Show)
                    .Prepend(o.name + (o.activeInHierarchy ? " active" : " inactive")).Where(s => s != null)));
                break;
            default:
                throw new ArgumentException("unknown command");
        }
    }

    /// <summary>
    /// Searches every loaded object, active or not, by exact name and takes the first match. Unlike
    /// GameObject.Find, this also reaches inactive panels.
    /// </summary>
    static GameObject Find(string name) =>
        SceneManager.objects.Find(o => o.name == name) ?? throw new ArgumentException("no object " + name);

    /// <summary>
    /// Renderer also matches MeshRenderer. The PlayerCar and CarAroundControl cases share one line
    /// giving position and y angle.
    /// </summary>
    static string Show(Component c)
    {
        switch (c)
        {
            case Text t: return "Text \"" + t.text + "\" " + t.color;
            case Image i: return "Image " + i.color;
            case Renderer r: return "Renderer " + string.Join(", ", r.materials.Select(m => m.name + " " + m.color));
            case Rigidbody b: return "kinematic " + b.isKinematic;
            case Slider s: return "Slider " + s.value;
            case RCC_Camera cam: return "orbitY " + cam.orbitY + " minOrbitY " + cam.minOrbitY;
            case PlayerCar _:
            case CarAroundControl _: return "at " + c.transform.position + " turned " + c.transform.rotation.eulerAngles.y;
            default: return null;
        }
    }

    /// <summary>
    /// The stub GameObject starts active, so this only changes something when active is false.
    /// </summary>
    static GameObject Make(string name, bool active = true)
    {
        GameObject o = new GameObject(name);
        o.SetActive(active);
        return o;
    }

    /// <summary>
    /// Each call makes a fresh object named after its argument, so every Add&lt;T&gt; gets its own
    /// object.
    /// </summary>
    static T Add<T>(string name) where T : Component, new() => Make(name).AddComponent<T>();
    static Material Paint(string name, Color color) => new Material { name = name, color = color };

    /// <summary>
    /// Every Menu field is wired by hand, and the panels and both buy buttons start inactive. Only
    /// ButtonSkipToken gets a RectTransform. TextRestore, TextTokenBalance and the three car parts
    /// are created by name only and are not assigned to Menu.
    /// </summary>
    public static void BuildMenu()
    {
        Add<Purchaser>("Purchaser");
        Menu menu = Add<Menu>("Menu");
        menu.panelMain = Make("PanelMain", false);
        menu.panelOptions = Make("PanelOptions", false);
        menu.panelLoading = Make("PanelLoading", false);
        menu.panelConsent = Make("PanelConsent", false);
        menu.panelInternetReachability = Make("PanelInternetReachability", false);
        menu.textCurrentLevel = Add<Text>("TextCurrentLevel");
        menu.textProgress = Add<Text>("TextProgress");
        menu.textPriceBuy10SkipToken = Add<Text>("TextPriceBuy10SkipToken");
        menu.textPriceBuyNoAds = Add<Text>("TextPriceBuyNoAds");
        menu.textSliderSensitivityRate = Add<Text>("TextSliderSensitivityRate");
        menu.imageSensor = Add<Image>("ImageSensor");
        menu.imageButton = Add<Image>("ImageButton");
        menu.imageSteer = Add<Image>("ImageSteer");
        menu.imageSteerLeft = Add<Image>("ImageSteerLeft");
        menu.imageSteerRight = Add<Image>("ImageSteerRight");
        menu.sliderSensitivity = Add<Slider>("SliderSensitivity");
        menu.buttonBuy10SkipToken = Make("ButtonSkipToken", false);
        menu.buttonBuy10SkipToken.AddComponent<RectTransform>();
        menu.buttonBuyNoAds = Make("ButtonRemoveAds", false);
        menu.colorGreen = new Color(0, 1, 0);
        menu.colorGrey = Color.grey;
        menu.materialColors = new[] { Paint("White", new Color(1, 1, 1)), Paint("Red", Color.red), Paint("Blue", new Color(0, 0, 1)) };
        menu.bodyMaterialIndex = 1;
        menu.isHaveRightDoor = true;
        Add<Text>("TextRestore");
        Add<Text>("TextTokenBalance");
        // Each car part gets two grey materials, Paint and Glass, so indexes 0 and 1 both exist,
        // and bodyMaterialIndex 1 points at the body's second one.
        foreach (string part in new[] { "body", "doorLeft", "doorRight" })
            Add<Renderer>(part).materials = new[] { Paint("Paint", Color.grey), Paint("Glass", Color.grey) };
    }

    /// <summary>
    /// The camera orbit starts at 35 with a lower bound of 5. The finish area sits at (10, 0, 20),
    /// turned 90 degrees about y.
    /// </summary>
    public static void BuildLevel()
    {
        RCC_Camera camera = Add<RCC_Camera>("RCCCamera");
        camera.orbitY = 35;
        camera.minOrbitY = 5;
        GameObject car = Make("PlayerCar");
        car.AddComponent<Rigidbody>();
        car.AddComponent<RCC_CarControllerV3>();
        PlayerCar playerCar = car.AddComponent<PlayerCar>();
        playerCar.crashedObjectMaterial = Paint("Crashed", Color.red);
        playerCar.colorGreen = new Color(0, 1, 0);
        Transform area = Add<Collider>("Area_Finish").transform;
        area.position = new Vector3(10, 0, 20);
        area.rotation = Quaternion.Euler(0, 90, 0);
        // Four yellow border models are made; the tests read only the first one's color.
        for (int i = 1; i <= 4; i++)
            Add<MeshRenderer>("Area_Finish_Model_" + i).materials = new[] { Paint("Border", Color.yellow) };
        // One statement makes two objects, CarAround and TextAutoTopCam, and links the text to the
        // CarAroundControl.
        Add<CarAroundControl>("CarAround").textAutoTopCam = Add<Text>("TextAutoTopCam");
        // Cone and Wall each get a Collider, so touch can hand it on, and a Renderer whose one
        // material carries the obstacle's name.
        foreach (string obstacle in new[] { "Cone", "Wall" })
            Add<Collider>(obstacle).gameObject.AddComponent<Renderer>().materials = new[] { Paint(obstacle, new Color(1, 0.5f, 0)) };
    }
}
