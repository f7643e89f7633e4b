/*
 * Event asset that calls every registered GameEventIntIntByteListener with two ints and a byte.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntIntByte")]
public class GameEventIntIntByteSO : ScriptableObject
{
    List<GameEventIntIntByteListener> listeners = new List<GameEventIntIntByteListener>();

    public virtual void Raise(int num1, int num2, byte _event)
    {
        // Iterating from the end keeps the loop valid if a listener removes itself during the
        // call.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num1, num2, _event);
        }
    }

    public virtual void RegisterListener(GameEventIntIntByteListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntIntByteListener listener)
    {
        listeners.Remove(listener);
    }
}
