/*
 * Event asset that calls every registered GameEventIntStringListener with the int and string given
 * to Raise.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntString")]
public class GameEventIntStringSO : ScriptableObject
{
    List<GameEventIntStringListener> listeners = new List<GameEventIntStringListener>();

    public virtual void Raise(int num, string cad)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num, cad);
        }
    }

    public virtual void RegisterListener(GameEventIntStringListener listener)
    {
        // No duplicate check here, so a listener added twice is called twice and needs two
        // removals.
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntStringListener listener)
    {
        listeners.Remove(listener);
    }
}
