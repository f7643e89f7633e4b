/*
 * An asset holding a single bool that any object referencing it can set and read.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "SOBool", menuName = "SO/Bool")]
public class SOBool : ScriptableObject
{
    [SerializeField]
    public bool Value;

    public void SetBool(bool _bool)
    {
        Value = _bool;
    }

    public bool GetState()
    {
        return Value ;
    }

   
}
