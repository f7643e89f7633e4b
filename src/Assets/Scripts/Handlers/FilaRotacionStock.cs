/*
 * Row of a stock movement history. VerDocumento raises an int event with the stored document id,
 * and DesabiltiarBotonDeBusqueda makes the Ver button non-interactive so it can no longer trigger
 * it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaRotacionStock : MonoBehaviour
{
    public TMP_Text Numero, Ubicacion, CantidadAntetior, CantidadModificada, CantidadTotal, Operacion, Fecha, TipoDocumento, NumeroDocumento;
    public Button Ver;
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
    public void DesabiltiarBotonDeBusqueda()
    {
        Ver.interactable = false;
    }
}
