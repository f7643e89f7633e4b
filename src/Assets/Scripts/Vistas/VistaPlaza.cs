/*
 * Handles creating a plaza or renaming an existing one. Two panels under one title share a single
 * plazaIngresada model and warning text. The modify path loads the plaza by id from DataManager
 * and pre-fills its name. Both paths validate the name and then send the model to
 * ApiController.Instance.AltaOModificacionPlaza, or show the warning through Modal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class VistaPlaza : MonoBehaviour {

    [SerializeField]
    private TMP_Text Titulo;

    [Header("Campos")]
    [Space]
    [SerializeField] private Campo NombrePlazaIngresado;
    [SerializeField] private Campo NombrePlazaModificado;

    [SerializeField] private Campo[] Campos;
    
    public GameEventStringSO Modal;
    private string warning;
    private AltaOModificacionPlazaViewModel plazaIngresada = new AltaOModificacionPlazaViewModel();

    public GameObject modificarPlaza;
    public GameObject agregarPlaza;

    /// <summary>
    /// Set only by FormularioModificarPlaza, and ValidarModificarPlaza reads its Id. That form must
    /// therefore be opened before ModificarPlaza is called.
    /// </summary>
    private Plaza PlazaSelecionada;

    public void FormularioAltaPlaza()
    {
        Titulo.text = "Crear nueva Plaza";
        plazaIngresada = new AltaOModificacionPlazaViewModel();
        LimpiarFormulario();

        modificarPlaza.SetActive(false);
        agregarPlaza.SetActive(true);
        
    }

    public void FormularioModificarPlaza(int Plaza)
    {
        Titulo.text = "Modificar Nombre de Plaza";
        PlazaSelecionada = DataManager.Instance.ObtenerPlazaPorId(Plaza);

        // The form is cleared before the loaded name is written, so that name survives even if the
        // modify field is one of the Campos.
        LimpiarFormulario();
        modificarPlaza.SetActive(true);
        agregarPlaza.SetActive(false);
        NombrePlazaModificado.SetInput(PlazaSelecionada.NombrePlaza);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    public bool ValidarAltaPlaza()
    {
        bool flagCampos = true;
        plazaIngresada = new AltaOModificacionPlazaViewModel();
        warning = "Revisar los siguientes valores : ";

        string auxNombre = NombrePlazaIngresado.GetInput();
        
        plazaIngresada.Id = null;

        if (auxNombre != "")
        {
            plazaIngresada.NombrePlaza = auxNombre;
        }
        else
        {
            warning += " Nombre completo,";
            flagCampos = false;
        }

        return flagCampos;
    }

    public bool ValidarModificarPlaza()
    {
        bool flagCampos = true;
        plazaIngresada = new AltaOModificacionPlazaViewModel();
        warning = "Revisar los siguientes valores : ";

        string auxNombre = NombrePlazaModificado.GetInput();

        // Unlike the add path, which sends a null Id, this carries the existing plaza's Id through
        // the shared API call.
        plazaIngresada.Id = PlazaSelecionada.Id;

        if (auxNombre != "")
        {
            plazaIngresada.NombrePlaza = auxNombre;
        }
        else
        {
            warning += " Nombre completo,";
            flagCampos = false;
        }

        return flagCampos;
    }

    public void AgregarPlaza()
    {
        if (ValidarAltaPlaza())
        {
            ApiController.Instance.AltaOModificacionPlaza(plazaIngresada);
        }
        else
        {
            // The last character is always the comma after the failed label, so swapping it for a
            // period ends the message cleanly, for example "... Nombre completo.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public void ModificarPlaza()
    {
        if (ValidarModificarPlaza())
        {
            ApiController.Instance.AltaOModificacionPlaza(plazaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
