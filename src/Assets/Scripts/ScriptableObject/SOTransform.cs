/*
 * An asset holding a Transform reference, so objects that share the asset can set and read it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SOTransform", menuName = "SO/Transform")]
public class SOTransform : ScriptableObject
{
    [SerializeField]
    public Transform Value;

    public Transform GetTransform()
    {
        return Value;

    }

    public void SetTransform(Transform tf) { 
    
        Value = tf;
    }

}
