/*
 * Event asset that calls every registered GameEventIntIntListener with the two ints given to
 * Raise.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntInt")]
public class GameEventIntIntSO : ScriptableObject
{
    List<GameEventIntIntListener> listeners = new List<GameEventIntIntListener>();

    public virtual void Raise(int num1, int num2)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num1, num2);
        }
    }

    /// <summary>
    /// Adds without a duplicate check, so repeated registration means repeated calls per Raise.
    /// </summary>
    public virtual void RegisterListener(GameEventIntIntListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntIntListener listener)
    {
        listeners.Remove(listener);
    }
}
