// Stand-in for the Unity engine: members of the core classes that the scripts call and the core files do not yet hold.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        static readonly ConditionalWeakTable<Object, object> instanceIds = new ConditionalWeakTable<Object, object>();
        static int lastInstanceId;
        public int GetInstanceID() { return (int)instanceIds.GetValue(this, o => ++lastInstanceId); }
    }

    public partial struct Vector3
    {
        public void Normalize() { this = normalized; }
    }

    public partial class Transform
    {
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
    }
}
