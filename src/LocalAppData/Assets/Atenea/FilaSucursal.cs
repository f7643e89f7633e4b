/*
 * Holds TMP_Text labels and a background Image; ModificarSucursal sends the id stored by SetId, or
 * 0 if it was never set, to a GameEventIntSO's Raise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaSucursal : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdSucursal;
    public TMP_Text Nombre;
    public TMP_Text Telefono;
    public TMP_Text Email;
    public TMP_Text Plaza;

    [SerializeField] public Image Background;

    [SerializeField] GameEventIntSO modificarSucursal;

    private int id;

    public void SetId(int _id)
    {
        this.id = _id;
    }

    public void ModificarSucursal()
    {
        modificarSucursal.Raise(this.id);
    }
}
