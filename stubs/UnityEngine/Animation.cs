// Stand-in for UnityEngine's Animator, AnimatorStateInfo and StateMachineBehaviour: no clips run;
// the animator keeps the parameters set on it and the state last played on each layer.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, int> ints = new Dictionary<string, int>();
        Dictionary<string, bool> bools = new Dictionary<string, bool>();   // triggers too: set until reset, as no transition consumes them
        Dictionary<int, string> states = new Dictionary<int, string>();
        Dictionary<int, float> stateTimes = new Dictionary<int, float>();
        public float speed = 1f;

        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
        public void SetTrigger(string name) { bools[name] = true; }
        public void ResetTrigger(string name) { bools[name] = false; }

        /// <summary>Makes stateName the layer's current state at normalizedTime (kept as it was when not given).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer < 0) layer = 0;
            if (states.TryGetValue(layer, out string old) && old == stateName && float.IsNegativeInfinity(normalizedTime)) return;
            states[layer] = stateName;
            stateTimes[layer] = float.IsNegativeInfinity(normalizedTime) || normalizedTime < 0f ? 0f : normalizedTime;
        }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }
    }

    public struct AnimatorStateInfo
    {
    }

    /// <summary>A script on an animator state; the host's part calls its methods where the state machine would.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
