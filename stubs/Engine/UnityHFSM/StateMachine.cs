// Stand-in for UnityHFSM's state machine (UnityHFSM): named states with logic, transitions checked in order. Written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityHFSM
{
    public class State<TStateId>
    {
        readonly Action<State<TStateId>> onLogic;

        public State(TStateId name, Action<State<TStateId>> onLogic = null)
        {
            this.name = name;
            this.onLogic = onLogic;
        }

        public TStateId name { get; }

        public void OnLogic()
        {
            onLogic?.Invoke(this);
        }
    }

    public class Transition<TStateId>
    {
        readonly Func<Transition<TStateId>, bool> condition;

        public Transition(TStateId from, TStateId to, Func<Transition<TStateId>, bool> condition = null)
        {
            this.from = from;
            this.to = to;
            this.condition = condition;
        }

        public TStateId from { get; }
        public TStateId to { get; }

        public bool ShouldTransition()
        {
            return condition == null || condition(this);
        }
    }

    public class StateMachine<TStateId>
    {
        readonly Dictionary<TStateId, State<TStateId>> states = new Dictionary<TStateId, State<TStateId>>();
        readonly List<Transition<TStateId>> transitions = new List<Transition<TStateId>>();
        TStateId startState;
        bool hasStartState;

        public State<TStateId> ActiveState { get; private set; }

        public TStateId ActiveStateName
        {
            get { return ActiveState == null ? default : ActiveState.name; }
        }

        public void AddState(TStateId name, Action<State<TStateId>> onLogic = null)
        {
            states[name] = new State<TStateId>(name, onLogic);
            if (!hasStartState)
            {
                SetStartState(name);
            }
        }

        public void AddTransition(TStateId from, TStateId to, Func<Transition<TStateId>, bool> condition = null)
        {
            transitions.Add(new Transition<TStateId>(from, to, condition));
        }

        public void SetStartState(TStateId name)
        {
            startState = name;
            hasStartState = true;
        }

        public void Init()
        {
            if (!hasStartState)
            {
                throw new InvalidOperationException("The state machine has no states: add one before Init().");
            }
            ActiveState = Find(startState);
        }

        // Takes the first transition out of the active state whose condition holds, then runs the active state's logic.
        public void OnLogic()
        {
            if (ActiveState == null)
            {
                throw new InvalidOperationException("The state machine is not initialised: call Init() before OnLogic().");
            }
            foreach (Transition<TStateId> transition in transitions)
            {
                if (EqualityComparer<TStateId>.Default.Equals(transition.from, ActiveState.name) && transition.ShouldTransition())
                {
                    // This stub swaps the active state here, and sets it in Init, without any
                    // enter or exit callbacks. UnityHFSM runs those callbacks on each state change
                    // and on Init.
                    ActiveState = Find(transition.to);
                    break;
                }
            }
            ActiveState.OnLogic();
        }

        State<TStateId> Find(TStateId name)
        {
            if (name == null || !states.TryGetValue(name, out State<TStateId> state))
            {
                throw new InvalidOperationException($"The state machine has no state named '{name}'.");
            }
            return state;
        }
    }

    public class StateMachine : StateMachine<string>
    {
    }
}
