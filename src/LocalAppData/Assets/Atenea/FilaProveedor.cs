/*
 * Holds TMP_Text labels and a background Image; ModificarProveedor passes the id given to SetId,
 * kept in idProducto, to a GameEventIntSO's Raise, or 0 if SetId never ran.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProveedor : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdProveedor;
    public TMP_Text Rut;
    public TMP_Text Nombre;
    public TMP_Text CantidadProductos;
    public TMP_Text Estado;

    [SerializeField] public Image Background;

    [SerializeField] private GameEventIntSO modificarProveedor;

    private int idProducto;

    public void SetId(int _id)
    {
        this.idProducto = _id;
    }

    public void ModificarProveedor()
    {
        modificarProveedor.Raise(this.idProducto);
    }
}
