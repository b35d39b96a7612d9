/*
 * Keeps states keyed by their StateID and switches the current state when a transition fires,
 * calling the old state's DoBeforeLeaving and the new one's DoBeforeEntering.
 */
using System;
using System.Collections.Generic;

public class FSMSystem<StateIDEnumT, TransitionEnumT, ComponentT>
    where StateIDEnumT : Enum
    where TransitionEnumT : Enum
{
    private Dictionary<StateIDEnumT, FSMState<StateIDEnumT, TransitionEnumT, ComponentT>> m_StateIDToStateMap;
    private FSMState<StateIDEnumT, TransitionEnumT, ComponentT> m_CurrentState;
    public FSMSystem()
    {
        m_StateIDToStateMap = new Dictionary<StateIDEnumT, FSMState<StateIDEnumT, TransitionEnumT, ComponentT>>();
    }

    /// <summary>
    /// Must be called before DoTransition; it does not call DoBeforeEntering.
    /// </summary>
    public void SetInitialState(FSMState<StateIDEnumT, TransitionEnumT, ComponentT> state)
    {
        m_CurrentState = state;
    }

    public void AddState(FSMState<StateIDEnumT, TransitionEnumT, ComponentT> state)
    {
        m_StateIDToStateMap.Add(state.StateID, state);
    }

    public void DeleteState(FSMState<StateIDEnumT, TransitionEnumT, ComponentT> state)
    {
        m_StateIDToStateMap.Remove(state.StateID);
    }
    public void DoTransition(TransitionEnumT transition)
    {
        // The lookup comes first, so an unregistered transition throws before the current state is
        // left. The target ID must have been added with AddState.
        StateIDEnumT id = m_CurrentState.GetOutputState(transition);
        m_CurrentState.DoBeforeLeaving();
        m_CurrentState = m_StateIDToStateMap[id];
        m_CurrentState.DoBeforeEntering();
    }
}
