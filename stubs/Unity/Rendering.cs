// Stand-in for the render pipeline's post-processing volumes (UnityEngine.Rendering): a Volume
// keeps the profile it is given. Nothing is rendered.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile sharedProfile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
    }
}

// UnityEngine.Pool: ComponentPoolSO names it in a using and calls nothing from it.
namespace UnityEngine.Pool
{
    internal static class PoolNamespace
    {
    }
}
