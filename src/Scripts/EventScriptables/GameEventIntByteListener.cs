/*
 * Component that registers with a GameEventIntByteSO in OnEnable and unregisters in OnDisable,
 * passing each raised int and byte to its Inspector-configured Response.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntByteEvent : UnityEvent<int, byte>
{
}

public class GameEventIntByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntByteSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntByteEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, byte _event)
    {
        Response.Invoke(num1, _event);
    }
}
