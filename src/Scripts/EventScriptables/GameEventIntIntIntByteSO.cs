/*
 * Event asset that passes three ints and a byte to each registered GameEventIntIntIntByteListener.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntIntIntByte")]
public class GameEventIntIntIntByteSO : ScriptableObject
{
    List<GameEventIntIntIntByteListener> listeners = new List<GameEventIntIntIntByteListener>();

    public virtual void Raise(int num1, int num2, int num3, byte _event)
    {
        // Runs in reverse so that a listener unregistering itself from its own callback does not
        // shift an unvisited listener out of reach.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num1, num2, num3, _event);
        }
    }

    public virtual void RegisterListener(GameEventIntIntIntByteListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntIntIntByteListener listener)
    {
        listeners.Remove(listener);
    }
}
