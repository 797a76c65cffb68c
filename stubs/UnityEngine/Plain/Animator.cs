// Stand-in for the Unity engine's Animator, Animation and StateMachineBehaviour. No animation is played: the
// animator keeps its parameters and the state last played on each layer. Its controller asset, with its states
// and clips, is not here: it knows no states, and a state's length is that of a state with no clip (1 second).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, float length)
        {
            this.shortNameHash = shortNameHash;
            this.length = length;
        }

        public int shortNameHash { get; }
        public float length { get; }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash { get; }

        public bool IsUserName(string name) => Animator.StringToHash(name) == userNameHash;
    }

    public class Animator : Behaviour
    {
        const float EmptyStateLength = 1f;

        // What the animator runs with, made afresh for a copy of the animator (as Unity does on Instantiate).
        sealed class State
        {
            internal Animator owner;
            internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
            internal readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
            internal readonly HashSet<int> triggers = new HashSet<int>();
            internal readonly Dictionary<int, int> layerStates = new Dictionary<int, int>();
        }

        State m_State;

        State Current => m_State != null && m_State.owner == this ? m_State : (m_State = new State { owner = this });

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // No root motion is played.
        public Vector3 deltaPosition => Vector3.zero;
        public Vector3 velocity => Vector3.zero;

        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            return (int)(Crc32.Update(0xFFFFFFFFu, bytes, 0, bytes.Length) ^ 0xFFFFFFFFu);
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Current.triggers.Add(id);
        public void ResetTrigger(string name) => Current.triggers.Remove(StringToHash(name));

        public void SetBool(string name, bool value) => Current.bools[StringToHash(name)] = value;
        public bool GetBool(string name) => Current.bools.TryGetValue(StringToHash(name), out bool value) && value;
        public void SetFloat(string name, float value) => Current.floats[StringToHash(name)] = value;
        public float GetFloat(string name) => Current.floats.TryGetValue(StringToHash(name), out float value) ? value : 0f;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);

        // A hash of 0 plays the current state again; layer -1 is the first layer.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash != 0)
                Current.layerStates[layer < 0 ? 0 : layer] = stateNameHash;
        }

        public bool HasState(int layerIndex, int stateID) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Current.layerStates.TryGetValue(layerIndex, out int state);
            return new AnimatorStateInfo(state, EmptyStateLength);
        }

        // No transitions are run.
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => new AnimatorTransitionInfo();
    }

    public class Animation : Behaviour
    {
        public bool Play() => false;

        // No clips are kept, so there is nothing to play.
        public bool Play(string animation) => false;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
