// The host's part: builds the smart room's scene on the engine's stand-in (the objects and the
// Inspector values that the scripts look up) and turns input lines into typing, clicks, drags and
// key presses. Video clips and textures are blank placeholders.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Room
{
    /// <summary>
    /// Each device object is built inactive, and switched on only after its script's Inspector
    /// fields are filled. In Unity a script added to an inactive object does not wake until the
    /// object is activated, so what the scripts do on activation sees the full wiring.
    /// </summary>
    public static void Build()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        new GameObject("CommandRouter").AddComponent<CommandRouter>();
        new GameObject("WindowTopMost").AddComponent<WindowTopMost>();

        // The panel's three controls are made with Selectable, so each gets an Image, and the
        // panel is only activated once all three are assigned.
        var panel = Inactive("NetworkPanel");
        var ui = panel.AddComponent<NetworkUIController>();
        ui.IPInputField = Selectable<TMP_InputField>("IPInputField", panel);
        ui.PortInputField = Selectable<TMP_InputField>("PortInputField", panel);
        ui.ServerToggleBtn = Selectable<Button>("ServerToggleBtn", panel);
        panel.SetActive(true);

        var lightsObj = Inactive("Lights");
        var lights = lightsObj.AddComponent<LightController>();
        lights.deviceName = "灯光";
        lights.lightOnMaterial = new Material { name = "LightOn" };
        lights.lightOffMaterial = new Material { name = "LightOff" };
        var downlights = Child("Downlights_Main", lightsObj);
        lights.downlightsMainParent = downlights.transform;
        // Five lamps go under Downlights_Main. Each starts showing the off material in both of its
        // two renderer slots, with a child named after it plus "_Light" holding a Light.
        foreach (var name in new[] { "SpotLight1", "SpotLight2", "SpotLight3", "SpotLight4", "CeilingLight" })
        {
            var lamp = Child(name, downlights);
            lamp.AddComponent<Renderer>().sharedMaterials = new[] { lights.lightOffMaterial, lights.lightOffMaterial };
            Child(name + "_Light", lamp).AddComponent<Light>();
        }
        lightsObj.SetActive(true);

        var airObj = Inactive("AirConditioner");
        var air = airObj.AddComponent<AirConditionerController>();
        air.deviceName = "空调";
        air.fanBladesParent = Child("FanBlades", airObj).transform;
        // The :000 format pads to three digits, so i = 7 gives archmodels_007; the five blades are
        // archmodels_007 to archmodels_011, the names the tests look up.
        for (int i = 7; i <= 11; i++) Child($"archmodels_{i:000}", air.fanBladesParent.gameObject);
        air.temperatureText = Child("TemperatureText", airObj).AddComponent<TextMeshProUGUI>();
        air.powerIcon = Child("PowerIcon", airObj).AddComponent<Image>();
        air.heatIcon = Child("HeatIcon", airObj).AddComponent<Image>();
        air.coolIcon = Child("CoolIcon", airObj).AddComponent<Image>();
        air.autoIcon = Child("AutoIcon", airObj).AddComponent<Image>();
        airObj.SetActive(true);

        var tvObj = Inactive("TV");
        var tv = tvObj.AddComponent<TVController>();
        tv.deviceName = "电视";
        tv.defaultMaterial = new Material { name = "ScreenOff" };
        tv.videoMaterial = new Material { name = "ScreenVideo" };
        tv.screenRenderer = Child("Screen", tvObj).AddComponent<Renderer>();
        // The screen has three material slots. Slot 2 starts as defaultMaterial and is the slot
        // the tests watch swap between defaultMaterial and videoMaterial.
        tv.screenRenderer.materials = new[] { new Material { name = "Frame" }, new Material { name = "Body" }, tv.defaultMaterial };
        // Three clips named Channel1 to Channel3, each with one audio track; this count is the 3
        // that channel numbers wrap around.
        for (int i = 1; i <= 3; i++) tv.channelVideos.Add(new VideoClip { name = $"Channel{i}", audioTrackCount = 1 });
        var volumeUI = Child("TVVolumeUI", tvObj);
        tv.volumeUIRoot = volumeUI.transform;
        tv.volumeSlider = Child("VolumeSlider", volumeUI).AddComponent<Slider>();
        tv.volumeText = Child("VolumeText", volumeUI).AddComponent<TextMeshProUGUI>();
        tv.powerIndicator = Child("PowerLight", tvObj).AddComponent<Light>();
        tvObj.SetActive(true);

        var curtainsObj = Inactive("Curtains");
        var curtains = curtainsObj.AddComponent<CurtainController>();
        curtains.deviceName = "窗帘";
        // Each curtain's clip length is taken from the controller's own animTotalLength before
        // activation. The Animator stub divides elapsed time by this length, so the clip takes
        // that long at speed 1.
        curtains.leftCurtainObj = Curtain("LeftCurtain", curtainsObj, curtains.animTotalLength);
        curtains.rightCurtainObj = Curtain("RightCurtain", curtainsObj, curtains.animTotalLength);
        curtainsObj.SetActive(true);

        var ballObj = Inactive("CrystalBall");
        var ball = ballObj.AddComponent<CrystalBallController>();
        // The crystal material starts with a blank main texture set.
        ball.crystalMat = new Material { name = "Crystal", mainTexture = new Texture { name = "Blank" } };
        ball.crystalParticle = Child("CrystalParticles", ballObj).AddComponent<ParticleSystem>();
        var canvas = Child("ScoreProgressUI", ballObj);
        ball.scoreCanvas = canvas.AddComponent<Canvas>();
        ball.scoreSlider = Child("ScoreSlider", canvas).AddComponent<Slider>();
        ball.scoreText = Child("ScoreText", canvas).AddComponent<TextMeshProUGUI>();
        ballObj.SetActive(true);
    }

    // Applies one input line; false once it quits.
    public static bool Apply(string line)
    {
        // The UI controller is looked up again on every line, not kept from Build.
        var ui = UnityEngine.Object.FindObjectOfType<NetworkUIController>();
        // Split with a count of 2 keeps everything after the first space as one argument: "slide
        // 0.3" gives "slide" and "0.3". A bare word gets an empty argument, and after Trim an
        // extra inner space stays at the front of the argument.
        string[] words = line.Trim().Split(' ', 2);
        string text = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            // Input reaches a control only when Usable allows it, so typing into a disabled or
            // hidden field, like a click on such a button, does nothing.
            case "ip": if (Usable(ui.IPInputField)) ui.IPInputField.text = text; break;
            case "port": if (Usable(ui.PortInputField)) ui.PortInputField.text = text; break;
            case "click": if (Usable(ui.ServerToggleBtn)) ui.ServerToggleBtn.onClick.Invoke(); break;
            case "slide":
                var slider = UnityEngine.Object.FindObjectOfType<TVController>().volumeSlider;
                // The invariant culture makes "0.3" parse the same whatever the machine's locale.
                // A non-number such as "abc" is reported, and the slider is left unchanged.
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) Console.WriteLine($"unknown input: {line}");
                else if (Usable(slider)) slider.value = value;
                break;
            // The false return ends the host's frame loop after Player.Quit.
            case "quit": Player.Quit(); return false;
            default:
                // Any other first word is tried as a KeyCode name, case-sensitively; a word that
                // parses to none is reported as unknown input.
                if (Enum.TryParse(words[0], out KeyCode key)) Player.Press(key);
                else Console.WriteLine($"unknown input: {line}");
                break;
        }
        return true;
    }

    /// <summary>
    /// A control whose own object is active is still unusable if any parent is inactive, for
    /// example a slider under a hidden volume UI.
    /// </summary>
    static bool Usable(Selectable control) => control.interactable && control.gameObject.activeInHierarchy;

    static GameObject Inactive(string name)
    {
        var obj = new GameObject(name);
        obj.SetActive(false);
        return obj;
    }

    static GameObject Child(string name, GameObject parent)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent.transform);
        return obj;
    }

    /// <summary>
    /// The Image added beside the control becomes its target graphic through the image field.
    /// </summary>
    static T Selectable<T>(string name, GameObject parent) where T : Selectable, new()
    {
        var obj = Child(name, parent);
        var control = obj.AddComponent<T>();
        control.image = obj.AddComponent<Image>();
        return control;
    }

    static GameObject Curtain(string name, GameObject parent, float clipLength)
    {
        var obj = Child(name, parent);
        // A single-clip controller whose length is the curtain's full animation time.
        obj.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "CurtainAnimation", length = clipLength };
        return obj;
    }
}
