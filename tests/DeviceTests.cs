/*
 * Tests drive the room in two ways: through a Server connected to the Play, which sends command
 * text as the algorithm app would, or by handing DeviceCommand objects straight to
 * CommandRouter.Instance through Route, which skips the network. Each test opens its own Play and
 * disposes of it at the end. It steps frames with Play.Frames where an animation or timer must
 * run, then checks component state found with Play.Find, or text in play.Log. Device keys are
 * lowercase names ("tv", "curtain"); commands over the server are the Chinese command words.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DeviceTests
{
    /// <summary>
    /// param defaults to null, so commands that take no argument send none; only set_score passes
    /// one.
    /// </summary>
    static void Route(string device, string command, string param = null) =>
        CommandRouter.Instance.RouteCommand(new DeviceCommand { device = device, command = command, param = param });

    [Fact]
    public void AirConditionerTurnsOnChangesModeAndTemperature()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        var air = Play.Find<AirConditionerController>();
        // After 50 frames the fan blades must stand at 280 degrees about x. The angle is first
        // folded into 0 to 360, so -80 reads as ((-80 % 360) + 360) % 360 = 280; the last argument
        // compares to 3 decimal places.
        server.Command(play, "空调开关");
        play.Frames(50);
        foreach (Transform blade in Enumerable.Range(7, 5).Select(i => air.fanBladesParent.Find($"archmodels_{i:000}")))
            Assert.Equal(280f, (blade.localEulerAngles.x % 360f + 360f) % 360f, 3);
        Assert.Equal(air.powerOnColor, air.powerIcon.color);
        Assert.True(air.temperatureText.gameObject.activeSelf);
        // Power-on starts at 26℃ with all three mode icons shown and auto highlighted.
        Assert.Equal("26℃", air.temperatureText.text);
        Assert.True(air.autoIcon.gameObject.activeSelf && air.coolIcon.gameObject.activeSelf && air.heatIcon.gameObject.activeSelf);
        Assert.Equal(air.modeHighlightColor, air.autoIcon.color);

        // Two words are sent as two commands. One mode press moves the highlight from auto to
        // cool, and one temperature press takes 26 to 27.
        server.Command(play, "模式切换", "温度+");
        Assert.Equal(air.modeHighlightColor, air.coolIcon.color);
        Assert.Equal(air.iconNormalColor, air.autoIcon.color);
        Assert.Contains("温度：27℃", play.Log);
        // Five more presses from 27 would reach 32, but the display holds at the 30℃ ceiling.
        server.Command(play, "温度+", "温度+", "温度+", "温度+", "温度+");
        Assert.Equal("30℃", air.temperatureText.text);
    }

    [Fact]
    public void TemperatureStaysWithin16And30()
    {
        using var play = new Play();
        var air = Play.Find<AirConditionerController>();
        Route("airconditioner", "toggle_air_conditioner");
        // Twelve presses down from 26 would give 14, held at 16; twenty presses up from 16 would
        // give 36, held at 30.
        for (int i = 0; i < 12; i++) Route("airconditioner", "temp_down");
        Assert.Equal("16℃", air.temperatureText.text);
        for (int i = 0; i < 20; i++) Route("airconditioner", "temp_up");
        Assert.Equal("30℃", air.temperatureText.text);
    }

    [Fact]
    public void ModeCyclesAutoCoolHeat()
    {
        using var play = new Play();
        var air = Play.Find<AirConditionerController>();
        Route("airconditioner", "toggle_air_conditioner");
        // The array lists the icon expected after each press, so the mode order is auto, cool,
        // heat and back to auto.
        foreach (var icon in new[] { air.coolIcon, air.heatIcon, air.autoIcon })
        {
            Route("airconditioner", "toggle_air_mode");
            Assert.Equal(air.modeHighlightColor, icon.color);
        }
    }

    [Fact]
    public void AirConditionerOffIgnoresTemperatureAndMode()
    {
        using var play = new Play();
        var air = Play.Find<AirConditionerController>();
        // Both commands are refused while the unit is off: after power-on the temperature and mode
        // are still the defaults, 26℃ and auto.
        Route("airconditioner", "temp_up");
        Route("airconditioner", "toggle_air_mode");
        Assert.Contains("空调未开启，无法切换模式", play.Log);
        Route("airconditioner", "toggle_air_conditioner");
        Assert.Equal("26℃", air.temperatureText.text);
        Assert.Equal(air.modeHighlightColor, air.autoIcon.color);
    }

    [Fact]
    public void TvPlaysChangesVolumeAndChannelThenStops()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        var tv = Play.Find<TVController>();
        var video = tv.GetComponent<UnityEngine.Video.VideoPlayer>();
        var audio = tv.GetComponent<AudioSource>();
        server.Command(play, "电视开关");
        // Power-on shows channel 1 at 50%, puts videoMaterial in screen slot 2, starts video and
        // audio, and turns the indicator green.
        Assert.Contains("电视已开启（默认频道1，音量50%）", play.Log);
        Assert.Same(tv.videoMaterial, tv.screenRenderer.materials[2]);
        Assert.Same(tv.channelVideos[0], video.clip);
        Assert.True(video.isPlaying && audio.isPlaying);
        Assert.Equal(Color.green, tv.powerIndicator.color);

        // Ten points up from 50% gives 60%, an audio volume of 0.6. The volume UI appears, and it
        // is hidden again once 125 frames have passed.
        server.Command(play, "音量+");
        Assert.Contains("音量+10% → 60%", play.Log);
        Assert.Equal(0.6f, audio.volume, 4);
        Assert.True(tv.volumeUIRoot.gameObject.activeSelf);
        play.Frames(125);
        Assert.False(tv.volumeUIRoot.gameObject.activeSelf);
        // Volume down returns to 0.5, and channel up selects the clip at index 1.
        server.Command(play, "音量-", "频道+");
        Assert.Equal(0.5f, audio.volume, 4);
        Assert.Contains("切换到频道 2", play.Log);
        Assert.Same(tv.channelVideos[1], video.clip);
        // Channel down returns to index 0. Power-off restores defaultMaterial in slot 2, stops
        // video and audio, and turns the indicator red.
        server.Command(play, "频道-", "电视开关");
        Assert.Same(tv.channelVideos[0], video.clip);
        Assert.Same(tv.defaultMaterial, tv.screenRenderer.materials[2]);
        Assert.False(video.isPlaying || audio.isPlaying);
        Assert.Equal(Color.red, tv.powerIndicator.color);
    }

    [Fact]
    public void ChannelsWrapAround()
    {
        using var play = new Play();
        var tv = Play.Find<TVController>();
        var video = tv.GetComponent<UnityEngine.Video.VideoPlayer>();
        Route("tv", "toggle_power");
        // From channel 1, previous wraps to the last clip (index 2), and next wraps back from
        // there to index 0.
        Route("tv", "prev_channel");
        Assert.Same(tv.channelVideos[2], video.clip);
        Route("tv", "next_channel");
        Assert.Same(tv.channelVideos[0], video.clip);
    }

    [Fact]
    public void TvOffIgnoresVolumeAndChannel()
    {
        using var play = new Play();
        var tv = Play.Find<TVController>();
        // While off, neither command shows the volume UI or changes the status; after power-on the
        // status reports channel 1 of 3 at 50%.
        Route("tv", "volume_up");
        Route("tv", "next_channel");
        Assert.False(tv.volumeUIRoot.gameObject.activeSelf);
        Assert.Equal("电视：已关闭", tv.GetCurrentStatus());
        Route("tv", "toggle_power");
        Assert.Equal("电视：已开启 | 频道 1/3 | 音量 50% | 播放状态：播放中", tv.GetCurrentStatus());
    }

    [Fact]
    public void VolumeSliderTakesInputOnlyWhileShownAndOn()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        var tv = Play.Find<TVController>();
        var audio = tv.GetComponent<AudioSource>();
        // Power-on followed by volume up shows the volume UI, so the slider passes Room's Usable
        // check. "slide 0.3" then sets the slider, which sets the volume to 0.3 and the text to
        // 30%. "slide abc" fails to parse and is logged.
        server.Command(play, "电视开关", "音量+");
        play.Input("slide 0.3");
        Assert.Equal(0.3f, audio.volume, 4);
        Assert.Equal("30%", tv.volumeText.text);
        Assert.Contains("Slider调整音量到30%", play.Log);
        play.Input("slide abc");
        Assert.Contains("unknown input: slide abc", play.Log);

        // After 125 frames the volume UI is hidden, so the slider is no longer active in the
        // hierarchy and Room drops "slide 0.8". "slide 0.7" after power-off is dropped too, so
        // volume and slider both stay at 0.3.
        play.Frames(125);
        play.Input("slide 0.8");
        server.Command(play, "电视开关");
        play.Input("slide 0.7");
        Assert.Equal(0.3f, audio.volume, 4);
        Assert.Equal(0.3f, tv.volumeSlider.value, 4);
    }

    [Fact]
    public void VolumeUIRootMadeForATvWithoutOneIsAWorldSpaceCanvas()
    {
        using var play = new Play();
        // The TV is built with a slider but no volumeUIRoot. On activation the controller gives
        // the slider a parent holding a world-space Canvas.
        var tvObj = new GameObject("TV without a volume UI root");
        tvObj.SetActive(false);
        var tv = tvObj.AddComponent<TVController>();
        tv.volumeSlider = new GameObject("Slider").AddComponent<UnityEngine.UI.Slider>();
        tvObj.SetActive(true);
        Assert.Equal(RenderMode.WorldSpace, tv.volumeSlider.transform.parent.GetComponent<Canvas>().renderMode);
    }

    /// <summary>
    /// Reads the left curtain's animator time; 0.5 is open, 1 is closed.
    /// </summary>
    static float CurtainTime() => Play.Find<CurtainController>().leftCurtainObj.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime;

    [Fact]
    public void CurtainsCloseThenOpen()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        var right = Play.Find<CurtainController>().rightCurtainObj.GetComponent<Animator>();
        // The curtains start open at 0.5. After 70 frames closing has reached 1, and the right
        // curtain's time matches the left one's.
        Assert.Equal(0.5f, CurtainTime());
        server.Command(play, "窗帘关闭");
        play.Frames(70);
        Assert.Contains("动画完成：已关闭（1f帧）", play.Log);
        Assert.Equal(1f, CurtainTime(), 1);
        Assert.Equal(CurtainTime(), right.GetCurrentAnimatorStateInfo(0).normalizedTime);

        // Opening from fully closed starts at 1 - 1 = 0 and runs to 0.5.
        server.Command(play, "窗帘开启");
        Assert.InRange(CurtainTime(), 0f, 0.1f);
        play.Frames(70);
        Assert.Contains("动画完成：已打开（0.5f帧）", play.Log);
        Assert.Equal(0.5f, CurtainTime(), 1);
    }

    [Fact]
    public void StoppedCurtainReopensFromOneLessItsProgressAndIgnoresCommandsWhilePlaying()
    {
        using var play = new Play();
        // After 30 frames the close animation is still playing, so a second close is ignored with
        // a log line. Stop then logs the progress t, which the animator keeps.
        Route("curtain", "toggle_curtain_close");
        play.Frames(30);
        Route("curtain", "toggle_curtain_close");
        Assert.Contains("动画播放中，忽略切换指令", play.Log);
        Route("curtain", "toggle_curtain_stop");
        float t = float.Parse(Regex.Match(play.Log, "当前动画进度：(\\S+)").Groups[1].Value, CultureInfo.InvariantCulture);
        Assert.InRange(t, 0.6f, 0.9f);
        Assert.Equal(t, CurtainTime());
        Route("curtain", "toggle_curtain_open");
        // Opening starts from 1 - t; for example t = 0.75 starts the clip at 0.25 and runs it to
        // 0.5.
        Assert.Contains($"开始打开动画：{1f - t}f → 0.5f", play.Log);
    }

    [Fact]
    public void StopWhileStillKeepsTheFrameTheCurtainsStandAt()
    {
        using var play = new Play();
        Route("curtain", "toggle_curtain_close");
        // Here the close has finished and the curtains stand still. Stop keeps that frame, so
        // opening starts at 0f, not from the stopped progress.
        play.Frames(40, 0.03f);
        Route("curtain", "toggle_curtain_stop");
        Route("curtain", "toggle_curtain_open");
        Assert.Contains("开始打开动画：0f → 0.5f", play.Log);
    }

    [Fact]
    public void CrystalBallFollowsTheScore()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        var ball = Play.Find<CrystalBallController>();
        // A bare number sent by the server is read as the crystal ball's score: the slider and
        // text take 85 at once. After 300 frames the material alpha, the particle rate and speed,
        // and the ball's scale have settled at the values checked, and the texture offset has
        // moved from zero.
        server.Command(play, "85");
        Assert.Contains("解析水晶球分数指令==============85", play.Log);
        Assert.Contains("水晶球专注度已设置为 85分", play.Log);
        Assert.Equal(85f, ball.scoreSlider.value);
        Assert.Equal("85", ball.scoreText.text);
        play.Frames(300);
        Assert.Equal(0.925f, ball.crystalMat.color.a, 4);
        Assert.Equal(68f, ball.crystalParticle.emission.rateOverTime.constant, 3);
        Assert.Equal(1.28f, ball.crystalParticle.main.startSpeed.constant, 3);
        Assert.Equal(1.07f, ball.transform.localScale.x, 2);
        Assert.NotEqual(new Vector2(0f, 0f), ball.crystalMat.mainTextureOffset);
    }

    [Fact]
    public void ScoreIsClampedTo0To100()
    {
        using var play = new Play();
        var ball = Play.Find<CrystalBallController>();
        // Out-of-range scores are clamped: 150 shows 100, and -5 shows 0.
        Route("crystalball", "set_score", "150");
        Assert.Equal("100", ball.scoreText.text);
        Route("crystalball", "set_score", "-5");
        Assert.Equal("0", ball.scoreText.text);
    }

    [Fact]
    public void UnknownCommandsAreAnsweredWithAnError()
    {
        using var play = new Play();
        var devices = new[] { "light", "airconditioner", "tv", "curtain", "crystalball" };
        // Each of the five devices answers the unknown command with exactly one error status, so
        // the count is 5.
        foreach (var device in devices) Route(device, "dance");
        Assert.Equal(devices.Length, play.Count("\"status\":\"error\""));
    }

    [Fact]
    public void RegisteredDevicesAnswerFromTheirStateAndResetToTheirStart()
    {
        using var play = new Play();
        // The private deviceControllers field is read by reflection. It must hold exactly these
        // five keys, each equal to its controller's GetDeviceType().
        var registered = (Dictionary<string, IDeviceController>)typeof(CommandRouter)
            .GetField("deviceControllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CommandRouter.Instance);
        Assert.Equal(new[] { "airconditioner", "crystalball", "curtain", "light", "tv" }, registered.Keys.Order());
        Assert.All(registered, pair => Assert.Equal(pair.Key, pair.Value.GetDeviceType()));
        // Each device's status is recorded first. The commands below then change every device,
        // with 70 frames for the curtain animation to run, so all statuses must differ from the
        // start.
        var start = registered.ToDictionary(pair => pair.Key, pair => pair.Value.GetCurrentStatus());

        Route("light", "toggle_spot_lights_1");
        Route("airconditioner", "toggle_air_conditioner");
        Route("tv", "power_on");
        Route("tv", "get_status");
        Assert.Contains("电视：已开启 | 频道 1/3 | 音量 50% | 播放状态：播放中", play.Log);
        Route("curtain", "toggle_curtain_close");
        Route("crystalball", "set_score", "40");
        play.Frames(70);
        Assert.All(registered, pair => Assert.NotEqual(start[pair.Key], pair.Value.GetCurrentStatus()));

        // ResetDevice must bring each status back to its start. Toggling group 1 afterwards turns
        // it on, which is checked only in the log after the last reset message.
        foreach (var device in registered.Values) device.ResetDevice();
        Assert.All(registered, pair => Assert.Equal(start[pair.Key], pair.Value.GetCurrentStatus()));
        Route("light", "toggle_spot_lights_1");
        Assert.Contains("筒灯组1已开启", play.Log.Substring(play.Log.LastIndexOf("设备已重置")));
        // After power_off, get_status logs the status with the device name in brackets.
        Route("tv", "power_off");
        Route("tv", "get_status");
        Assert.Contains("[电视] 电视：已关闭", play.Log);
    }
}
