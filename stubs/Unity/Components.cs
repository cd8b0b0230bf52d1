// The engine's stand-in, not Unity: the components and assets that src/ calls. Nothing is rendered,
// played or simulated: each only holds the values that the scripts set. See README.md.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
        public static Camera current => null;
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Renderer : Component
    {
        Material[] slots = new Material[0];
        public Material[] sharedMaterials { get => (Material[])slots.Clone(); set => slots = (Material[])value.Clone(); }
        /// <summary>
        /// In this stub reading materials gives the same Material objects as sharedMaterials. In
        /// Unity, reading materials makes per-renderer copies of the materials, so identity checks
        /// against assigned materials fail there.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public class Texture : Object { }

    public enum MaterialGlobalIlluminationFlags { None, RealtimeEmissive }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;

        public void EnableKeyword(string keyword) => properties[keyword] = true;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => properties[name + "_Offset"] = value;
        /// <summary>
        /// This always gives null in this stub, because nothing stores a texture in properties and
        /// mainTexture is a separate field. In Unity, GetTexture on the shader's main texture
        /// property returns mainTexture.
        /// </summary>
        public Texture GetTexture(string name) => properties.GetValueOrDefault(name) as Texture;
    }

    // Holds the length of its one clip, which the scene gives it.
    public class RuntimeAnimatorController : Object
    {
        public float length = 1f;
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        float normalizedTime;
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        public void Play(string stateName, int layer, float normalizedTime) => this.normalizedTime = normalizedTime;
        public void Update(float deltaTime) => normalizedTime += deltaTime * speed / (runtimeAnimatorController?.length ?? 1f);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = normalizedTime };
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true, mute, loop;
        public float volume = 1f, spatialBlend;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        MinMaxCurve rate, speed;
        Color color = Color.white;
        public bool isPlaying { get; private set; }
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) => this.constant = constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) => this.system = system;
            public MinMaxCurve rateOverTime { get => system.rate; set => system.rate = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public MinMaxCurve startSpeed { get => system.speed; set => system.speed = value; }
            public Color startColor { get => system.color; set => system.color = value; }
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }

    // Editor drawing: the player never draws it.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // Public fields to and from JSON; a bad text throws, as Unity's does.
    public static class JsonUtility
    {
        /// <summary>
        /// Public properties are written and read as well as fields in this stub, unlike Unity's
        /// JsonUtility, which handles only serializable fields.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
