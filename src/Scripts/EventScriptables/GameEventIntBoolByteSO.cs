/*
 * Event asset that keeps its registered GameEventIntBoolByteListener components and calls each one
 * with the int, bool and byte given to Raise.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntBoolByte")]
public class GameEventIntBoolByteSO : ScriptableObject
{
    List<GameEventIntBoolByteListener> listeners = new List<GameEventIntBoolByteListener>();

    public virtual void Raise(int num,bool state,byte _event)
    {
        // Walks backwards so a listener that unregisters itself in its callback does not cause
        // another to be skipped.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num,state, _event);
        }
    }

    public virtual void RegisterListener(GameEventIntBoolByteListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntBoolByteListener listener)
    {
        listeners.Remove(listener);
    }
}
