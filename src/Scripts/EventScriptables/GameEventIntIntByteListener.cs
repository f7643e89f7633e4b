/*
 * Component that receives two ints and a byte from a GameEventIntIntByteSO while it is enabled and
 * forwards them unchanged to its Response UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntIntByteEvent : UnityEvent<int, int, byte>
{
}

public class GameEventIntIntByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntIntByteSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntIntByteEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, int num2, byte _event)
    {
        Response.Invoke(num1, num2, _event);
    }
}
