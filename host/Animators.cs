// The animator controllers of the prefabs, as the engine stand-in's RuntimeAnimatorController describes one: the states
// that the code's triggers and bools enter, plain lengths in seconds (there is no art), the state machine behaviours
// that the designers put on them and the animation events that the code names.
using System;
using UnityEngine;

namespace Host
{
    public static class Animators
    {
        // The characters' controller, on the Animator of the model, whose AnimationHealper hears the events. Attacks open
        // and close the hand's hit trigger (slot 0) and end with AttackStateAnimation; throws release the item midway;
        // the flare gun shoots; dying lies the player down; lying down (at the start, after a respawn) stands it up at
        // the end. The bools hold their states while they are true.
        public static void Character(GameObject character)
        {
            var controller = new RuntimeAnimatorController { name = "Character", defaultState = "Idle" };
            State(controller, "Idle", 1f);
            State(controller, "Death", 1f, whileBool: "Death");
            State(controller, "NearDeath", 1f, whileBool: "NearDeath");
            State(controller, "InBuilding", 1f, whileBool: "InBuilding");
            State(controller, "InventoryMode", 1f, whileBool: "InventoryMode");
            State(controller, "Charge", 1f, whileBool: "Charge");
            Events(State(controller, "Attack", 0.8f, "Attack", Behaviour<AttackStateAnimation>()),
                (0.3f, "EnableCollider", 0), (0.5f, "DisableCollider", 0));
            Events(State(controller, "StrongAttack", 1f, "StrongAttack", Behaviour<AttackStateAnimation>()),
                (0.4f, "EnableColliderStrong", 0), (0.6f, "DisableCollider", 0));
            Events(State(controller, "Throw", 0.8f, "Throw"), (0.4f, "ThrowItem", 0));
            Events(State(controller, "ThrowWeapon", 1f, "ThrowWeapon"), (0.4f, "ThrowItemStrong", 0), (0.9f, "ThrowEnd", 0));
            Events(State(controller, "FlareGun", 1f, "FlareGun"), (0.5f, "Shoot", 0));
            Events(State(controller, "Die", 1.5f, "Die"), (1.4f, "OnLie", 0));
            Events(State(controller, "Lie", 2f, "Lie"), (2f, "OnRisen", 0));
            foreach (string action in new[] { "Stun", "Take", "Eat", "BuildAction", "Cancel", "MedicalBed", "MedicalBedOver", "Turret", "TurretOff" })
                State(controller, action, 1f, action);
            character.GetComponentInChildren<Animator>(true).runtimeAnimatorController = controller;
        }

        // A state of the controller: entered by its trigger (and back to the default state at its end) or held while its
        // bool is true; with neither it plays again until another state is entered.
        public static AnimatorControllerState State(RuntimeAnimatorController controller, string name, float length,
            string trigger = null, StateMachineBehaviour behaviour = null, string whileBool = null)
        {
            var state = new AnimatorControllerState { name = name, length = length, trigger = trigger, whileBool = whileBool };
            if (trigger != null || whileBool != null)
                state.returnState = controller.defaultState;
            if (behaviour != null)
                state.behaviours.Add(behaviour);
            controller.states.Add(state);
            return state;
        }

        // A behaviour as the designer set it on a state; each animator gets its own copy.
        public static T Behaviour<T>(Action<T> set = null) where T : StateMachineBehaviour
        {
            var behaviour = (T)ScriptableObject.CreateInstance(typeof(T));
            set?.Invoke(behaviour);
            return behaviour;
        }

        // The events of the state's clip: time in seconds, the method sent to the animator's object, its int argument.
        public static void Events(AnimatorControllerState state, params (float time, string function, int argument)[] events)
        {
            foreach (var e in events)
                state.events.Add(new AnimationEvent { time = e.time, functionName = e.function, intParameter = e.argument });
        }
    }
}
