/*
 * Sends lamp toggle commands from a loopback server and checks each lamp's Light component, its
 * lit or unlit material and the answer it logs. Server.Command returns only after the player has
 * logged one execution per command, so the assertions see finished state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LightTests
{
    /// <summary>
    /// Passing true to GetComponentInChildren also finds a Light on an inactive child, so a lamp
    /// that is off still yields its component.
    /// </summary>
    static Light Lamp(string name) => Play.Find<LightController>().downlightsMainParent.Find(name).gameObject.GetComponentInChildren<Light>(true);
    static Material Slot(string name, int slot) => Play.Find<LightController>().downlightsMainParent.Find(name).GetComponent<Renderer>().sharedMaterials[slot];

    [Fact]
    public void EachLampTogglesOnThenOff()
    {
        using var play = new Play();
        using var server = new Server();
        var lights = Play.Find<LightController>();
        var lamps = new[] { "SpotLight1", "SpotLight2", "SpotLight3", "SpotLight4", "CeilingLight" };
        server.Connect(play);
        // Four commands drive five lamps: the third toggles SpotLight3 and SpotLight4 together and
        // answers as group 34, and the fourth toggles the ceiling light.
        server.Command(play, "灯1开关", "灯2开关", "灯3开关", "灯4开关");
        Assert.All(lamps, lamp => Assert.True(Lamp(lamp).enabled));
        Assert.All(lamps.Take(4), lamp => Assert.Same(lights.lightOnMaterial, Slot(lamp, 0)));
        // The ceiling light keeps its lamp material in slot 1, while the spots keep theirs in slot
        // 0.
        Assert.Same(lights.lightOnMaterial, Slot("CeilingLight", 1));
        foreach (var answer in new[] { "筒灯组1已开启", "筒灯组2已开启", "筒灯组34已开启", "吸顶灯已开启" }) Assert.Contains(answer, play.Log);

        // Sending the same four commands again toggles every lamp back off.
        server.Command(play, "灯1开关", "灯2开关", "灯3开关", "灯4开关");
        Assert.All(lamps, lamp => Assert.False(Lamp(lamp).enabled));
        Assert.All(lamps.Take(4), lamp => Assert.Same(lights.lightOffMaterial, Slot(lamp, 0)));
        Assert.Same(lights.lightOffMaterial, Slot("CeilingLight", 1));
        foreach (var answer in new[] { "筒灯组1已关闭", "筒灯组2已关闭", "筒灯组34已关闭", "吸顶灯已关闭" }) Assert.Contains(answer, play.Log);
    }

    [Fact]
    public void EachSpotGroupAnswersItsOwnState()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Command(play, "灯1开关", "灯2开关");
        Assert.Contains("[灯光] 筒灯组2已开启", play.Log);
        // Two commands sent back to back must each answer with their own group's state.
        Assert.DoesNotContain("筒灯组关闭", play.Log);
        Assert.True(Lamp("SpotLight2").enabled);
    }
}
