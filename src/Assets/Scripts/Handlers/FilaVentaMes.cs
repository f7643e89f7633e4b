/*
 * Holds the text cells and background for one date's totals per payment method plus the overall
 * total; it has no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVentaMes : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text TotalEfectivo, TotalDebito, TotalCredito, TotalTranferencias, TotalCtaCorriente, TotalCheque;
    public TMP_Text TotalGeneral;
    [SerializeField] public Image Background;
}
