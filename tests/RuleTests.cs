/*
 * Checks rules that hold across the scene: input is ignored while the panel is open or the slider
 * is held, magnification is tied to distance changes, pictures that fail to load make no button,
 * and rays inside the icon's radius stop.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class RuleTests
{
    [Fact]
    public void InputIsIgnoredWhileThePanelIsOpenOrTheSliderHeld()
    {
        Scene scene = JobTests.Start();
        // With the panel open, scroll and drag change nothing. The second panel command closes it
        // again.
        scene.Step("panel");
        scene.Step("scroll 1");
        scene.Step("drag 300 700");
        Assert.Equal(1e8, scene.physicsManager.distanceKM);
        Assert.Equal(1f, scene.controller.magnification);
        Assert.Equal(0.5f, scene.lensMaterial.GetVector("_BH_Center").x);

        scene.Step("panel");
        // While the slider is held down, the swipe is ignored. The same swipe adds 5e6 km once
        // PointerUp has come.
        scene.PressSlider(EventTriggerType.PointerDown);
        scene.Step("touch 1800 500 0 100");
        Assert.Equal(1e8, scene.physicsManager.distanceKM);
        scene.PressSlider(EventTriggerType.PointerUp);
        scene.Step("touch 1800 500 0 100");
        Assert.Equal(1.05e8, scene.physicsManager.distanceKM);
    }

    [Fact]
    public void MagnificationChangesOnlyWhileTheDistanceCanChange()
    {
        Scene scene = JobTests.Start();
        // 1e8 + 200 × 5e6 passes the maximum, so the distance stops there. More outward scroll
        // then leaves magnification alone, while scroll -0.1 lowers it by 0.02.
        scene.Step("scroll 200");
        Assert.Equal(scene.physicsManager.maxDistanceKM, scene.physicsManager.distanceKM);
        float magnification = scene.controller.magnification;
        scene.Step("scroll 0.1");
        Assert.Equal(magnification, scene.controller.magnification);
        scene.Step("scroll -0.1");
        Assert.Equal(magnification - 0.02f, scene.controller.magnification, 5);
    }

    [Fact]
    public void FileThatDoesNotDecodeIsWarnedAboutAndMakesNoButton()
    {
        // The stub's Debug.LogWarning writes to Console.Error, so swapping the error writer
        // captures the warnings.
        StringWriter log = new StringWriter();
        TextWriter stderr = System.Console.Error;
        System.Console.SetError(log);
        Scene scene = JobTests.Start(("broken.png", JobTests.png.Take(40).ToArray()), ("photo.webp", new byte[] { 82, 73, 70, 70 }), ("notes.txt", JobTests.png));
        System.Console.SetError(stderr);

        scene.Step("panel");
        Assert.Equal(0, scene.contentArea.childCount);
        Assert.Contains("broken.png", log.ToString());
        Assert.Contains("photo.webp", log.ToString());
    }

    [Fact]
    public void RayInsideTheIconsRadiusStops()
    {
        Scene scene = JobTests.Start();
        scene.Step("");
        LineRenderer ray = scene.Rays()[9];
        Vector3 last = ray.GetPosition(199);
        // The ray stops early and its last point repeats: points 175 and 198 already match it in x
        // and z.
        Assert.True(last.z > 0);
        foreach (int j in new[] { 175, 198 })
        {
            Assert.Equal((last.x, last.z), (ray.GetPosition(j).x, ray.GetPosition(j).z));
        }
    }
}
