/*
 * Logs a warning each time the object this component sits on becomes enabled.
 */
using UnityEngine;

public class EnablerChecker : MonoBehaviour
{
    void OnEnable()
    {
        Debug.LogWarning("AM ENABLE!");
    }
}
