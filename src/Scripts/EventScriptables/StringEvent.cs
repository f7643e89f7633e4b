/*
 * Non-generic UnityEvent subclass carrying a string, so Unity can serialize it.
 */
using UnityEngine.Events;

[System.Serializable]
public class StringEvent : UnityEvent<string>
{
}
