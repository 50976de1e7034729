// Stand-ins for the game engine's assets and plain components (UnityEngine): meshes, renderers,
// particle systems, audio, text assets, curves and render settings hold what is set and draw or
// play nothing. Also the few UI, serialization and text-package types that the scripts name.
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];

        public int vertexCount => m_Uv.Length;
        /// <summary>Returns a copy, as the engine does.</summary>
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool own;

        /// <summary>The first read makes the filter's own copy of the shared mesh, as the engine does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!own && sharedMesh != null) sharedMesh = Instantiate(sharedMesh);
                own = true;
                return sharedMesh;
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Pause() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public void Play() { }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public class Material : Object { }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Linear between its keys, held flat outside them.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            }
            return keys.Last().value;
        }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }

    public class Text : Behaviour { }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace TMPro
{
    // Stand-in for the text package's font asset.
    public class TMP_FontAsset : UnityEngine.Object { }
}
