/*
 * A finite-state machine keyed by T, whose states are components added to a GameObject. Only the
 * current state is enabled. AddState registers each new state in a disabled state. ChangeState
 * exits and disables the old state, records it as previous, then enables the new one and calls
 * Enter with the given parameters.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSMSystem <T> {
    private FSMState<T> _currentState;
	private FSMState<T> _previousState;
    private Dictionary<T, FSMState<T>> _stateList = new Dictionary<T, FSMState<T>>();

	
	public FSMSystem(){}

    public void ReStateOnInited()
    {
        foreach(var temp in _stateList)
        {
            temp.Value.OnInited();
        }
    }

    public T GetCurrentStateID()
    {
        // Throws NullReferenceException until ChangeState has run at least once.
        return _currentState.Id;
    }

    public FSMState<T> GetState(T id)
    {
        if (_stateList.ContainsKey(id))
        {
            return _stateList[id];
        }
        return null;
    }

    public FSMState<T> GetCurrentState()
    {
        return _currentState;
    }

    public T GetPreviousStateID()
    {
        // Right after the first ChangeState the previous state is still null, so this needs at
        // least two changes.
        return _previousState.Id;
    }

    public FSMState<T> GetPreviousState()
    {
        return _previousState;
    }

    // Different Types of Fsms : Edit by need
    // Below : Example for 1 object that inherits MonoBehavior
    public State AddState<State>(GameObject gameObj, T id) where State : FSMState<T>{
        if (_stateList.ContainsKey (id)) {
			Debug.LogError ("FSM ERROR: Impossible to add state '" + id +
			               "' because state has already been added");
            return null;
        }

        if (gameObj == null)
        {
            Debug.LogError("FSM ERROR: gameObj null reference is not allowed");
            return null;
        }

        State s = null;
        if (gameObj)
        {
            s = gameObj.AddComponent<State>();
        }
        if (s == null)
        {
            Debug.LogError("FSM ERROR: state null reference is not allowed");
            return null;
        }

        _stateList.Add(id, s);
        s.Init(this, id);
        // Starting disabled means no state runs until ChangeState enables it.
        s.enabled = false;

        return s;
    }

    public void RemoveState (T Id){
        if (!_stateList.ContainsKey (Id)) {
			Debug.LogError ("FSM ERROR: Impossible to delete state '" + Id + "'. It was not on the list of stateList");
			return;
		}
		FSMState<T> state = _stateList[Id];
		if (state == _currentState) {
			// Only the current state gets Exit; any other state is removed without it.
			state.Exit();
		}
		_stateList.Remove(Id);
		GameObject.Destroy(state);
	}

    public void RemoveAllState()
    {
        foreach(var item in _stateList)
        {
            if (item.Value == _currentState)
            {
                item.Value.Exit();
            }
            GameObject.Destroy(item.Value);
        }

        // Clearing the dictionary and resetting both current and previous leaves the machine
        // empty, as if newly constructed.
        _stateList.Clear();

        this._currentState = null;
        this._previousState = null;
    }

    /// <summary>true라면 현재 State와 ID가 겹쳐도 State를 변환한다.</summary>
    public void ChangeState (T id, bool isOverlap = true, params object[] parameters)
    {
		if (!_stateList.ContainsKey (id)) {
            Debug.LogError ("FSM ERROR: Impossible to add transition state '" + id +
			               "'. It was not on the list of stateList");
			return;
		}
		// With isOverlap false, changing to the current id does nothing. With true, the state
		// exits and re-enters.
		if (!isOverlap && _currentState != null) {
			if (_currentState.Id.Equals(id)){
				return;
			}
		}
		// Exit runs before the old state is disabled and before the new state's Enter, so the two
		// states never overlap.
		if (_currentState != null) {
			_currentState.Exit();
			_currentState.enabled = false;
		}
		_previousState = _currentState;
		_currentState = _stateList[id];
		_currentState.enabled = true;
		_currentState.Enter(parameters);
    }
}
