/*
 * A component that, while enabled, subscribes to a string event asset and passes each raised
 * string on to a response set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventStringListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventStringSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public StringEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(string cad)
    {
        Response.Invoke(cad);
    }
}
