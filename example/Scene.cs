/*
 * Builds a scene in code, attaches five simulation scripts and connects them to the UI objects
 * they read and write. Start runs each active script's Start method once. Then each call to Step
 * turns one typed command into input state or a UI action, runs one Update pass and returns Show's
 * text summary. The constructor has to finish before Start, and Start has to run before the first
 * Step, because the scripts' Start methods rely on the fields set here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The engine's part: builds the scene the scripts expect, runs Start and frames, feeds input, shows a frame as text
public class Scene
{
    /// <summary>
    /// Step and Show keep these references so they can drive the UI and read it back without
    /// searching the hierarchy.
    /// </summary>
    public BHSimulationManager physicsManager;
    public BlackHoleController controller;
    public BackgroundManager backgroundManager;
    public LightRayManager rayManager;
    public DistanceScaleUI distanceScale;
    public ScaleBarManager scaleBar;
    /// <summary>
    /// The controller receives this material as targetMaterial, and Show reads the lens properties
    /// back from it, so both work on the same object.
    /// </summary>
    public Material lensMaterial = new Material();
    public RawImage rawImage;
    public UIRing ring;
    public Slider massSlider;
    public GameObject selectionPanel;
    public Transform contentArea;

    public Scene()
    {
        // Every existing object is destroyed first, including inactive ones, because Call finds
        // every active MonoBehaviour and would otherwise also run scripts left over from an
        // earlier Scene.
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>(true)) UnityEngine.Object.Destroy(t.gameObject);

        Canvas canvas = Add<Canvas>("Canvas", null);
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Centring the canvas makes the local positions of its children offsets from the middle of
        // the screen.
        canvas.transform.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);

        // The lens view covers the left 70% of the screen
        rawImage = Add<RawImage>("LensView", canvas.transform);
        rawImage.rectTransform.sizeDelta = new Vector2(Screen.width * 0.7f, Screen.height);
        // With a screen 1000 wide, the view is 700 wide and centred at -150, so it spans -500 to
        // 200, which is the left 70%.
        rawImage.transform.localPosition = new Vector3(-Screen.width * 0.15f, 0);
        // The lens centre is set to the middle in 0..1 coordinates before any script starts, and
        // Show prints it back.
        lensMaterial.SetVector("_BH_Center", new Vector4(0.5f, 0.5f, 0, 0));
        ring = Add<UIRing>("RedGuideCircle", rawImage.transform);
        ring.color = new Color(1, 0, 0, 1);

        selectionPanel = Add<RectTransform>("SelectionPanel", canvas.transform).gameObject;
        // Image buttons end up under contentArea: Show counts its children and "pick" selects them
        // by position.
        contentArea = Add<RectTransform>("Content", selectionPanel.transform);
        massSlider = Add<Slider>("MassSlider", canvas.transform);
        RectTransform distanceUI = Add<RectTransform>("DistanceScale", canvas.transform);
        scaleBar = Add<ScaleBarManager>("ScaleBar", canvas.transform);

        // The prefab and the icon are created without a parent, so they sit outside the canvas.
        GameObject buttonPrefab = new GameObject("ImageButton");
        buttonPrefab.AddComponent<Image>();
        buttonPrefab.AddComponent<Button>();
        // The same bhIcon goes to both physicsManager and rayManager, and Show reads its z
        // position.
        Transform bhIcon = new GameObject("BHIcon").transform;

        GameObject main = new GameObject("Simulation");
        physicsManager = main.AddComponent<BHSimulationManager>();
        controller = main.AddComponent<BlackHoleController>();
        backgroundManager = main.AddComponent<BackgroundManager>();
        rayManager = main.AddComponent<LightRayManager>();
        distanceScale = main.AddComponent<DistanceScaleUI>();

        // All wiring happens here, before Start, so that every script's Start sees its references
        // already set.
        physicsManager.massSlider = massSlider;
        physicsManager.minMassText = Add<TextMeshProUGUI>("MinMassText", massSlider.transform);
        physicsManager.maxMassText = Add<TextMeshProUGUI>("MaxMassText", massSlider.transform);
        physicsManager.currentMassValueText = Add<TextMeshProUGUI>("MassValueText", massSlider.transform);
        physicsManager.bhIcon = bhIcon;
        physicsManager.selectionPanel = selectionPanel;
        controller.targetMaterial = lensMaterial;
        controller.rawImage = rawImage;
        controller.physicsManager = physicsManager;
        controller.selectionPanel = selectionPanel;
        controller.redGuideCircle = ring.rectTransform;
        backgroundManager.targetRawImage = rawImage;
        backgroundManager.selectionPanel = selectionPanel;
        backgroundManager.contentArea = contentArea;
        backgroundManager.buttonPrefab = buttonPrefab;
        rayManager.physicsManager = physicsManager;
        rayManager.bhIcon = bhIcon;
        rayManager.rayMaterial = new Material();
        distanceScale.physicsManager = physicsManager;
        distanceScale.uiContainer = distanceUI;
        distanceScale.kmText = Add<TextMeshProUGUI>("KmText", distanceUI);
        distanceScale.rsText = Add<TextMeshProUGUI>("RsText", distanceUI);
        scaleBar.physicsManager = physicsManager;
    }

    private static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        GameObject obj = new GameObject(name);
        // Passing false keeps the new object's local values unchanged, and a null parent leaves it
        // at the root.
        obj.transform.SetParent(parent, false);
        return obj.AddComponent<T>();
    }

    // Unity calls the scripts' private Start and Update by name
    private static void Call(string method)
    {
        // Inactive objects are skipped. A script without the named method gets null from
        // GetMethod, and the ?. then skips the call.
        foreach (MonoBehaviour script in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(false))
        {
            script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
        }
    }

    public void Start() { Call("Start"); }

    private void Frame()
    {
        // The one-frame inputs are cleared after Update, so a scroll, click or touch lasts exactly
        // one frame. The mouse position is not cleared and keeps its last value.
        Call("Update");
        Input.scrollWheel = 0;
        Input.leftButton = false;
        Input.touches = new Touch[0];
    }

    public void PressSlider(EventTriggerType type)
    {
        // Every trigger entry whose event type matches is invoked in list order, each with a new
        // BaseEventData.
        foreach (EventTrigger.Entry entry in massSlider.GetComponent<EventTrigger>().triggers)
        {
            if (entry.eventID == type) entry.callback.Invoke(new BaseEventData());
        }
    }

    // Sets up one frame from a typed line, runs it and shows it
    public string Step(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word after the command is parsed as a number using the invariant culture. A blank
        // line gives command "" and no numbers, and it runs a frame with no input.
        float[] n = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        string command = words.Length == 0 ? "" : words[0];
        if (command == "scroll" && n.Length == 1) Input.scrollWheel = n[0];
        else if (command == "drag" && n.Length == 2)
        {
            Input.leftButton = true;
            Input.mousePosition = new Vector3(n[0], n[1]);
        }
        else if (command == "touch" && (n.Length == 4 || n.Length == 8))
        {
            // "touch 10 20 1 0" makes one touch at (10, 20) moving by (1, 0). Eight numbers make
            // two touches.
            Input.touches = Enumerable.Range(0, n.Length / 4).Select(i => new Touch
            {
                position = new Vector2(n[i * 4], n[i * 4 + 1]),
                deltaPosition = new Vector2(n[i * 4 + 2], n[i * 4 + 3]),
                phase = TouchPhase.Moved
            }).ToArray();
        }
        else if (command == "mass" && n.Length == 1)
        {
            // The slider is set between a pointer-down and a pointer-up, so any trigger handlers
            // bracket the value change. The slider clamps the value and calls onValueChanged only
            // if the value actually changes.
            PressSlider(EventTriggerType.PointerDown);
            massSlider.value = n[0];
            PressSlider(EventTriggerType.PointerUp);
        }
        else if (command == "guide" && n.Length == 0) controller.ToggleRsGuide();
        else if (command == "panel" && n.Length == 0) backgroundManager.TogglePanel();
        else if (command == "pick" && n.Length == 1 && n[0] >= 1 && n[0] <= contentArea.childCount)
        {
            contentArea.GetChild((int)n[0] - 1).GetComponent<Button>().onClick.Invoke();
        }
        else if (command != "") return "unknown: " + line;
        Frame();
        return Show();
    }

    public string Show()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine($"distance: {distanceScale.kmText.text}, {distanceScale.rsText.text}, icon z {physicsManager.bhIcon.localPosition.z:0.##}");
        s.AppendLine($"mass: {physicsManager.currentMassValueText.text} (slider {physicsManager.minMassText.text} .. {physicsManager.maxMassText.text}), Rs {physicsManager.schwarzschildRadiusKM:F0} km");
        // Only direct children of scaleBar that have a text label are used. Labels whose names
        // start with Label_KM_ go on the km line and all the others on the Rs line.
        TextMeshProUGUI[] labels = scaleBar.transform.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>()).Where(l => l != null).ToArray();
        s.AppendLine("scale km: " + string.Join(" | ", labels.Where(l => l.name.StartsWith("Label_KM_")).Select(l => l.text)));
        s.AppendLine("scale Rs: " + string.Join(" | ", labels.Where(l => !l.name.StartsWith("Label_KM_")).Select(l => l.text)));
        Vector4 center = lensMaterial.GetVector("_BH_Center");
        s.AppendLine($"lens: radius {lensMaterial.GetFloat("_BH_Radius"):0.####}, strength {lensMaterial.GetFloat("_Strength"):0.###}, sharpness {lensMaterial.GetFloat("_Sharpness"):0.###}, center ({center.x:0.###}, {center.y:0.###}), magnification {controller.magnification:0.##}");
        s.AppendLine(ring.gameObject.activeSelf
            ? $"guide: size {ring.rectTransform.sizeDelta.x:0.#}, anchor ({ring.rectTransform.anchorMin.x:0.###}, {ring.rectTransform.anchorMin.y:0.###}), ring {RingVertexCount()} vertices"
            : "guide: off");
        LineRenderer[] rays = Rays();
        // For each ray only the x and z of its last point are printed.
        s.AppendLine($"rays: {rays.Length}, ends " + string.Join(" ", rays.Select(r => r.GetPosition(r.positionCount - 1)).Select(p => $"({p.x:0.#}, {p.z:0.#})")));
        // A texture that is missing or is not a Texture2D is reported as "none".
        Texture2D background = rawImage.texture as Texture2D;
        s.Append(background == null ? "background: none" : $"background: {background.width} x {background.height}, {background.wrapMode}");
        s.Append($"; panel {(selectionPanel.activeSelf ? "open" : "closed")}, {contentArea.childCount} image buttons");
        return s.ToString();
    }

    // The light rays LightRayManager made under itself
    public LineRenderer[] Rays() => rayManager.transform.Cast<Transform>().Select(t => t.GetComponent<LineRenderer>()).ToArray();

    // Builds the ring's mesh as the canvas would
    public int RingVertexCount()
    {
        VertexHelper vh = new VertexHelper();
        // The protected OnPopulateMesh is called through reflection with a fresh VertexHelper, and
        // the number of vertices it adds is returned.
        typeof(UIRing).GetMethod("OnPopulateMesh", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ring, new object[] { vh });
        return vh.currentVertCount;
    }
}
