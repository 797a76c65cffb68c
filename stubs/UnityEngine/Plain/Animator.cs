// Stand-in for the Unity engine's Animator, Animation and StateMachineBehaviour. No animation is played: the
// animator keeps its parameters and, when the start gives it a controller (RuntimeAnimatorController, described in
// code as its states), runs that controller's states on the first layer every frame: a set trigger or bool enters a
// state, a state ends after its length (back to the state it returns to), the state's behaviours (copied for each
// animator) hear OnStateEnter, OnStateUpdate and OnStateExit, and its animation events are sent to the animator's
// object when their time passes. No transitions blend and no root motion is played. Without a controller the animator
// knows no states, and a state's length is that of a state with no clip (1 second).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // The controller asset, in the form the start describes it: its states and the one it starts in.
    public class RuntimeAnimatorController : Object
    {
        public string defaultState;
        public List<AnimatorControllerState> states = new List<AnimatorControllerState>();

        internal AnimatorControllerState Find(int hash) => states.Find(s => Animator.StringToHash(s.name) == hash);

        internal AnimatorControllerState Find(string name) => states.Find(s => s.name == name);
    }

    // A state of a controller. It is entered from any state when its trigger is set (the trigger is used up), or while
    // its bool is true from a state that no trigger entered (and left when the bool turns false); after its length in
    // seconds it goes to the state it returns to, or, returning nowhere, plays again.
    public class AnimatorControllerState
    {
        public string name;
        public string trigger;
        public string whileBool;
        public float length = 1f;
        public string returnState;
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    // An event of a state's clip: the method of that name is sent to the animator's object at that time (seconds).
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public int intParameter { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, float length, float normalizedTime)
        {
            this.shortNameHash = shortNameHash;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }

        public int shortNameHash { get; }
        // The stand-in has no layer paths: a state's full path is its name.
        public int fullPathHash => shortNameHash;
        public float length { get; }
        public float normalizedTime { get; }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash { get; }

        public bool IsUserName(string name) => Animator.StringToHash(name) == userNameHash;
    }

    public class Animator : Behaviour, IFrameStep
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
            // The controller's run on the first layer.
            internal RuntimeAnimatorController controller;
            internal AnimatorControllerState current, played;
            internal float time, eventsUpTo;
            internal readonly Dictionary<AnimatorControllerState, StateMachineBehaviour[]> behaviours =
                new Dictionary<AnimatorControllerState, StateMachineBehaviour[]>();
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

        // A hash of 0 plays the current state again; layer -1 is the first layer. A state of the controller is entered
        // on the animator's next step.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash == 0)
                return;
            AnimatorControllerState state = layer <= 0 ? runtimeAnimatorController?.Find(stateNameHash) : null;
            if (state != null)
                Current.played = state;
            else
                Current.layerStates[layer < 0 ? 0 : layer] = stateNameHash;
        }

        // As in the engine (whose animators keep no state on disable by default), a disabled animator starts again from
        // its default state with its parameters cleared.
        internal override void EnabledChanged()
        {
            if (!enabled)
                m_State = null;
        }

        public bool HasState(int layerIndex, int stateID) => layerIndex == 0 && runtimeAnimatorController?.Find(stateID) != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State s = Current;
            if (layerIndex == 0 && s.current != null)
                return Info(s.current);
            s.layerStates.TryGetValue(layerIndex, out int state);
            return new AnimatorStateInfo(state, EmptyStateLength, 0f);
        }

        AnimatorStateInfo Info(AnimatorControllerState state) =>
            new AnimatorStateInfo(StringToHash(state.name), state.length, state.length > 0f ? Current.time / state.length : 1f);

        // No transitions are run.
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => new AnimatorTransitionInfo();

        // The frame's step of the controller: the state that the parameters enter, its events and update, its end.
        void IFrameStep.Step(float deltaTime)
        {
            RuntimeAnimatorController controller = runtimeAnimatorController;
            if (controller == null || controller.states.Count == 0)
                return;
            State s = Current;
            if (s.controller != controller)
            {
                s.controller = controller;
                s.current = null;
                s.behaviours.Clear();
            }
            if (s.current == null)
                Enter(controller.Find(controller.defaultState) ?? controller.states[0]);
            AnimatorControllerState next = s.played ?? Entered(s);
            s.played = null;
            if (next != null)
                Enter(next);

            AnimatorControllerState state = s.current;
            s.time += deltaTime * speed;
            SendEvents(s, state);
            foreach (StateMachineBehaviour b in Behaviours(state))
                Run(() => b.OnStateUpdate(this, Info(state), 0));
            // An event or a behaviour that disabled the animator (a death) has cleared this run: it ends here.
            if (s == m_State && s.current == state && state.returnState != null && s.time >= state.length)
                Enter(Returned(state));
        }

        // The state that a set trigger enters, or a true bool once the current state is not one that a trigger entered
        // (such a state plays to its end), in the controller's order; else the end of a state held by a bool.
        AnimatorControllerState Entered(State s)
        {
            foreach (AnimatorControllerState state in s.controller.states)
            {
                if (state.trigger != null && s.triggers.Remove(StringToHash(state.trigger)))
                    return state;
                if (state.whileBool != null && state != s.current && s.current.trigger == null && GetBool(state.whileBool))
                    return state;
            }
            if (s.current.whileBool != null && !GetBool(s.current.whileBool))
                return Returned(s.current);
            return null;
        }

        AnimatorControllerState Returned(AnimatorControllerState state) =>
            Current.controller.Find(state.returnState ?? Current.controller.defaultState) ?? Current.controller.states[0];

        void Enter(AnimatorControllerState state)
        {
            State s = Current;
            AnimatorControllerState old = s.current;
            if (old != null)
                foreach (StateMachineBehaviour b in Behaviours(old))
                    Run(() => b.OnStateExit(this, Info(old), 0));
            s.current = state;
            s.time = 0f;
            s.eventsUpTo = -1f;
            foreach (StateMachineBehaviour b in Behaviours(state))
                Run(() => b.OnStateEnter(this, Info(state), 0));
        }

        // Sends the events whose time has passed since the last step; a state that plays again sends them again.
        void SendEvents(State s, AnimatorControllerState state)
        {
            float from = s.eventsUpTo, length = state.length > 0f ? state.length : 1f;
            s.eventsUpTo = s.time;
            float cycle = state.returnState != null ? 0f : (float)Math.Floor(Math.Max(from, 0f) / length) * length;
            for (; cycle <= s.time; cycle += length)
            {
                foreach (AnimationEvent e in state.events)
                {
                    float at = cycle + e.time;
                    if (at > from && at <= s.time && s.current == state)
                        Run(() => gameObject.SendMessage(e.functionName, e.intParameter, SendMessageOptions.RequireReceiver));
                }
                if (state.returnState != null)
                    break;
            }
        }

        // The state's behaviours, copied for this animator when it first enters the state.
        StateMachineBehaviour[] Behaviours(AnimatorControllerState state)
        {
            if (!Current.behaviours.TryGetValue(state, out StateMachineBehaviour[] copies))
                Current.behaviours[state] = copies = state.behaviours.ConvertAll(Instantiate).ToArray();
            return copies;
        }

        // As in the engine, an error in a behaviour or an event's method is logged and the animator goes on.
        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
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
