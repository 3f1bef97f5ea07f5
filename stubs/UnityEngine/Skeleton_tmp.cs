using System;
namespace UnityEngine {
public class Renderer : Component {} public class MeshRenderer : Renderer {} public class SkinnedMeshRenderer : Renderer {}
public class SpriteRenderer : Renderer {} public class ParticleSystemRenderer : Renderer {}
public class Material : Object {} public class Shader : Object {} public class Texture : Object {} public class Texture2D : Texture {}
public class Sprite : Object {} public class Font : Object {} public class Camera : Behaviour {} public enum DepthTextureMode {}
public class ParticleSystem : Component { public struct EmissionModule {} } public class Animator : Behaviour {}
public static class Screen {} public static class SystemInfo {} public static class QualitySettings {} public static class Gizmos {}
public enum TextAnchor {} public enum HorizontalWrapMode {} public class AudioListener : Behaviour {}
public class UnityException : Exception { public UnityException(string m) : base(m) {} }
public class WWW : IDisposable { public void Dispose() {} } public class AssetBundle : Object {} public static class Caching {}
}
namespace UnityEngine.UI {
public class Graphic : MonoBehaviour { public virtual void SetMaterialDirty(){} public virtual void SetVerticesDirty(){} protected virtual void OnPopulateMesh(VertexHelper vh){} } public class MaskableGraphic : Graphic {} public class Text : MaskableGraphic {}
public class Image : MaskableGraphic {} public class RawImage : MaskableGraphic {} public class Selectable : MonoBehaviour {}
public class Button : Selectable {} public class Slider : Selectable {} public class ScrollRect : MonoBehaviour {}
public class GraphicRaycaster : MonoBehaviour {} public class VertexHelper {}
}
namespace UnityEngine { public class CanvasGroup : Behaviour {} }
