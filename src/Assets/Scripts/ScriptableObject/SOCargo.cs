/*
 * An asset holding one string, Cargo, shared by whatever references it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SOCargo", menuName = "SO/SOCargo")]
public class SOCargo : ScriptableObject
{
    [SerializeField]
    public string Cargo;
}
