/*
 * Component that registers with a GameEventIntSO while enabled and relays each raised int to the
 * Response UnityEvent set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntEvent : UnityEvent<int>
{
}

public class GameEventIntListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num)
    {
        Response.Invoke(num);
    }
}
