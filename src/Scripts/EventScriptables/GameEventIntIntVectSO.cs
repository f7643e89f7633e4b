/*
 * Event asset that passes two ints and a Vector3 to every registered GameEventIntIntVectListener.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "SO/Events/EventIntIntVect")]
public class GameEventIntIntVectSO : ScriptableObject
{
    List<GameEventIntIntVectListener> listeners = new List<GameEventIntIntVectListener>();

    public virtual void Raise(int num1, int num2, Vector3 vect)
    {
        // Reverse order lets a listener unregister itself during its callback without any other
        // listener being skipped.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(num1, num2, vect);
        }
    }

    public virtual void RegisterListener(GameEventIntIntVectListener listener)
    {
        listeners.Add(listener);
    }

    public virtual void UnregisterListener(GameEventIntIntVectListener listener)
    {
        listeners.Remove(listener);
    }
}
