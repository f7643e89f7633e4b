/*
 * A component that, while enabled, registers with a Vector3, bool and byte event asset and relays
 * each raise to a response set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventVectBoolByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventVectBoolByteSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public VectBoolByteEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(Vector3 vect, bool state, byte b)
    {
        Response.Invoke(vect, state, b);
    }
}

/// <summary>
/// A concrete serializable type for the Response field, taking a position, a flag and a byte.
/// </summary>
[System.Serializable]public class VectBoolByteEvent : UnityEvent<Vector3, bool, byte> { }
