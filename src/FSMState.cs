/*
 * Base for one state of a generic state machine. Each state owns a map from transition to the ID
 * of the state it leads to, and subclasses decide in TryTransition when to fire one and in Act
 * what to do.
 */
using System;
using System.Collections.Generic;

public abstract class FSMState<StateIDEnumT, TransitionEnumT, ComponentT>
    where StateIDEnumT : Enum
    where TransitionEnumT : Enum
{
    protected Dictionary<TransitionEnumT, StateIDEnumT> m_TransitionToStateMap = new Dictionary<TransitionEnumT, StateIDEnumT>();
    protected StateIDEnumT m_State;
    public abstract void TryTransition(ComponentT component);
    public abstract void Act(ComponentT component);
    public StateIDEnumT StateID { get { return m_State; } set { m_State = value; } }
    public void AddTransition(TransitionEnumT transition, StateIDEnumT state)
    {
        m_TransitionToStateMap.Add(transition, state);
    }

    public void DeleteTransition(TransitionEnumT transition)
    {
        m_TransitionToStateMap.Remove(transition);
    }

    public StateIDEnumT GetOutputState(TransitionEnumT transition)
    {
        // Throws KeyNotFoundException for a transition that was never added.
        return m_TransitionToStateMap[transition];
    }

    public virtual void DoBeforeEntering(){ }
    public virtual void DoBeforeLeaving() { }
}
