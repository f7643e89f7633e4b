/*
 * Keeps the registered listeners and, on Raise, passes the position, flag and byte to each of them
 * in turn.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "SO/Events/EventVectBoolByte")]
public class GameEventVectBoolByteSO : ScriptableObject
{
    List<GameEventVectBoolByteListener> listeners = new List<GameEventVectBoolByteListener>();

    public virtual void Raise(Vector3 vect, bool state, byte b)
    {
        // Runs from the end, so a listener that removes itself during the call does not shift an
        // unvisited one into its slot.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(vect, state, b);
    }

    /// <summary>
    /// There is no duplicate check, so a listener added twice is called twice per raise.
    /// </summary>
    public virtual void RegisterListener(GameEventVectBoolByteListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventVectBoolByteListener listener) { listeners.Remove(listener); }
}
