/*
 * Calls BHSimulationManager's non-public Start through reflection, then checks that it sets the
 * Schwarzschild radius to about 2953339 km and the graph range to 1e9 km, and that
 * ApplyDistanceChange pins distanceKM at minDistanceKM and at maxDistanceKM.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class DistanceTests
{
    [Fact]
    public void StartSetsRsAndRangeAndDistanceStopsAtItsLimits()
    {
        BHSimulationManager sim = new GameObject("Simulation").AddComponent<BHSimulationManager>();
        typeof(BHSimulationManager).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sim, null);

        Assert.Equal(2953339, sim.schwarzschildRadiusKM, 0);
        Assert.Equal(1e9, sim.graphRangeKM);

        sim.ApplyDistanceChange(-1e12);
        Assert.Equal(sim.minDistanceKM, sim.distanceKM);
        sim.ApplyDistanceChange(1e12);
        Assert.Equal(sim.maxDistanceKM, sim.distanceKM);
    }
}
