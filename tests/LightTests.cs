using UnityEngine;
using Xunit;

public class LightTests
{
    static string Data(string data) => $"{{\"msg\":\"ipc_algorithm_test\",\"result_args\":{{\"data\":\"{data}\"}}}}";

    [Fact]
    public void EachSpotGroupAnswersItsOwnState()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send(Data("灯1开关"), Data("灯2开关"));
        Assert.True(play.Until(() => play.Log.Contains("[灯光] 筒灯组2已")));
        Assert.Contains("[灯光] 筒灯组2已开启", play.Log);
        Assert.DoesNotContain("筒灯组关闭", play.Log);
        var spot2 = Play.Find<LightController>().downlightsMainParent.Find("SpotLight2");
        Assert.True(spot2.gameObject.GetComponentInChildren<Light>(true).enabled);
    }
}
