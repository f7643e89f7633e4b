/*
 * Row listing one discount. Aplicar raises either the product or the service discount event with
 * the stored id, chosen by TipoProducto.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Fila_DescuentoProductoPOS : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Descuento;
    public TMP_Text Procentaje;
    public TMP_Text ValorConDescuento;
    public TMP_Text Fecha;
    /// <summary>
    /// 1 selects the product event and 2 the service event; any other value makes Aplicar do
    /// nothing.
    /// </summary>
    public int TipoProducto;

    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO AplicarDescuentoProducto;
    [SerializeField] private GameEventIntSO AplicarDescuentoServicio;
    private int idDescuento;

    public void SetId(int _id)
    {
        idDescuento = _id;
    }

    public void Aplicar()
    {
        if (TipoProducto == 1)
        {
            AplicarDescuentoProducto.Raise(idDescuento);
        }else if (TipoProducto == 2)
        {
            AplicarDescuentoServicio.Raise(idDescuento);
        }
    }

}
