/*
 * Manages stock locations (ubicaciones) with two panels. The add panel picks a plaza and then a
 * sucursal and takes a name. The modify panel picks any sucursal, then one of its ubicaciones, and
 * the name input is prefilled from DataManager. OnEnable fills the top-level dropdowns, empties
 * the dependent ones and attaches change listeners, and OnDisable detaches them. Both panels
 * validate into ubicacionIngresada and send it through the same ApiController call, or show the
 * gathered warning through Modal.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class VistaUbicacionStock : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    [Space]
    [Header("Agregar Ubicacion")]
    [SerializeField] private TMP_Text AgrUbi_OutText;
    [SerializeField] private Campo NombreUbicacion_field;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch PlazasDropdown;
    /// <summary>
    /// Inputs of the add panel that LimpiarFormulario clears, as set in the inspector.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    [Space]
    [Header("Modificar Ubicacion")]
    [SerializeField] private TMP_Text ModUbi_OutText;
    [SerializeField] private DropdownControllerWithSearch ModUbicacion_SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch ModUbicacionesDropdown;
    [SerializeField] private Campo ModNombreUbicacion_field;
    [Space]
    [Header("Botones")]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;

    public GameEventStringSO Modal;

    /// <summary>
    /// Ubicación loaded by ModificarUbicacion, whose name and sucursal are shown in the add panel's
    /// fields.
    /// </summary>
    UbicacionStock ubicacionSeleccionada = new UbicacionStock();
    /// <summary>
    /// Request object rebuilt by each validator and sent on success. The add path leaves Id unset,
    /// while the modify path sets it from the chosen ubicación.
    /// </summary>
    UbicacionStockViewModel ubicacionIngresada = new UbicacionStockViewModel();
    private string warning;

    public GameObject PanelModificarUbiacionStock;
    public GameObject PanelAgregarUbicacionStock;
    /// <summary>
    /// Switches to the add panel, clears its inputs and shows the create button.
    /// </summary>
    public void FormularioAgregarUbicacion()
    {
        Titulo.text = "Agregar Ubicacion de Stock";
        PanelModificarUbiacionStock.SetActive(false);
        PanelAgregarUbicacionStock.SetActive(true);
        LimpiarFormulario();
        BotonAlta.SetActive(true);
    }
    /// <summary>
    /// Switches panels without clearing anything, so the modify inputs keep their last values.
    /// </summary>
    public void FormularioModificarUbicacion()
    {
        Titulo.text = "Modificar nombre de Ubicacion de Stock";
        PanelModificarUbiacionStock.SetActive(true);
        PanelAgregarUbicacionStock.SetActive(false);
    }
    /// <summary>
    /// The sucursal and ubicación dropdowns start empty until their parent selection changes. The
    /// modify panel's sucursal list is filled up front because it does not depend on a plaza.
    /// </summary>
    void OnEnable()
    {
        PopulateDropdownPlazas();
        PopulateDropdownModUbiSucursales();
        SucursalDropdown.InitializeWithNoOptions();
        ModUbicacionesDropdown.InitializeWithNoOptions();
        // These three listeners are removed again in OnDisable, so enabling the object repeatedly
        // does not register duplicates.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        ModUbicacion_SucursalDropdown.OnValueChanged.AddListener(OnSucursalDropdownValueChanged);
        ModUbicacionesDropdown.OnValueChanged.AddListener(OnModificarUbicacionDropdownValueChanged);
    }
    void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
        ModUbicacion_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalDropdownValueChanged);
        ModUbicacionesDropdown.OnValueChanged.RemoveListener(OnModificarUbicacionDropdownValueChanged);
    }

    public void LimpiarFormulario()
    {
        foreach (var i in Campos)
        {
            i.LimpiarInput();
        }
    }
    /// <summary>
    /// Loads an ubicación into the add panel's fields and shows only the save button, so the same
    /// form serves for editing.
    /// </summary>
    public void ModificarUbicacion(int _id)
    {
        Titulo.text = "Modificar Ubicacion Stock";
        ubicacionSeleccionada = DataManager.Instance.ObtenerUbicacionStockPorId(_id);
        CargarDatosUbicacionStock();
        DesactivarBotones();
        BotonGuardar.SetActive(true);
    }

    /// <summary>
    /// The plaza is found through the ubicación's sucursal, because the ubicación only carries
    /// IdSucursal.
    /// </summary>
    public void CargarDatosUbicacionStock()
    {
        NombreUbicacion_field.SetInput(ubicacionSeleccionada.NombreUbicacion);

        PlazasDropdown.SelectById(DataManager.Instance.ObtenerSucursalPorId(ubicacionSeleccionada.IdSucursal).Plaza.Id);

        SucursalDropdown.SelectById(ubicacionSeleccionada.IdSucursal);

    }

    /// <summary>
    /// Builds one option per plaza in DataManager, using the plaza Id as the option id.
    /// </summary>
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> plazaOptions = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            var option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            plazaOptions.Add(option);
        }

        PlazasDropdown.SetOptions(plazaOptions);
    }
    /// <summary>
    /// Fills the add panel's sucursal list for the selected plaza. It is called only from the plaza
    /// listener, and only with a non-null selection.
    /// </summary>
    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> sucursalOptions = new List<DropdownOption>();

        int plazaSeleccionada = PlazasDropdown.SelectedId.Value;

        var sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(plazaSeleccionada);

        if (sucursales == null || sucursales.Count <= 0)
        {
            AgrUbi_OutText.text = "No hay sucursales disponibles";
        }
        else
        {
            AgrUbi_OutText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            var option = new DropdownOption(sucursal.Nombre, sucursal.id);
            sucursalOptions.Add(option);
        }

        SucursalDropdown.SetOptions(sucursalOptions);
    }
    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {

            PopulateDropdownSucursales();

        }
    }
    /// <summary>
    /// Checks the modify panel. A missing sucursal or ubicación returns at once, so the message
    /// names only that problem and the name is not checked.
    /// </summary>
    public bool ValidarFormularioModificarUbicacionStock()
    {
        bool tempBool = true;
        ubicacionIngresada = new UbicacionStockViewModel();
        warning = "Revisar los siguientes valores : ";
        // Obtener el ID seleccionado de la ubicación
        if (ModUbicacion_SucursalDropdown.SelectedId == null || ModUbicacion_SucursalDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Sucursal,";
            tempBool = false;
            return tempBool;
        }
        else
        {
            ubicacionIngresada.IdSucursal = ModUbicacion_SucursalDropdown.SelectedId.Value;
            // Buscar la ubicación correspondiente en la lista
            if (ModUbicacionesDropdown.SelectedId == null || ModUbicacionesDropdown.SelectedId == -1)
            {
                warning += " Debe seleccionar Ubicacion a modificar,";
                tempBool = false;
                return tempBool;
            }

            // The ubicación is looked up again by the selected id. Its Id, not the dropdown value,
            // goes into the request.
            var ubi = DataManager.Instance.ObtenerUbicacionStockPorId(ModUbicacionesDropdown.SelectedId.Value);

            if (ubi != null)
            {
                ubicacionIngresada.Id = ubi.Id;

            }
            else
            {
                // When the lookup finds nothing, validation keeps going so that a missing name is
                // reported in the same message.
                warning += " Debe seleccionar la ubicacion a modificar,";
                tempBool = false;
            }
        }
        // Recuperar los valores del UI y asignarlos al objeto ubicacionIngresada

        string ubiNom = ModNombreUbicacion_field.GetInput();

        // Validar y asignar el nombre de la ubicación
        if (string.IsNullOrWhiteSpace(ubiNom))
        {
            warning += " Debe ingresar un Nombre para la ubicacion,";
            tempBool = false;
        }
        else
        {
            ubicacionIngresada.NombreUbicacion = ubiNom;
        }

        return tempBool;
    }
    /// <summary>
    /// Checks the add panel. The name and the sucursal are checked independently, so both problems
    /// can be reported together.
    /// </summary>
    public bool ValidarFormularioUbicacionStock()
    {
        bool tempBool = true;
        ubicacionIngresada = new UbicacionStockViewModel();
        warning = "Revisar los siguientes valores : ";
        // Recuperar los valores del UI y asignarlos al objeto ubicacionIngresada

        string ubiNom = NombreUbicacion_field.GetInput();

        // Validar y asignar el nombre de la ubicación
        if (string.IsNullOrWhiteSpace(ubiNom))
        {
            warning += " Debe ingresar un Nombre para la ubicacion,";
            tempBool = false;
        }
        else
        {
            ubicacionIngresada.NombreUbicacion = ubiNom;
        }
        // Both null and -1 mean no sucursal is chosen.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Sucursal,";
            tempBool = false;
        }
        else
        {
            ubicacionIngresada.IdSucursal = SucursalDropdown.SelectedId.Value;
        }

        return tempBool;
    }

    /// <summary>
    /// Hides every button listed in Botones. The caller then shows the one it needs.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (var i in Botones)
        {
            i.SetActive(false);
        }
    }

    /// <summary>
    /// The modify panel lists every sucursal DataManager holds, without filtering by plaza.
    /// </summary>
    public void PopulateDropdownModUbiSucursales()
    {
        List<DropdownOption> sucursalOptions = new List<DropdownOption>();

        var sucursales = DataManager.Instance.sucursales;

        if (sucursales == null || sucursales.Count == 0)
        {
            ModUbi_OutText.text = "No hay sucursales disponibles";
        }
        else
        {
            ModUbi_OutText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            var option = new DropdownOption(sucursal.Nombre, sucursal.id);
            sucursalOptions.Add(option);
        }

        ModUbicacion_SucursalDropdown.SetOptions(sucursalOptions);
    }
    /// <summary>
    /// The selected id itself is not passed on. PopulateDropdownUbicaciones reads it back from the
    /// dropdown.
    /// </summary>
    private void OnSucursalDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            PopulateDropdownUbicaciones();
        }
    }
    public void PopulateDropdownUbicaciones()
    {
        List<DropdownOption> ubicacionOptions = new List<DropdownOption>();

        // This is reached only through the sucursal listener after a non-null selection, so a
        // value is present.
        int sucursalSeleccionada = ModUbicacion_SucursalDropdown.SelectedId.Value;

        var ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(sucursalSeleccionada);

        if (ubicaciones == null || ubicaciones.Count == 0)
        {
            ModUbi_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            ModUbi_OutText.text = "";
        }
        foreach (var ubicacion in ubicaciones)
        {
            var option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            ubicacionOptions.Add(option);
        }

        ModUbicacionesDropdown.SetOptions(ubicacionOptions);
    }
    /// <summary>
    /// Prefills the name input with the chosen ubicación's current name. It empties the input when
    /// the selection is cleared or the id is not in DataManager.ubicaciones.
    /// </summary>
    private void OnModificarUbicacionDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            // The search uses the dropdown's SelectedId rather than the parameter, comparing each
            // int Id with that nullable value.
            var ubi = DataManager.Instance.ubicaciones.Find(u => u.Id == ModUbicacionesDropdown.SelectedId);
            if (ubi != null)
            {
                ModNombreUbicacion_field.SetInput(ubi.NombreUbicacion);
            }
            else
            {
                ModNombreUbicacion_field.SetInput("");
            }
        }
        else
        {
            ModNombreUbicacion_field.SetInput("");
        }
    }

    /// <summary>
    /// Creates a new ubicación from the add panel when validation passes.
    /// </summary>
    public void AltaUbicacionStock()
    {

        if (ValidarFormularioUbicacionStock())
        {
            ApiController.Instance.AltaOModificarUbicacionStock(ubicacionIngresada);

        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }
    /// <summary>
    /// Sends the modify panel's data through the same API call as the add path. Here
    /// ubicacionIngresada carries the Id of the chosen ubicación.
    /// </summary>
    public void ModificarUbicacionStock()
    {

        if (ValidarFormularioModificarUbicacionStock())
        {
            ApiController.Instance.AltaOModificarUbicacionStock(ubicacionIngresada);

        }
        else
        {
            // Every failing check ends with a comma, so the last character becomes a period before
            // the message is raised.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }
}
