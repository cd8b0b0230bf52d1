/*
 * Drives the scene with key lines and checks the air conditioner, lamps and window flag that each
 * key leaves behind. Each test builds a fresh Play, which applies one line per frame and is
 * disposed at the end.
 */
using UnityEngine;
using Xunit;

public class KeyTests
{
    [Fact]
    public void TestKeysDriveTheAirConditionerAndTheLights()
    {
        using var play = new Play();
        var air = Play.Find<AirConditionerController>();
        var lamps = Play.Find<LightController>().downlightsMainParent;
        // Each key is applied and then followed by one frame, so once both have run the panel must
        // show power on and 27℃.
        play.Input("F9", "F10");
        Assert.Equal(air.powerOnColor, air.powerIcon.color);
        Assert.Equal("27℃", air.temperatureText.text);

        // F11 lights both SpotLight3 and SpotLight4 and also drops the set temperature by one
        // degree, to 26℃.
        play.Input("F11");
        Assert.True(lamps.Find("SpotLight3").gameObject.GetComponentInChildren<Light>(true).enabled);
        Assert.True(lamps.Find("SpotLight4").gameObject.GetComponentInChildren<Light>(true).enabled);
        Assert.Equal("26℃", air.temperatureText.text);

        play.Input("F12");
        Assert.True(lamps.Find("CeilingLight").gameObject.GetComponentInChildren<Light>(true).enabled);
        Assert.Equal(air.modeHighlightColor, air.coolIcon.color);
        Assert.Equal(air.iconNormalColor, air.autoIcon.color);
    }

    [Fact]
    public void WindowIsTopmostFromStartUntilF1AndAfterQuitNoLonger()
    {
        using var play = new Play();
        Assert.True(User32.Topmost);
        play.Input("F1");
        Assert.Contains("窗口已取消置顶", play.Log);
        Assert.False(User32.Topmost);
        play.Input("F1");
        Assert.True(User32.Topmost);
        // After quitting, the flag that the second F1 restored must be cleared again.
        play.Input("quit");
        Assert.False(User32.Topmost);
    }
}
