/*
 * MonoBehaviour holding TMP_Text labels and a background Image for other code to fill, with three
 * parameterless methods that each hand the same stored idProducto to Raise on a different
 * serialized GameEventIntSO. Call SetId before them, or they pass 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProductoProveedor : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodRef;
    public TMP_Text DescripcionFactura;

    [SerializeField] private GameEventIntSO quitarProductoProveedor;
    [SerializeField] private GameEventIntSO verProducto;
    [SerializeField] private GameEventIntSO agregarProductoProveedor;

    [SerializeField] public Image Background;

    private int idProducto;

    public void SetId(int _id)
    {
        this.idProducto = _id;
    }

    public void VerProducto()
    {
        verProducto.Raise(this.idProducto);
    }

    public void QuitarProducto()
    {
        quitarProductoProveedor.Raise(this.idProducto);
    }

    public void AgregarProducto()
    {
        agregarProductoProveedor.Raise(this.idProducto);
    }
}
