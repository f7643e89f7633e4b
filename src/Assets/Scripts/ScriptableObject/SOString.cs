/*
 * An asset storing one private string, written with SetString and read back with GetString.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOString ",menuName = "SO/String ")]
public class SOString : ScriptableObject
{
    [SerializeField]
    private string soString;

    public void SetString(string cad) { 
        soString= cad;
    }


    public string GetString() { 
     return soString;
    }

}
