/*
 * Shows the current observer distance twice, once in kilometres in scientific notation and once in
 * Schwarzschild radii, refreshed every frame from BHSimulationManager.
 */
using UnityEngine;
using TMPro;

public class DistanceScaleUI : MonoBehaviour
{
    [Header("References")]
    public BHSimulationManager physicsManager;
    public RectTransform uiContainer;
    public TextMeshProUGUI kmText;
    public TextMeshProUGUI rsText;

    void Start()
    {
        if (uiContainer != null)
        {
            uiContainer.anchoredPosition = new Vector2(0.0f, -913.17f); 
        }
    }

    void Update()
    {
        if (physicsManager == null) return;
        UpdateLabels();
    }

    private void UpdateLabels()
    {
        // "E2" gives a three-digit exponent, and the chained replaces strip its leading zeros: 1e8
        // becomes "1.00E+008" and then "1.00 x 10^8".
        string kmValueStr = physicsManager.distanceKM.ToString("E2").Replace("E+00", " x 10^").Replace("E+0", " x 10^").Replace("E+", " x 10^");
        kmText.text = kmValueStr + " km";
        rsText.text = physicsManager.distanceInRs.ToString("F1") + " Rs";
    }
}
