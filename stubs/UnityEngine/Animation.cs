// Stand-in for the Unity engine: the Animator, keeping the parameters set, the triggers fired and the state played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Runtime state, not copied by Instantiate: a copy starts from the defaults, as in the engine.
        sealed class Parameters
        {
            internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
            internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
            internal string state = "";
        }
        readonly Parameters parameters = new Parameters();
        public float speed = 1f;

        // With no state machine here to use a trigger up, it stays set until reset, as an unused one does in the engine.
        public void SetTrigger(string name) { parameters.bools[name] = true; }
        public void SetBool(string name, bool value) { parameters.bools[name] = value; }
        public bool GetBool(string name) { return parameters.bools.TryGetValue(name, out bool b) && b; }
        public void SetFloat(string name, float value) { parameters.floats[name] = value; }
        public void Play(string stateName) { parameters.state = stateName; }
    }
}
