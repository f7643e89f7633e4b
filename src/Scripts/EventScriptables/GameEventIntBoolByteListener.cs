/*
 * Scene component that subscribes to a GameEventIntBoolByteSO while enabled and passes each raised
 * int, bool and byte to the UnityEvent response set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntBoolByteEvent : UnityEvent<int, bool, byte>
{
}

public class GameEventIntBoolByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntBoolByteSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntBoolByteEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, bool state, byte _event)
    {
        Response.Invoke(num1, state, _event);
    }
}
