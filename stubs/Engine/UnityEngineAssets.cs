// Stand-in for Unity's assets and rendering/audio components: Material, Renderer, SpriteRenderer, Sprite, Texture2D, AnimationCurve, audio, particles, Camera, Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = "" };
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        /// <summary>
        /// Register has no Unity counterpart. Load finds only assets registered here and gives null
        /// otherwise, as Unity does for a missing asset.
        /// </summary>
        public static void Register(string path, Object asset) => _assets[path] = asset;
        public static Object Load(string path) => _assets.TryGetValue(path, out Object o) ? o : null;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { name = ""; }
        public Material(Material source) { name = source.name; color = source.color; }
        /// <summary>
        /// True only for "_Color" in this stub; in Unity the answer depends on the material's
        /// shader.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color";
    }

    public enum TextureFormat { RGBA32 = 4, DXT1 = 10 }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            name = "";
        }
        public int width { get; }
        public int height { get; }
        internal byte[] _bytes;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = "" };
    }

    public class Renderer : Component
    {
        internal Material _shared;
        [NonSerialized] bool _ownMaterial;
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Material sharedMaterial { get => _shared; set { _shared = value; _ownMaterial = false; } }
        public Material material
        {
            get
            {
                if (!_ownMaterial && _shared != null) _shared = new Material(_shared) { name = _shared.name + " (Instance)" };
                _ownMaterial = true;
                return _shared;
            }
            set { _shared = value; _ownMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteRenderer() { _shared = _defaultMaterial; }
        static readonly Material _defaultMaterial = new Material { name = "Sprites-Default" };
    }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public void Play() { }
        public void PlayOneShot(AudioClip shot) { }
        public void Stop() { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        /// <summary>
        /// Returns the first enabled camera on an active object in this stub. It ignores the
        /// MainCamera tag, which Unity requires.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineRunner.LiveObjects())
                    if (go.activeInHierarchy)
                        foreach (Component c in go._components)
                            if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        /// <summary>
        /// Interpolates linearly between keys in this stub, whereas Unity evaluates a Hermite curve
        /// using each key's tangents.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }
}
