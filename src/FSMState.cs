/*
 * Base Unity component for one state of a generic state machine, holding its id and owning machine
 * and offering virtual hooks for entering, exiting, events and ticks.
 */
using UnityEngine;

public class FSMState<T> : MonoBehaviour, ObserverSystem.Listener
{

    protected T _id;
    public T Id { get { return _id; } }


    FSMSystem<T> _fsm;
    protected FSMSystem<T> pFsm { get { return _fsm; } }

    public void Init(FSMSystem<T> fsm, T ID)
    {
        _fsm = fsm;
        _id = ID;

        // Runs after both fields are set, so overrides can read Id and pFsm.
        OnInited();
    }

    public virtual void OnInited()
    {

    }

    #region ObserverSystem.Listener
    public virtual void Enter(params object[] parameters)
    {
    }
    public virtual void Exit()
    {
        // Overrides that skip base.Exit leave coroutines running and the listener registered.
        StopAllCoroutines();
        ObserverSystem.Handler.RemoveListner(this);
    }
    public virtual void OnEvent(ObserverSystem.Msg.Base msg)
    {
    }
    #endregion


    public virtual void Tick()
    {
    }

    public virtual void LateTick()
    {

    }
}
