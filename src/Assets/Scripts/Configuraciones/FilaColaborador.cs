/*
 * A list row for one collaborator: its text fields are filled from outside, SetId stores an id,
 * and the two button handlers each raise their own int event with that same id so listeners know
 * which row was chosen.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaColaborador : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdColaborador;
    public TMP_Text Nombre;
    public TMP_Text Rut;
    public TMP_Text Cargo;
    public TMP_Text Sucursal;
    public TMP_Text Email;
    public TMP_Text Estado;
    public TMP_Text Telefono;
    
    [SerializeField]
    public Image Background;
    [SerializeField]
    private GameEventIntSO modificarColaborador;
    [SerializeField]
    private GameEventIntSO VerServicosRealizados;
    /// <summary>
    /// This stays 0 until SetId runs, so both events would then carry 0.
    /// </summary>
    private int idColaborador;

    public void SetId(int _id)
    {
        idColaborador = _id;
    }

    public void ModificarColaborador()
    {
        modificarColaborador.Raise(idColaborador);
    }

    public void VerServicos()
    {
        VerServicosRealizados.Raise(idColaborador);
    }
}
