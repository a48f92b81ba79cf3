// Stands in for the Unity engine's post processing and visual effects, so the scripts in src/
// build and run outside it.
namespace UnityEngine.Rendering
{
    public class Volume : Component
    {
        public VolumeProfile profile;
    }

    public class VolumeComponent
    {
    }

    public class VolumeProfile : ScriptableObject
    {
        readonly List<VolumeComponent> components = new();

        public T Add<T>() where T : VolumeComponent, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class FloatParameter
    {
        public float value;

        public FloatParameter(float value)
        {
            this.value = value;
        }

        public void SetValue(FloatParameter parameter) => value = parameter.value;
    }

    public class MinFloatParameter : FloatParameter
    {
        public MinFloatParameter(float value, float min, bool overrideState) : base(Mathf.Max(value, min))
        {
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// Intensity here is a plain FloatParameter that holds any value, whereas the film grain in
    /// HDRP uses a ClampedFloatParameter that keeps it within 0 to 1.
    /// </summary>
    public class FilmGrain : VolumeComponent
    {
        public FloatParameter intensity = new(0);
    }

    public class LensDistortion : VolumeComponent
    {
        public FloatParameter intensity = new(0), scale = new(1);
    }

    public class Vignette : VolumeComponent
    {
        public FloatParameter intensity = new(0);
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Component
    {
        readonly Dictionary<string, Vector4> vectors = new();

        public void SetVector4(string name, Vector4 value) => vectors[name] = value;

        public Vector4 GetVector4(string name) => vectors[name];
    }
}
