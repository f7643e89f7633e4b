/*
 * A component that, while enabled, registers with a Vector3 and bool event asset and forwards each
 * raise to a response set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventVectBoolListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventVectBoolSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public VectBoolEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(Vector3 vect, bool state)
    {
        Response.Invoke(vect, state);
    }
}

/// <summary>
/// A concrete serializable type for the Response field, taking a position and a flag.
/// </summary>
[System.Serializable]public class VectBoolEvent : UnityEvent<Vector3, bool> { }
