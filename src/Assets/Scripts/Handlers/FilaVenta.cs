/*
 * Row of a sales summary with text cells for time, receipts, per-payment-method totals and grand
 * total. VerDocumento raises an int event with the stored document id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Hora;
    public TMP_Text Comprobantes;
    public TMP_Text TotalEfectivo, TotalDebito, TotalCredito, TotalTranferencias, TotalCtaCorriente, TotalCheque;
    public TMP_Text TotalGeneral;
    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO VerFactura;
    private int idDocumento;

    public void SetId(int _id)
    {
        idDocumento = _id;
    }

    public void VerDocumento()
    {
        VerFactura.Raise(idDocumento);
    }
}
