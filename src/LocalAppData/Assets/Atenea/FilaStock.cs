/*
 * Holds TMP_Text labels, a background Image and an EditButton object for other code to fill.
 * ModificarStock and HistorialStock each pass the id stored by SetId, which is 0 until it is
 * called, to Raise on their own GameEventIntSO field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaStock : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Plaza;
    public TMP_Text Sucursal;
    public TMP_Text NombreUbicacion;
    public TMP_Text CodIntProducto;
    public TMP_Text DescripcionProducto;
    public TMP_Text Cantidad;
    public TMP_Text CantidadCritica;
    public TMP_Text FechaModificacion;

    [SerializeField] public Image Background;

    [SerializeField] GameEventIntSO modificarStock;
    [SerializeField] GameEventIntSO historialStock;

    public GameObject EditButton;

    private int idStock;

    /// <summary>
    /// Only deactivates EditButton; ModificarStock itself stays callable and still raises its
    /// event.
    /// </summary>
    public void DesabiltiarEdicion()
    {
        EditButton.SetActive(false);
    }

    public void SetId(int _id)
    {
        this.idStock = _id;
    }

    public void ModificarStock()
    {
        modificarStock.Raise(this.idStock);
    }

    public void HistorialStock()
    {
        historialStock.Raise(this.idStock);
    }
}
