/*
 * Parameterless event asset that calls OnEventRaised on each registered GameEventListener when
 * Raise runs, newest registrations first.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/Event")]
public class GameEventSO : ScriptableObject
{
    private readonly List<GameEventListener> eventListeners =
        new List<GameEventListener>();

    public void Raise()
    {
        // Reverse iteration lets a listener unregister itself during its callback without another
        // listener being skipped.
        for (int i = eventListeners.Count - 1; i >= 0; i--)
        {
            eventListeners[i].OnEventRaised();
        }
    }

    public void RegisterListener(GameEventListener listener)
    {
        // Duplicate registrations are ignored, so each listener receives at most one call per
        // Raise.
        if (!eventListeners.Contains(listener))
        {
            eventListeners.Add(listener);
        }
    }

    public void UnregisterListener(GameEventListener listener)
    {
        if (eventListeners.Contains(listener))
        {
            eventListeners.Remove(listener);
        }
    }
}
