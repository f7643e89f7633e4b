/*
 * Component that forwards two ints and a Vector3 raised on a GameEventIntIntVectSO to its Response
 * UnityEvent, registered only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntIntVectEvent : UnityEvent<int, int, Vector3>
{
}

public class GameEventIntIntVectListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntIntVectSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public IntIntVectEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, int num2, Vector3 vect)
    {
        Response.Invoke(num1, num2, vect);
    }
}
