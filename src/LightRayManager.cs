/*
 * Draws a fan of parallel light rays as LineRenderers. Each frame it bends them toward the black
 * hole icon's z position and cuts them off where they enter an absorption radius. The scene scale
 * comes from BHSimulationManager's graph range, and the same radius also sizes the icon. Rays are
 * created once in Start, and the centre ray at x ≈ 0 is skipped both there and in Update, so the
 * list index stays aligned.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightRayManager : MonoBehaviour
{
    [Header("Physics & Icon Reference")]
    public BHSimulationManager physicsManager;
    public Transform bhIcon; 

    [Header("Ray Settings")]
    public int rayCount = 21;
    public float spacing = 15.0f;
    public float rayLength = 500.0f;
    public int segmentsPerRay = 200;

    [Header("Bending & Absorption Settings")]
    public float massToBendingScale = 0.001f;
    public float iconDeformationScale = 20.0f; 

    [Header("Visual Settings")]
    public Material rayMaterial;
    public float lineWidth = 1.0f;
    public float rayDepthY = -10.0f;

    private List<LineRenderer> _rays = new List<LineRenderer>();
    private int _rightViewLayer;

    void Start()
    {
        _rightViewLayer = LayerMask.NameToLayer("RightViewOnly");
        // Falls back to the default layer when no "RightViewOnly" layer exists.
        if (_rightViewLayer == -1) _rightViewLayer = 0;
        
        InitializeRays();
    }

    private void InitializeRays()
    {
        foreach (var r in _rays) if (r != null) Destroy(r.gameObject);
        _rays.Clear();
        // Centres the fan on x = 0. Example: 21 rays at spacing 15 start at -150, and ray 10 sits
        // at 0 and is skipped, leaving 20 lines.
        float startX = -(spacing * (rayCount - 1)) * 0.5f;

        for (int i = 0; i < rayCount; i++)
        {
            if (Mathf.Abs(startX + (i * spacing)) < 0.1f) continue;

            GameObject lineObj = new GameObject($"LightRay_{i}");
            lineObj.transform.SetParent(this.transform);
            lineObj.transform.localPosition = Vector3.zero;
            lineObj.layer = _rightViewLayer;

            LineRenderer lr = lineObj.AddComponent<LineRenderer>();
            lr.material = rayMaterial;
            lr.startWidth = lr.endWidth = lineWidth;
            lr.positionCount = segmentsPerRay;
            lr.useWorldSpace = false;
            _rays.Add(lr);
        }
    }

    void Update()
    {
        if (physicsManager == null || _rays.Count == 0 || physicsManager.graphRangeKM <= 0) return;

        // 【スケール計算】表示レーン上のKM値をUnity 500単位に変換する係数
        float s = 500.0f / (float)physicsManager.graphRangeKM;
        
        // 吸い込み半径（シュヴァルツシルト半径 × 表示倍率）
        float absorbRadius = (float)physicsManager.schwarzschildRadiusKM * s * iconDeformationScale;

        // アイコンの視覚的なスケール（判定に影響しない）
        if (bhIcon != null)
        {
            float scale = absorbRadius * 2f; 
            bhIcon.localScale = new Vector3(scale, scale, scale);
        }

        float bhZ = bhIcon.localPosition.z;
        // Example: a mass of 1e6 gives a bending strength of 1000.
        float strength = (float)physicsManager.massSolar * massToBendingScale;

        int activeIndex = 0;
        float startXOffset = -(spacing * (rayCount - 1)) * 0.5f;

        for (int i = 0; i < rayCount; i++)
        {
            float x = startXOffset + (i * spacing);
            if (Mathf.Abs(x) < 0.1f) continue;

            // activeIndex counts only the rays that were created, so it stays in step with _rays
            // while i walks every slot.
            UpdateBendingAndAbsorption(_rays[activeIndex], x, bhZ, strength, absorbRadius);
            activeIndex++;
        }
    }

    private void UpdateBendingAndAbsorption(LineRenderer lr, float initialX, float bhZ, float strength, float absorbRadius)
    {
        // Example: 500 units over 200 points gives segments of about 2.51 units, with z running
        // from 500 down to 0.
        float segmentLength = rayLength / (segmentsPerRay - 1);
        float curX = initialX, accumulatedVelocity = 0f;
        bool isAbsorbed = false;
        Vector3 lastValidPos = Vector3.zero;

        for (int j = 0; j < segmentsPerRay; j++)
        {
            // rayLengthから0に向かってZを計算
            float curZ = rayLength - (j * segmentLength);

            if (!isAbsorbed)
            {
                float dx = curX - 0.0f; // BHはX軸中央(0)
                float dz = curZ - bhZ;
                float distSqr = dx * dx + dz * dz;
                float dist = Mathf.Sqrt(distSqr);

                // 【判定ロジック】吸い込み半径より小さい場合に消失
                if (dist < absorbRadius)
                {
                    isAbsorbed = true;
                    lastValidPos = new Vector3(curX, rayDepthY, curZ);
                }
                else
                {
                    // The +10 keeps the pull finite near the centre. The force points toward x =
                    // 0, and velocity and position are integrated over a tenth of each segment.
                    float force = strength / (distSqr + 10f);
                    float deltaVelocity = -(dx / dist) * force;
                    accumulatedVelocity += deltaVelocity * (segmentLength * 0.1f);
                    curX += accumulatedVelocity * (segmentLength * 0.1f);
                    lastValidPos = new Vector3(curX, rayDepthY, curZ);
                }
            }
            // After absorption the remaining points repeat the last position, so the line appears
            // to end at the radius.
            lr.SetPosition(j, lastValidPos);
        }
    }
}
