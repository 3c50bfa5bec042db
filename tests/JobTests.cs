/*
 * Drives a whole Scene through Step command lines and checks the physics manager, controller, lens
 * material and UI that result. Start gives each test a fresh temporary folder and sets the static
 * Application.dataPath before the Scene is built, so no test sees another's pictures. Expected
 * values come from Rs and the starting distance of 1e8 km.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene and Input are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// These bytes are shared with RuleTests, which writes a cut-down copy and a copy named .txt.
    /// Written as sky.png, the test expects them to load as 2 by 3 pixels.
    /// </summary>
    internal static readonly byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAIAAAA2iEnWAAAAC0lEQVR4nGNgwAIAABUAAapll8QAAAAASUVORK5CYII=");
    private const double Rs = 2953339.4;

    // A scene started in a folder of its own, with these files in its Backgrounds folder
    internal static Scene Start(params (string name, byte[] bytes)[] pictures)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Application.dataPath = Path.Combine(dir, "Data");
        // Backgrounds goes beside Data, in dataPath's parent folder, as it does with the stub's
        // default dataPath.
        Directory.CreateDirectory(Path.Combine(dir, "Backgrounds"));
        foreach (var (name, bytes) in pictures) File.WriteAllBytes(Path.Combine(dir, "Backgrounds", name), bytes);
        Scene scene = new Scene();
        scene.Start();
        return scene;
    }

    [Fact]
    public void ScrollPinchAndRightSwipeChangeTheDistance()
    {
        Scene scene = Start();
        // Each scroll unit moves the distance by 5e6 km. Scroll -1 takes 1e8 to 0.95e8, and scroll
        // 162 elsewhere gives 1e8 + 8.1e8 = 9.1e8.
        scene.Step("scroll -1");
        Assert.Equal(0.95e8, scene.physicsManager.distanceKM);
        // Two touches moving 100 px apart each cut the distance by 1e7 km. A vertical swipe at x
        // 1800 adds 5e6 km, and one at x 500 leaves the distance alone.
        scene.Step("touch 900 500 -100 0 1100 500 100 0");
        Assert.Equal(0.85e8, scene.physicsManager.distanceKM);
        scene.Step("touch 1800 500 0 100");
        Assert.Equal(0.9e8, scene.physicsManager.distanceKM);
        scene.Step("touch 500 500 0 100");
        Assert.Equal(0.9e8, scene.physicsManager.distanceKM);
    }

    [Fact]
    public void SliderSetsTheMassAndRecomputesRsLabelsAndLens()
    {
        Scene scene = Start();
        float radius = scene.lensMaterial.GetFloat("_BH_Radius");
        // Doubling the mass doubles Rs and the lens radius. The first Rs tick becomes 1e8 / (2 ×
        // 2953339) ≈ 16.9, which is shown as 17.
        scene.Step("mass 2000000");

        Assert.Equal("100000", scene.physicsManager.minMassText.text);
        Assert.Equal("5000000", scene.physicsManager.maxMassText.text);
        Assert.Equal("2,000,000", scene.physicsManager.currentMassValueText.text);
        Assert.Equal(2 * Rs, scene.physicsManager.schwarzschildRadiusKM, 0);
        Assert.Contains("scale Rs: 0 | 17 | 34 |", scene.Show());
        Assert.Equal(2 * radius, scene.lensMaterial.GetFloat("_BH_Radius"), 5);
    }

    [Fact]
    public void LensParametersFollowMassDistanceAndScrolling()
    {
        Scene scene = Start();
        // x is the distance in Rs, about 33.86. That gives a radius of about 2.598 / 33.86 ≈
        // 0.0767, a strength of about 0.5 + 10 / 5.82 ≈ 2.22 and a sharpness of about 2 + 0.1 ×
        // 16.7 ≈ 3.67.
        double x = 1e8 / Rs;
        Assert.Equal(Rs / 1e8 * 2.598, scene.lensMaterial.GetFloat("_BH_Radius"), 5);
        Assert.Equal(0.5 + 10 / Math.Sqrt(x), scene.lensMaterial.GetFloat("_Strength"), 4);
        Assert.Equal(2 + 0.1 * Math.Pow(x, 0.8), scene.lensMaterial.GetFloat("_Sharpness"), 4);

        scene.Step("scroll 0.5");
        Assert.Equal(1.1f, scene.controller.magnification, 5);
        Assert.Equal(Rs / 1.025e8 * 1.1 * 2.598, scene.lensMaterial.GetFloat("_BH_Radius"), 5);
    }

    [Fact]
    public void DragOrLeftSwipeMovesTheLensCentre()
    {
        Scene scene = Start();
        // The centre is the drag point divided by 1344 and 1080. A later drag at x 1500 lies past
        // 1344 and leaves the centre unchanged.
        scene.Step("drag 300 700");
        Vector4 center = scene.lensMaterial.GetVector("_BH_Center");
        Assert.Equal(300f / 1344, center.x, 5);
        Assert.Equal(700f / 1080, center.y, 5);

        // A touch at x 100 moves the centre by its delta over the screen size: 192 / 1920 = 0.1 in
        // x and -108 / 1080 = -0.1 in y.
        scene.Step("touch 100 100 192 -108");
        center = scene.lensMaterial.GetVector("_BH_Center");
        Assert.Equal(300f / 1344 + 0.1f, center.x, 5);
        Assert.Equal(700f / 1080 - 0.1f, center.y, 5);

        scene.Step("drag 1500 700");
        Assert.Equal(center.x, scene.lensMaterial.GetVector("_BH_Center").x);
    }

    [Fact]
    public void GuideButtonShowsAndHidesTheRsRing()
    {
        Scene scene = Start();
        scene.Step("drag 300 700");
        scene.Step("guide");
        RectTransform guide = scene.ring.rectTransform;
        Assert.True(guide.gameObject.activeSelf);
        Assert.Equal(scene.lensMaterial.GetFloat("_BH_Radius") / 2.598f * 2 * 1344, guide.sizeDelta.x, 3);
        Assert.Equal(300f / 1344, guide.anchorMin.x, 5);
        Assert.Equal(700f / 1080, guide.anchorMax.y, 5);
        Assert.Equal(1440, scene.RingVertexCount());

        scene.Step("guide");
        Assert.False(guide.gameObject.activeSelf);
    }

    [Fact]
    public void PictureInTheFolderBecomesAButtonThatSetsTheBackground()
    {
        Scene scene = Start(("sky.png", png));
        Assert.False(scene.selectionPanel.activeSelf);
        // Opening the panel rebuilds the buttons and destroys the old button texture, so that
        // texture then compares equal to null.
        Texture2D first = scene.contentArea.GetChild(0).GetComponent<Image>().sprite.texture;
        scene.Step("panel");
        Assert.Equal(1, scene.contentArea.childCount);
        Assert.True(first == null);

        scene.Step("pick 1");
        Texture2D background = (Texture2D)scene.rawImage.texture;
        Assert.Equal((2, 3), (background.width, background.height));
        Assert.Equal(TextureWrapMode.Mirror, background.wrapMode);
        Assert.False(scene.selectionPanel.activeSelf);

        // A refresh keeps the picture shown until another is picked
        scene.Step("panel");
        Assert.False(background == null);
        scene.Step("pick 1");
        Assert.True(background == null);
    }

    [Fact]
    public void ReadoutShowsDistanceInKmAndRs()
    {
        Scene scene = Start();
        scene.Step("");
        Assert.Equal("1.00 x 10^8 km", scene.distanceScale.kmText.text);
        Assert.Equal("33.9 Rs", scene.distanceScale.rsText.text);
        scene.Step("scroll 162");
        Assert.Equal("9.10 x 10^8 km", scene.distanceScale.kmText.text);
    }

    [Fact]
    public void ScaleBarLabelsKmAndRsOverTheGraphRange()
    {
        string shown = Start().Step("");
        Assert.Contains("scale km: 0 | 1.0 x 10^8 | 2.0 x 10^8 | 3.0 x 10^8 | 4.0 x 10^8 | 5.0 x 10^8 | 6.0 x 10^8 | 7.0 x 10^8 | 8.0 x 10^8 | 9.0 x 10^8 | 1.0 x 10^9", shown);
        // A tick falls every 1e8 km up to the 1e9 km range. In Rs each tick is k × 33.86 rounded,
        // so 101.6 shows as 102 and 135.4 as 135.
        Assert.Contains("scale Rs: 0 | 34 | 68 | 102 | 135 | 169 | 203 | 237 | 271 | 305 | 339", shown);
    }

    [Fact]
    public void RaysBendTowardsTheMassAndTheIconSitsAtTheDistance()
    {
        Scene scene = Start();
        scene.Step("");
        Transform icon = scene.physicsManager.bhIcon;
        // The icon sits at z = distance × 5e-7 = 50, and its scale is Rs × 5e-7 × 20 × 2 ≈ 59.07.
        Assert.Equal(50f, icon.localPosition.z, 4);
        Assert.Equal((float)(Rs * 5e-7 * 20 * 2), icon.localScale.x, 3);

        LineRenderer[] rays = scene.Rays();
        Assert.Equal(20, rays.Length);
        Vector3 outer = rays[0].GetPosition(199);
        Assert.Equal(0f, outer.z, 4);
        Assert.InRange(outer.x, -149f, -100f);
    }
}
