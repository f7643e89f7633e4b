/*
 * Keeps the registered listeners and, on Raise, hands one string to each of them.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "SO/Events/EventString")]
public class GameEventStringSO : ScriptableObject
{
    List<GameEventStringListener> listeners = new List<GameEventStringListener>();

    public virtual void Raise(string cad)
    {
        // Walks backwards, so a listener that unregisters itself while handling the event does not
        // make the loop skip another listener.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(cad);
    }

    public virtual void RegisterListener(GameEventStringListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventStringListener listener) { listeners.Remove(listener); }
}
