/*
 * Event asset that calls each registered GameEventIntListener with the int given to Raise.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventInt")]
public class GameEventIntSO : ScriptableObject
{
    List<GameEventIntListener> listeners = new List<GameEventIntListener>();

    public virtual void Raise(int num)
    {
        // Walks backwards so self-removal inside a callback does not skip the next listener.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num);
        }
    }

    public virtual void RegisterListener(GameEventIntListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntListener listener)
    {
        listeners.Remove(listener);
    }
}
