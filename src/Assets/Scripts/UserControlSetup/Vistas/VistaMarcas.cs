/*
 * Handles adding and renaming brands through two panels in one view. OnEnable clears the inputs,
 * rebuilds the brand dropdown from DataManager.marcas and subscribes to its changes; OnDisable
 * removes that subscription. Choosing a brand copies its name into the edit field. AgregarMarca
 * and ModificarMarca each validate into a fresh view model, with a null Id for an add and the
 * selected brand's id for a rename. Both then send it through the same ApiController call or raise
 * the warning through Modal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VistaMarcas : MonoBehaviour
{   
    [SerializeField] private TMP_Text Titulo;   
    #region CamposMarca

    [Header("Campos")]
    [Space()]
    [SerializeField] private Campo NombreMarcaIngresado;
    /// <summary>
    /// Filled by OnMarcaDropdownValueChanged with the chosen brand's name, which the user then
    /// edits.
    /// </summary>
    [SerializeField] private Campo NombreMarcaModificado;
    public TMP_InputField MarcaInputField;
    [SerializeField] private Campo[] Campos;
    #endregion
    [Header("Dropdown")]
    [Space()]
    [SerializeField] private DropdownControllerWithSearch MarcaDropdown; // dropdown de GetMarca
    public GameEventStringSO Modal;
    /// <summary>
    /// Holds labels that each end in a comma; AgregarMarca and ModificarMarca replace the last
    /// comma with a period.
    /// </summary>
    string warning;
    private AltaOModificacionMarcaViewModel marcaIngresada = new AltaOModificacionMarcaViewModel();
    public GameObject PanelAgregarMarca;
    public GameObject PanelModificarMarca;
    private void OnEnable()
    {
        MarcaInputField.text = "";
        LimpiarFormulario();
        PopulateDropdownMarca();
        // Suscribir a los cambios del dropdown
        MarcaDropdown.OnValueChanged.AddListener(OnMarcaDropdownValueChanged);
    }
    /// <summary>
    /// The two panels are toggled as a pair so only one form is visible. The dropdown is closed
    /// when switching between them.
    /// </summary>
    public void FormularioAgregarMarca(){

        Titulo.text = "Agregar Marca";
        MarcaDropdown.CerrarDropdown();
        PanelModificarMarca.SetActive(false);
        PanelAgregarMarca.SetActive(true);
    }
    public void FormularioModificarMarca(){

        Titulo.text = "Modificar Marca";
        MarcaDropdown.CerrarDropdown();
        PanelModificarMarca.SetActive(true);
        PanelAgregarMarca.SetActive(false);
    }
    void OnDisable()
    {
        // Desuscribir de los cambios del dropdown
        MarcaDropdown.OnValueChanged.RemoveListener(OnMarcaDropdownValueChanged);
    }
    /// <summary>
    /// Looks up the id in DataManager.marcas. No selection or an unknown id clears the edit field,
    /// so a previous brand's name is not left behind.
    /// </summary>
    private void OnMarcaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            // Llenar el campo de texto inferior con el nombre relacionado
            Marca selectedMarca = DataManager.Instance.marcas.Find(m => m.Id == selectedId.Value);
            if (selectedMarca != null)
            {
                NombreMarcaModificado.SetInput(selectedMarca.Nombre);
            }
            else
            {
                NombreMarcaModificado.SetInput(""); 
            }
        }
        else
        {
            NombreMarcaModificado.SetInput("");
        }
    }

    /// <summary>
    /// Each brand becomes an option labelled with its name and carrying its Id, which
    /// OnMarcaDropdownValueChanged and ValidarModificarMarca read back.
    /// </summary>
    public void PopulateDropdownMarca()
    {  
        // Crear un listado sin LinQ
        var options =new List<DropdownOption>();
        foreach (var marca in DataManager.Instance.marcas)
        {
            var option = new DropdownOption(marca.Nombre, marca.Id);
            options.Add(option);
        }
        MarcaDropdown.SetOptions(options);
    }
    public void LimpiarFormulario()
    {
        foreach(Campo c in Campos)
            c.LimpiarInput();
    }
    public bool ValidarAltaMarca(){
        
        bool formularioValido = true;
        
        warning = "Revisar los siguientes valores : ";

        marcaIngresada = new AltaOModificacionMarcaViewModel();
        
         // A null Id is how the shared ApiController call receives a new brand rather than a
         // rename.
         marcaIngresada.Id = null; 

        string NombreMarca = NombreMarcaIngresado.GetInput();

        if(NombreMarca != "")
            marcaIngresada.Nombre = NombreMarca; 
        else
        {
            warning += " Nombre completo,";
            formularioValido = false;
        }

        return formularioValido;
    }

    /// <summary>
    /// Both the brand selection and the new name are checked before returning. For example, a
    /// selected brand with an empty name gives Id set, Nombre unset and a false result.
    /// </summary>
    public bool ValidarModificarMarca(){
        
        bool formularioValido = true;
        
        warning = "Revisar los siguientes valores : ";

        marcaIngresada = new AltaOModificacionMarcaViewModel();
       marcaIngresada.Id = null; 

     
          string NombreMarca = NombreMarcaModificado.GetInput();

        // Both null and -1 count as no selection here.
        if(MarcaDropdown.SelectedId == null || MarcaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Marca,";
            formularioValido = false;
        }
        else
        {
            marcaIngresada.Id = MarcaDropdown.SelectedId.Value; // aqui atribuyo el id de la marca seleccionada para modificar
        }

        if(NombreMarca != "")
            marcaIngresada.Nombre = NombreMarca; 
        else
        {
            warning += " Nombre completo,";
            formularioValido = false;
        }

        return formularioValido;
    }

    public void AgregarMarca()
    {
        if(ValidarAltaMarca())
            ApiController.Instance.AltaOModificarMarca(marcaIngresada);

        else
        {
            // This path runs only after a failed check, so the string ends with a comma that
            // becomes a period, e.g. "... Nombre completo.".
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
    public void ModificarMarca()
    {
        if(ValidarModificarMarca())
        {
            ApiController.Instance.AltaOModificarMarca(marcaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
}
