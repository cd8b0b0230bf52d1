// The engine's stand-in, not Unity: a video player that decodes nothing and only holds what the
// scripts set (Play makes isPlaying true); clips are blank placeholders. See README.md.
namespace UnityEngine.Video
{
    public enum VideoRenderMode { MaterialOverride }
    public enum VideoSource { VideoClip }
    public enum VideoAudioOutputMode { AudioSource }
    public enum VideoAspectRatio { Stretch }

    public class VideoClip : Object
    {
        public ushort audioTrackCount;
    }

    public class VideoPlayer : Behaviour
    {
        public bool playOnAwake = true, isLooping;
        public VideoRenderMode renderMode;
        public Renderer targetMaterialRenderer;
        public string targetMaterialProperty;
        public VideoSource source;
        public VideoAudioOutputMode audioOutputMode;
        public ushort controlledAudioTrackCount;
        public VideoAspectRatio aspectRatio;
        public VideoClip clip;
        public bool isPlaying { get; private set; }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
