/*
 * Component that subscribes to a GameEventIntIntSO while enabled and hands each pair of ints
 * raised on it to its Response UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntIntEvent : UnityEvent<int, int>
{
}

public class GameEventIntIntListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntIntSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntIntEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, int num2)
    {
        Response.Invoke(num1, num2);
    }
}
