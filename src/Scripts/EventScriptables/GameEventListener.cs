/*
 * Keeps this component registered with a GameEventSO while it is enabled; OnEventRaised runs the
 * Response actions set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class GameEventListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public UnityEvent Response;

    /// <summary>
    /// Event must be assigned before enabling, or this call throws a NullReferenceException.
    /// </summary>
    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised()
    {
        Response.Invoke();
    }
}
