/*
 * UI row for one service that, on assign or state change, records its instance id in DataManager
 * and raises a game event carrying the service id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Fila_ServicioOperador : MonoBehaviour
{
    public TMP_Text Codigo;
    public TMP_Text Nombre;
    public TMP_Text NombreOperario;
    public TMP_Text TiempoEstimado;

    public OperadorServicio _operadorServicio; 
    public int idServicio;
    public int InstanciaId { get; set; }
    public TMP_Dropdown EstadoServicio;

    [SerializeField] private GameEventIntSO AsignarOperador;
    [SerializeField] private GameEventIntIntSO ActualizarEstadoOT;
    [SerializeField] public Image Background;
    public Button AsginarOperador;


    public void SetId(int _id)
    {
        idServicio = _id;
    }

    public void Asignar()
    {
        // Set before Raise so listeners reading InstanciaOperador see this row.
        DataManager.Instance.InstanciaOperador = InstanciaId;
        AsignarOperador.Raise(idServicio);
    }

    public void ActualizarEstadoServicio()
    {
        DataManager.Instance.InstanciaOperador = InstanciaId;
        // Dropdown index is zero-based, so the second option sends state 2.
        ActualizarEstadoOT.Raise(idServicio, EstadoServicio.value + 1); 
    }

    public void DesabilitarEdicion()
    {
        // Nothing here re-enables either control.
        EstadoServicio.interactable = false;
        AsginarOperador.interactable = false;
    }
}
