// Stand-ins for what the project touches of Unity's rendering: renderers and their material's
// colour, trails, particle systems, lights and the UI Image. Nothing is drawn.
namespace UnityEngine
{
    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        private Material instance;

        public bool enabled = true;
        public Material material => instance ?? (instance = new Material());
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying = true;

        /// <summary>
        /// Both arguments are ignored: child systems are not stopped, unlike Unity with
        /// withChildren true, and only isPlaying changes.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
    }

    public class Light : Behaviour { }

    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3,
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool valid;

        public Scene(bool valid) { this.valid = valid; }

        public bool IsValid() => valid;
    }
}
