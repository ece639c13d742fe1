using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarmeVio.Core
{
    /// <summary>
    /// Makes and destroys finite state machines.
    /// </summary>
    public interface IFsmModule
    {
        IFsm<T> CreateFsm<T>(T owner, params FsmState<T>[] states) where T : class;
        void DestroyFsm<T>(IFsm<T> fsm) where T : class;
    }

    /// <summary>
    /// The module that owns every live machine and updates each once a frame.
    /// </summary>
    public class FsmModule : IFsmModule, IModule
    {
        private readonly List<IFsmUpdate> fsms = new List<IFsmUpdate>();
        private float initProgress;

        public float InitProgress { get { return initProgress; } }
        public string ProgressDesc { get { return string.Empty; } }
        public string ModuleName { get { return "状态机模块"; } }

        [Priority(10)]
        public IEnumerator Init()
        {
            initProgress = 1;
            yield break;
        }

        public void Start()
        {
        }

        public void Update()
        {
            // A copy, so a state may create or destroy machines while they update.
            foreach (IFsmUpdate fsm in fsms.ToArray())
            {
                fsm.Update(Time.deltaTime);
            }
        }

        public void Disable()
        {
            foreach (IFsmUpdate fsm in fsms.ToArray())
            {
                fsm.Shutdown();
            }
            fsms.Clear();
        }

        public IFsm<T> CreateFsm<T>(T owner, params FsmState<T>[] states) where T : class
        {
            Fsm<T> fsm = new Fsm<T>(owner, states);
            fsms.Add(fsm);
            return fsm;
        }

        public void DestroyFsm<T>(IFsm<T> fsm) where T : class
        {
            fsm.Shutdown();
            fsms.Remove(fsm as IFsmUpdate);
        }
    }

    /// <summary>
    /// What FsmModule calls on a machine of any owner type.
    /// </summary>
    internal interface IFsmUpdate
    {
        void Update(float elapse);
        void Shutdown();
    }

    /// <summary>
    /// A finite state machine of an owner, with one state of each type.
    /// </summary>
    public interface IFsm<T> where T : class
    {
        T Owner { get; }
        FsmState<T> CurrentState { get; }
        void Start<TState>() where TState : FsmState<T>;
        void Start(Type stateType);
        TState GetState<TState>() where TState : FsmState<T>;
        FsmState<T> GetState(Type stateType);
        bool HasState<TState>() where TState : FsmState<T>;
        bool HasState(Type stateType);
        void ChangeState<TState>() where TState : FsmState<T>;
        void Update(float elapse);
        void Shutdown();
    }

    /// <summary>
    /// The machine: states keyed by their type; asking for a type it lacks throws.
    /// </summary>
    public class Fsm<T> : IFsm<T>, IFsmUpdate where T : class
    {
        private readonly Dictionary<Type, FsmState<T>> states = new Dictionary<Type, FsmState<T>>();

        public Fsm(T owner, params FsmState<T>[] states)
        {
            Owner = owner;
            foreach (FsmState<T> state in states)
            {
                // Add throws on a second state of the same type.
                this.states.Add(state.GetType(), state);
                state.OnInit(this);
            }
        }

        public T Owner { get; private set; }
        public FsmState<T> CurrentState { get; private set; }

        public void Start<TState>() where TState : FsmState<T>
        {
            Start(typeof(TState));
        }

        public void Start(Type stateType)
        {
            if (CurrentState != null)
            {
                throw new InvalidOperationException("FSM is already running.");
            }
            CurrentState = GetState(stateType);
            CurrentState.OnEnter(this);
        }

        public TState GetState<TState>() where TState : FsmState<T>
        {
            return (TState)GetState(typeof(TState));
        }

        public FsmState<T> GetState(Type stateType)
        {
            FsmState<T> state;
            if (stateType == null || !states.TryGetValue(stateType, out state))
            {
                throw new ArgumentException("No FSM state " + stateType);
            }
            return state;
        }

        public bool HasState<TState>() where TState : FsmState<T>
        {
            return HasState(typeof(TState));
        }

        public bool HasState(Type stateType)
        {
            return stateType != null && states.ContainsKey(stateType);
        }

        public void ChangeState<TState>() where TState : FsmState<T>
        {
            FsmState<T> state = GetState(typeof(TState));
            if (CurrentState == null)
            {
                throw new InvalidOperationException("FSM is not running.");
            }
            CurrentState.OnLeave(this);
            CurrentState = state;
            CurrentState.OnEnter(this);
        }

        public void Update(float elapse)
        {
            if (CurrentState != null)
            {
                CurrentState.OnUpdate(this, elapse);
            }
        }

        /// <summary>
        /// Leaves the current state and destroys every state; a second call does nothing.
        /// </summary>
        public void Shutdown()
        {
            if (CurrentState != null)
            {
                CurrentState.OnLeave(this);
                CurrentState = null;
            }
            foreach (FsmState<T> state in states.Values)
            {
                state.OnDestroy(this);
            }
            states.Clear();
        }
    }

    /// <summary>
    /// A state of a machine; subclasses override the steps they need.
    /// </summary>
    public abstract class FsmState<T> where T : class
    {
        protected internal virtual void OnInit(IFsm<T> fsm)
        {
        }

        protected internal virtual void OnEnter(IFsm<T> fsm)
        {
        }

        protected internal virtual void OnUpdate(IFsm<T> fsm, float elapse)
        {
        }

        protected internal virtual void OnLeave(IFsm<T> fsm)
        {
        }

        protected internal virtual void OnDestroy(IFsm<T> fsm)
        {
        }

        protected void ChangeState<TState>(IFsm<T> fsm) where TState : FsmState<T>
        {
            fsm.ChangeState<TState>();
        }
    }
}
