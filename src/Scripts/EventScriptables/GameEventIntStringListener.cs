/*
 * Component that, while enabled, receives an int and a string from a GameEventIntStringSO and
 * invokes its Response UnityEvent with them unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntStringEvent : UnityEvent<int, string>
{
}

public class GameEventIntStringListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntStringSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntStringEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num, string cad)
    {
        Response.Invoke(num, cad);
    }
}
