/*
 * Drives the black hole lensing material from the physics manager's state and from user input.
 * Each frame it adjusts a visual magnification from wheel or pinch input, but only when the same
 * input actually changes the manager's clamped distance. It moves the lens centre, held in the
 * material's _BH_Center as 0..1 UV coordinates, with a left-side mouse drag or a one-finger drag.
 * It then recomputes radius, strength and sharpness. UpdateAllShaderParameters is the single place
 * where the material values are written, and BHSimulationManager also calls it after mass changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackHoleController : MonoBehaviour
{
    [Header("Target References")]
    public Material targetMaterial;
    public RawImage rawImage;
    public BHSimulationManager physicsManager;

    [Header("UI Reference")]
    public GameObject selectionPanel;

    [Header("FOV Settings")]
    public float fovScale = 1.0f;

    [Header("Power Function Settings")]
    public bool useAutoAdjustment = true;
    public float strMultiplier = 10.0f;
    public float strExponent = -0.5f;
    public float strOffset = 0.5f;
    public float shaMultiplier = 0.1f;
    public float shaExponent = 0.8f;
    public float shaOffset = 2.0f;

    [Header("Visual Parameters (Manual/Calculated)")]
    public float strength = 3.0f;
    public float sharpness = 2.0f;
    /// <summary>
    /// Extra zoom on the apparent radius, kept at or above 0.01.
    /// </summary>
    public float magnification = 1.0f;

    [Header("Physical Guide")]
    public RectTransform redGuideCircle;
    /// <summary>
    /// Multiplies the apparent Schwarzschild radius to give the shader's _BH_Radius.
    /// </summary>
    public float shadowFactor = 2.598f; 
    private bool _isGuideVisible = false;

    [Header("Tablet Settings")]
    public float touchMoveSensitivity = 1.0f;

    private Canvas _parentCanvas;

    void OnValidate()
    {
        // Skipped until a manager is assigned, since the update returns early without one.
        if (physicsManager != null) UpdateAllShaderParameters();
    }

    void Start()
    {
        if (rawImage != null) _parentCanvas = rawImage.canvas;
        UpdateAllShaderParameters();
    }

    void Update()
    {
        if (targetMaterial == null || rawImage == null || physicsManager == null) return;
        if (selectionPanel != null && selectionPanel.activeInHierarchy) return;

        // 倍率制御
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0)
        {
            double deltaKM = scroll * physicsManager.scrollSensitivityKM;
            // The same clamped step that BHSimulationManager applies. If the distance is already
            // at a limit, the step changes nothing and magnification stays put.
            if (System.Math.Clamp(physicsManager.distanceKM + deltaKM, physicsManager.minDistanceKM, physicsManager.maxDistanceKM) != physicsManager.distanceKM)
            {
                // Example: one wheel notch of 0.1 raises magnification by 0.02.
                magnification += scroll * 0.2f;
                magnification = Mathf.Max(0.01f, magnification);
            }
        }

        // 位置制御
        if (Input.touchCount > 0) HandleTouchMovement();
        else if (Input.GetMouseButton(0)) UpdatePosition();

        UpdateAllShaderParameters();
    }

    private void UpdatePosition()
    {
        Vector2 mousePos = Input.mousePosition;
        // The right 30% of the screen belongs to the distance drag, so clicks there do not move
        // the centre.
        if (mousePos.x >= Screen.width * 0.7f) return;

        RectTransform rt = rawImage.rectTransform;
        // Overlay canvases need a null camera for the screen-to-local conversion; other render
        // modes use the canvas camera.
        Camera uiCam = _parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _parentCanvas.worldCamera;
        Vector2 localPos;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, mousePos, uiCam, out localPos))
        {
            // Converts the local point to 0..1 across the image's rect, which is the UV space the
            // shader centre uses.
            float uvX = Mathf.InverseLerp(rt.rect.xMin, rt.rect.xMax, localPos.x);
            float uvY = Mathf.InverseLerp(rt.rect.yMin, rt.rect.yMax, localPos.y);
            targetMaterial.SetVector("_BH_Center", new Vector4(Mathf.Clamp01(uvX), Mathf.Clamp01(uvY), 0, 0));
        }
    }

    private void HandleTouchMovement()
    {
        if (Input.touchCount == 2)
        {
            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);
            if (t1.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved)
            {
                float prevMag = (t1.position - t1.deltaPosition - (t2.position - t2.deltaPosition)).magnitude;
                float currentMag = (t1.position - t2.position).magnitude;
                float diff = currentMag - prevMag;

                if (Mathf.Abs(diff) > 0.01f)
                {
                    // 距離が変化する場合のみ倍率を操作
                    double deltaKM = diff * (physicsManager.scrollSensitivityKM * 0.01);
                    // Subtracts deltaKM because the manager applies -diff for a pinch;
                    // magnification follows only when that move is not blocked by the clamp.
                    if (System.Math.Clamp(physicsManager.distanceKM - deltaKM, physicsManager.minDistanceKM, physicsManager.maxDistanceKM) != physicsManager.distanceKM)
                    {
                        // Scaled by screen height, so a pinch spread across the whole height adds
                        // 2 to the magnification.
                        magnification += diff / Screen.height * 2.0f;
                        magnification = Mathf.Max(0.01f, magnification);
                        // Returns so that a zooming pinch is not also read as a move.
                        return; // マグが更新されたので終了
                    }
                }
            }
        }
        else if (Input.touchCount == 1)
        {
            Touch t = Input.GetTouch(0);
            if (t.position.x < Screen.width * 0.7f && t.phase == TouchPhase.Moved)
            {
                Vector2 delta = t.deltaPosition;
                // Drag deltas are normalised by screen size, so a full-width drag at sensitivity 1
                // moves the centre across the whole image.
                float dx = (delta.x / Screen.width) * touchMoveSensitivity;
                float dy = (delta.y / Screen.height) * touchMoveSensitivity;
                Vector4 currentCenter = targetMaterial.GetVector("_BH_Center");
                currentCenter.x = Mathf.Clamp01(currentCenter.x + dx);
                currentCenter.y = Mathf.Clamp01(currentCenter.y + dy);
                targetMaterial.SetVector("_BH_Center", currentCenter);
            }
        }
    }

    public void UpdateAllShaderParameters()
    {
        // Mirror wrapping on the background and on _MainTex makes samples that the lens pushes
        // past an edge reflect back in.
        if (rawImage != null && rawImage.texture != null && rawImage.texture.wrapMode != TextureWrapMode.Mirror)
            rawImage.texture.wrapMode = TextureWrapMode.Mirror;

        if (physicsManager == null || targetMaterial == null) return;

        Texture mainTex = targetMaterial.GetTexture("_MainTex");
        if (mainTex != null && mainTex.wrapMode != TextureWrapMode.Mirror)
            mainTex.wrapMode = TextureWrapMode.Mirror;
            
        // Apparent radius as Rs over distance. Example: 2.95e6 km at 1e8 km gives 0.0295, and with
        // shadowFactor 2.598 _BH_Radius ≈ 0.077.
        float schwarzRadiusUV = (float)(physicsManager.schwarzschildRadiusKM / physicsManager.distanceKM);
        float adjustedSchwarz = schwarzRadiusUV * magnification * fovScale;

        targetMaterial.SetFloat("_BH_Radius", adjustedSchwarz * shadowFactor);

        if (useAutoAdjustment)
        {
            // Clamped to at least 1 radius so the negative exponent cannot blow up. Example: x ≈
            // 33.9 gives strength ≈ 0.5 + 10/5.82 ≈ 2.22 and sharpness ≈ 2 + 0.1·16.7 ≈ 3.67.
            float xInRs = Mathf.Max(1.0f, physicsManager.distanceInRs);
            strength = strOffset + strMultiplier * Mathf.Pow(xInRs, strExponent);
            sharpness = shaOffset + shaMultiplier * Mathf.Pow(xInRs, shaExponent);
            strength = Mathf.Max(0.01f, strength);
            sharpness = Mathf.Max(0.01f, sharpness);
        }

        if (redGuideCircle != null)
        {
            redGuideCircle.gameObject.SetActive(_isGuideVisible);
            if (_isGuideVisible)
            {
                // Diameter in pixels as twice the UV radius times the image width. Example: 0.0295
                // × 2 × 1000 px ≈ 59 px.
                float visualPixelDiameter = adjustedSchwarz * 2.0f * rawImage.rectTransform.rect.width;
                redGuideCircle.sizeDelta = new Vector2(visualPixelDiameter, visualPixelDiameter);
                Vector4 center = targetMaterial.GetVector("_BH_Center");
                Vector2 anchorPos = new Vector2(center.x, center.y);
                // Anchoring both corners at the UV centre and zeroing the offset puts the circle
                // on the lens centre, whatever the image's size.
                redGuideCircle.anchorMin = redGuideCircle.anchorMax = anchorPos;
                redGuideCircle.anchoredPosition = Vector2.zero;
            }
        }

        targetMaterial.SetFloat("_Strength", strength);
        targetMaterial.SetFloat("_Sharpness", sharpness);
    }

    public void ToggleRsGuide() { _isGuideVisible = !_isGuideVisible; UpdateAllShaderParameters(); }
}
