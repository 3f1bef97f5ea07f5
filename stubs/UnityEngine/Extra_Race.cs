// Stand-in for the Unity engine: members the race scripts and their prefabs need that the core files do not yet hold.
namespace UnityEngine
{
    public partial class AnimationCurve
    {
        // The engine's empty curve; a prefab's curve is copied through it when the prefab is instantiated.
        public AnimationCurve() : this(new Keyframe[0]) { }
    }
}
