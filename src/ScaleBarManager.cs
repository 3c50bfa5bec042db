/*
 * Builds the vertical scale as runtime UI objects. For eleven evenly spaced distances from 0 to
 * the given range, it places a kilometre label and tick on the left and a placeholder label and
 * tick on the right. The right labels are named "Label_" plus their kilometre value so that
 * BHSimulationManager can find them and fill in radius counts. Calling it again first removes all
 * existing children.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ScaleBarManager : MonoBehaviour
{
    [Header("References")]
    public BHSimulationManager physicsManager;
    public RectTransform canvasRect;

    [Header("Font Settings")]
    public float largeFontSize = 60f;

    [Header("Line Settings")]
    public float largeTickWidth = 80f;

    private const float PxPerRs = 3.65269f;
    private const float CenterRs = 250.0f;
    private const float LeftPosX = -500f;
    private const float RightPosX = 500f;

    void Start()
    {
        if (canvasRect == null) 
            canvasRect = GetComponent<RectTransform>();
    }

    public void GenerateScalesByKM(double totalRangeKM)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // Destroy is deferred and only works in play mode, so edit-mode calls use
            // DestroyImmediate.
            if (Application.isPlaying)
                Destroy(transform.GetChild(i).gameObject);
            else
                DestroyImmediate(transform.GetChild(i).gameObject);
        }

        double labelStepKM = totalRangeKM / 10.0;

        for (int i = 0; i <= 10; i++)
        {
            double labelValueKM = labelStepKM * i;
            // Maps the value onto 0..500, centres it at 250 and scales by PxPerRs: i = 0 gives
            // -913.17 and i = 10 gives +913.17.
            float posY = ((float)((labelValueKM / totalRangeKM) * 500.0) - CenterRs) * PxPerRs;

            // Rs目盛り (右側)
            CreateLabel("---", new Vector2(RightPosX, posY), Color.white, HorizontalAlignmentOptions.Right, largeFontSize, "Label_" + labelValueKM.ToString());

            // KM目盛り (左側)
            string kmLabelText;
            if (labelValueKM == 0)
            {
                kmLabelText = "0";
            }
            else
            {
                // Example: 1e8 formats as "1.0E+008" and becomes "1.0 x 10^8".
                kmLabelText = labelValueKM.ToString("E1").Replace("E+00", " x 10^").Replace("E+0", " x 10^").Replace("E+", " x 10^");
            }
            CreateLabel(kmLabelText, new Vector2(LeftPosX, posY),
                        Color.cyan, HorizontalAlignmentOptions.Left, largeFontSize, "Label_KM_" + i.ToString());

            CreateTickLine(posY, largeTickWidth);
        }
    }

    private void CreateLabel(string text, Vector2 anchoredPos, Color color, HorizontalAlignmentOptions align, float fontSize, string objName)
    {
        GameObject obj = new GameObject(objName);
        obj.transform.SetParent(this.transform, false);
        RectTransform rect = obj.AddComponent<RectTransform>();
        
        // Left-aligned labels pivot on their left edge, right-aligned ones on their right, so the
        // text extends inward from each side's anchor.
        rect.pivot = new Vector2(align == HorizontalAlignmentOptions.Left ? 0f : 1f, 0.5f);
        rect.anchoredPosition = anchoredPos;
        rect.sizeDelta = new Vector2(RightPosX, 150f);

        var tmp = obj.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        tmp.fontSize = fontSize;
        tmp.color = color;
        tmp.horizontalAlignment = align;
        tmp.raycastTarget = false;
    }

    private void CreateTickLine(float posY, float lineWidth)
    {
        CreateLine(new Vector2(RightPosX, posY), new Vector2(lineWidth, 4f), Color.white);
        CreateLine(new Vector2(LeftPosX, posY), new Vector2(lineWidth, 4f), Color.cyan);
    }

    private void CreateLine(Vector2 pos, Vector2 size, Color color)
    {
        GameObject obj = new GameObject("TickLine");
        obj.transform.SetParent(this.transform, false);
        var img = obj.AddComponent<Image>();
        img.color = color;
        // The Image added above brings a RectTransform, which is fetched here rather than added.
        RectTransform rect = obj.GetComponent<RectTransform>();
        rect.anchoredPosition = pos;
        rect.sizeDelta = size;
    }
}
