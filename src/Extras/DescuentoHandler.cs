using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DescuentoHandler : MonoBehaviour
{
    [Header("Importes")]
    [Space]
    public TMP_InputField MotivoDelDescuento_text; // Motivo del descuento
    public TMP_InputField PorcentajeDescuento_text; // Porcentaje del descuento
    [SerializeField] TMP_Text PrecioActual_Text; // Precio actual
    [SerializeField] TMP_Text ValorDescuento_Text; // Valor del descuento
    [SerializeField] TMP_Text ValorConDescuento_Text; // Valor con descuento
    public PagoHandler pos; // Referencia a PagoHandler

}
