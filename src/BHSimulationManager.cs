/*
 * Holds the black hole's mass and the observer distance in kilometres, derives the Schwarzschild
 * radius and the distance measured in radii, and pushes these values to the scene. Mouse wheel,
 * pinch and right-edge drags go through ApplyDistanceChange, and the mass slider goes through
 * OnMassSliderChanged. Both paths recompute the physics first, then the icon position, then the
 * radius labels. Start fixes the graph range once from the starting mass and has ScaleBarManager
 * build its ticks. Only after that does it collect the tick labels, so they exist when searched
 * for. BlackHoleController reads these public fields whenever it recomputes shader values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System; // Math.Log10, Math.Floor などのために追加
using System.Collections.Generic;

public class BHSimulationManager : MonoBehaviour
{
    [Header("Distance Settings (KM)")]
    public double distanceKM;

    [Header("Physical Parameters")]
    public double massSolar = 1000000; 
    public double initialDistanceKM = 100000000; 

    [Header("Calculated Results (Read Only)")]
    public float distanceInRs;
    public double schwarzschildRadiusKM;

    [Header("Operation Settings (KM)")]
    public double scrollSensitivityKM = 5000000; 
    public double minDistanceKM = 1000000;
    public double maxDistanceKM = 1000000000;

    private const double G = 6.67430e-11;
    private const double C = 299792458.0;
    private const double SolarMassKg = 1.98847e30;

    [Header("Scale Management (Smart Scale)")]
    public double graphRangeKM;

    [Header("Mass Display")]
    public Slider massSlider;
    public TextMeshProUGUI minMassText;
    public TextMeshProUGUI maxMassText;
    public TextMeshProUGUI currentMassValueText;

    [Header("References")]
    public Transform bhIcon;
    public GameObject selectionPanel;
    
    /// <summary>
    /// Right-hand tick labels whose object names encode a kilometre value, filled by
    /// AutoCollectLabels.
    /// </summary>
    private List<TextMeshProUGUI> _rsLabels = new List<TextMeshProUGUI>();
    /// <summary>
    /// Set by pointer down/up on the slider, so that Update ignores wheel and touch input while the
    /// slider is being dragged.
    /// </summary>
    private bool _isSliderDragging = false;

    public double minMassSolar = 100000;
    public double maxMassSolar = 5000000;

    /// <summary>
    /// Editor hook that refreshes the derived values and the shader whenever an inspector field
    /// changes.
    /// </summary>
    void OnValidate()
    {
        UpdatePhysicalValues();
        UpdateIconPosition();
        FindObjectOfType<BlackHoleController>()?.UpdateAllShaderParameters();
    }

    void Start()
    {
        // 初期位置
        distanceKM = initialDistanceKM;
        UpdatePhysicalValues();

        // シュヴァルツシルト半径の500倍を10のべき乗で切り捨てたものをレンジとする
        double targetFinalRange = 500 * schwarzschildRadiusKM;
        double rangeExponent = Math.Floor(Math.Log10(targetFinalRange));
        graphRangeKM = Math.Pow(10, rangeExponent);

        ScaleBarManager scaleMan = FindObjectOfType<ScaleBarManager>();
        if (scaleMan != null)
        {
            scaleMan.GenerateScalesByKM(graphRangeKM);
        }

        // Must run after GenerateScalesByKM, because it finds the labels that call creates.
        AutoCollectLabels();
        InitializeMassUI();
        UpdateIconPosition();
        UpdateRsLabels();
    }

    private void AutoCollectLabels()
    {
        _rsLabels.Clear();
        TextMeshProUGUI[] all = FindObjectsOfType<TextMeshProUGUI>(true);
        foreach (var label in all)
        {
            // Keeps the "Label_<km>" objects and drops the "Label_KM_<i>" ones, whose names carry
            // an index rather than a distance.
            if (label.name.StartsWith("Label_") && !label.name.Contains("KM"))
            {
                _rsLabels.Add(label);
            }
        }
    }

    private void InitializeMassUI()
    {
        if (massSlider == null) return;

        massSlider.minValue = (float)minMassSolar;
        massSlider.maxValue = (float)maxMassSolar;
        massSlider.value = (float)massSolar;

        if (minMassText != null) minMassText.text = ((int)minMassSolar).ToString();
        if (maxMassText != null) maxMassText.text = ((int)maxMassSolar).ToString();

        UpdateCurrentMassText();
        // Added after the initial value is set, so setting the value above does not trigger the
        // handler.
        massSlider.onValueChanged.AddListener(OnMassSliderChanged);

        EventTrigger trigger = massSlider.gameObject.GetComponent<EventTrigger>() ?? massSlider.gameObject.AddComponent<EventTrigger>();
        // Clearing first keeps repeated initialisation from stacking duplicate pointer entries.
        trigger.triggers.Clear();

        var entryDown = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        entryDown.callback.AddListener((data) => { _isSliderDragging = true; });
        trigger.triggers.Add(entryDown);

        var entryUp = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        entryUp.callback.AddListener((data) => { _isSliderDragging = false; });
        trigger.triggers.Add(entryUp);
    }

    public void OnMassSliderChanged(float value)
    {
        massSolar = value;
        UpdateCurrentMassText();
        UpdatePhysicalValues();
        UpdateIconPosition(); 
        UpdateRsLabels();
        FindObjectOfType<BlackHoleController>()?.UpdateAllShaderParameters();
    }

    private void UpdateCurrentMassText()
    {
        if (currentMassValueText != null)
            currentMassValueText.text = ((int)massSolar).ToString("N0");
    }

    public void UpdateRsLabels()
    {
        // Returns early before Start has collected labels, or when the mass gives no usable
        // radius, which would otherwise divide by zero.
        if (_rsLabels.Count == 0 || schwarzschildRadiusKM <= 0) return;

        foreach (var label in _rsLabels)
        {
            if (label == null) continue;
            string nameNum = label.name.Replace("Label_", "");
            // The name suffix is the tick's distance in km. Example: "Label_100000000" with Rs ≈
            // 2.95e6 km gives 33.9, which is shown as "34".
            if (double.TryParse(nameNum, out double totalKM))
            {
                double rs = totalKM / schwarzschildRadiusKM;
                label.text = rs.ToString("F0");
            }
        }
    }

    void Update()
    {
        // While the background picker is open or the slider is held, distance input is ignored.
        if ((selectionPanel != null && selectionPanel.activeInHierarchy) || _isSliderDragging) return;

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(scroll) > 0.01f)
        {
            ApplyDistanceChange(scroll * scrollSensitivityKM);
        }

        HandleTouchDistance();
    }

    private void HandleTouchDistance()
    {
        if (Input.touchCount == 2)
        {
            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);

            if (t1.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved)
            {
                // Finger gap before this frame, rebuilt by subtracting each touch's delta from its
                // position.
                float prevMag = (t1.position - t1.deltaPosition - (t2.position - t2.deltaPosition)).magnitude;
                float currentMag = (t1.position - t2.position).magnitude;
                float diff = currentMag - prevMag;
                // Spreading the fingers shrinks the distance. With the default sensitivity, a 10
                // px spread moves the observer 500,000 km closer.
                ApplyDistanceChange(-diff * (scrollSensitivityKM * 0.01));
            }
        }
        else if (Input.touchCount == 1)
        {
            Touch t = Input.GetTouch(0);
            // A single finger on the right 30% of the screen drags the distance. The left side is
            // left to BlackHoleController for moving the centre.
            if (t.position.x >= Screen.width * 0.7f && t.phase == TouchPhase.Moved)
            {
                ApplyDistanceChange(t.deltaPosition.y * (scrollSensitivityKM * 0.01));
            }
        }
    }

    public void ApplyDistanceChange(double deltaKM)
    {
        distanceKM += deltaKM;
        // Clamping here bounds every input path. Example: 1.5e6 km minus 5e6 km is held at 1e6 km.
        distanceKM = Math.Clamp(distanceKM, minDistanceKM, maxDistanceKM);

        UpdatePhysicalValues();
        UpdateIconPosition();
        UpdateRsLabels();
    }

    public void UpdatePhysicalValues()
    {
        double massKg = massSolar * SolarMassKg;
        // Rs = 2GM/c² in metres, from the SI constants above.
        double schwarzschildRadiusM = (2 * G * massKg) / (C * C);
        schwarzschildRadiusKM = schwarzschildRadiusM / 1000.0;
        
        if (schwarzschildRadiusKM > 0)
            distanceInRs = (float)(distanceKM / schwarzschildRadiusKM);
    }

    public void UpdateIconPosition()
    {
        if (bhIcon != null && graphRangeKM > 0)
        {
            // Maps 0..graphRangeKM onto 0..500 local units along z. Example: 1e8 km in a 1e9 km
            // range gives z = 50.
            float zPos = (float)(distanceKM / graphRangeKM * 500.0);
            bhIcon.localPosition = new Vector3(0, 0, zPos);
        }
    }
}
