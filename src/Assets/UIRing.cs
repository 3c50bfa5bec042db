/*
 * Draws a single-color ring as a UI graphic by rebuilding its mesh on each repopulate. The ring
 * centers on the rect's local origin, fits the rect's smaller side, and is built from 360
 * one-degree quads.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRing : Graphic
{
    public float thickness = 5f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        float width  = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // A 200x100 rect gives radius 50; thickness 5 makes the inner radius 45.
        float radius = Mathf.Min(width, height) * 0.5f;
        float inner  = radius - thickness;

        int segments = 360;

        // Each step reuses the previous end edge as its start, beginning on the positive X axis.
        float outer0X = radius;
        float outer0Y = 0f;
        float inner0X = inner;
        float inner0Y = 0f;

        // Ending at i = 360 reaches angle 2π, closing the ring.
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * Mathf.PI * 2f / segments;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            float outer1X = cos * radius;
            float outer1Y = sin * radius;

            float inner1X = cos * inner;
            float inner1Y = sin * inner;

            UIVertex v0 = UIVertex.simpleVert;
            v0.color = color;
            v0.position = new Vector3(outer0X, outer0Y);

            UIVertex v1 = UIVertex.simpleVert;
            v1.color = color;
            v1.position = new Vector3(outer1X, outer1Y);

            UIVertex v2 = UIVertex.simpleVert;
            v2.color = color;
            v2.position = new Vector3(inner1X, inner1Y);

            UIVertex v3 = UIVertex.simpleVert;
            v3.color = color;
            v3.position = new Vector3(inner0X, inner0Y);

            vh.AddUIVertexQuad(new[] { v0, v1, v2, v3 });

            outer0X = outer1X;
            outer0Y = outer1Y;
            inner0X = inner1X;
            inner0Y = inner1Y;
        }
    }
}
