// Stand-in for the Unity engine: renderers, materials, shaders, textures, sprites, fonts, cameras, particle systems and gizmos, as state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        Shader() { }

        // The project's shaders are art this stand-in does not hold: each name finds one blank shader of that name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // An unknown name still gives a shader here, unlike Unity, where Shader.Find returns
            // null.
            if (!shaders.TryGetValue(name, out Shader s)) { s = new Shader(); s.name = name; shaders[name] = s; }
            return s;
        }
    }

    public class Material : Object
    {
        const int ShaderQueue = 2000;
        Shader shaderValue;
        int customQueue = -1;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Vector2 mainTextureOffset;
        internal Renderer owner;

        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { shaderValue = shader; name = ""; }
        public Material(Material source)
        {
            name = source.name;
            shaderValue = source.shaderValue;
            customQueue = source.customQueue;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            mainTextureOffset = source.mainTextureOffset;
        }

        // Setting the shader drops a queue set by hand, as in the engine.
        public Shader shader { get { return shaderValue; } set { shaderValue = value; customQueue = -1; } }
        /// <summary>
        /// Without a queue set by hand, this always gives 2000 whatever the shader. Unity gives the
        /// shader's own queue.
        /// </summary>
        public int renderQueue { get { return customQueue >= 0 ? customQueue : ShaderQueue; } set { customQueue = value; } }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.clear; }
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Texture : Object
    {
        protected Texture() { }
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public class Font : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] slots = new Material[0];

        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public Material[] sharedMaterials { get { return (Material[])slots.Clone(); } set { slots = value != null ? (Material[])value.Clone() : new Material[0]; } }
        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; }
        }
        // Reading these gives the renderer its own copies of shared materials, as in the engine.
        public Material material
        {
            get { return slots.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < slots.Length; i++) Own(i); return (Material[])slots.Clone(); }
            set { sharedMaterials = value; }
        }
        Material Own(int i)
        {
            Material m = slots[i];
            if (m != null && m.owner != this)
            {
                m = new Material(m) { name = m.name + " (Instance)", owner = this };
                slots[i] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public bool updateWhenOffscreen; }
    public class SpriteRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public DepthTextureMode depthTextureMode;
    }

    // Nothing is simulated here; the settings are kept as the engine keeps them.
    public class ParticleSystem : Component
    {
        public bool loop = true;
        public Color startColor = Color.white;
        public bool enableEmission = true;

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.enableEmission; } set { system.enableEmission = value; } }
        }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public void Play(bool withChildren) { }
        public void Stop(bool withChildren) { }
        public void Clear(bool withChildren) { }
    }

    // Nothing is drawn here; the colour is kept as the engine keeps it.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
