/*
 * Keeps the registered listeners and, on Raise, passes the position and flag to each of them.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "SO/Events/EventVectBool")]
public class GameEventVectBoolSO : ScriptableObject
{
    List<GameEventVectBoolListener> listeners = new List<GameEventVectBoolListener>();

    public virtual void Raise(Vector3 vect, bool state)
    {
        // Iterates backwards, so a listener that unregisters during its call does not cause the
        // next one to be skipped.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(vect, state);
    }

    public virtual void RegisterListener(GameEventVectBoolListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventVectBoolListener listener) { listeners.Remove(listener); }
}
