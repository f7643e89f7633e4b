/*
 * Event asset that calls every registered GameEventIntByteListener with the int and byte given to
 * Raise, last-registered first.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntByte")]
public class GameEventIntByteSO : ScriptableObject
{
    List<GameEventIntByteListener> listeners = new List<GameEventIntByteListener>();

    public virtual void Raise(int num, byte _event)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num, _event);
        }
    }

    /// <summary>
    /// Duplicates are not checked, so a listener registered twice gets two calls, and one
    /// Unregister removes only one entry.
    /// </summary>
    public virtual void RegisterListener(GameEventIntByteListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntByteListener listener)
    {
        listeners.Remove(listener);
    }
}
