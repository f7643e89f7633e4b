/*
 * Component that, only while enabled, forwards three ints and a byte raised on a
 * GameEventIntIntIntByteSO to the Response UnityEvent wired in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntIntIntByteEvent : UnityEvent<int, int, int, byte>
{
}

public class GameEventIntIntIntByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntIntIntByteSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntIntIntByteEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, int num2, int num3, byte _event)
    {
        Response.Invoke(num1, num2,num3, _event);
    }
}
