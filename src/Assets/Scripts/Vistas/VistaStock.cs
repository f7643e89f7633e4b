/*
 * Drives the stock screen, which has two panels: one adds stock for a product and one edits the
 * quantity and critical level of an existing stock record. On enable, a coroutine fills the plaza,
 * sucursal and ubicación dropdowns in order and preselects the current sucursal. Each form entry
 * point loads the product or stock from DataManager into the shared fields. The matching validator
 * then builds StockIngresado from those fields and the inputs. The submit methods either pass
 * StockIngresado to ApiController or raise the collected warning through the Modal event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using ExcelDataReader;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.Events;
using System;

public class VistaStock : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    [Space]
    [Header("Modificar Stock")]
    public GameObject ModificarStockPanel;
    [SerializeField] private Campo ModificarStock_field;
    [SerializeField] private Campo ModificarStockCritico_field;
    [SerializeField] private TMP_Text Plaza;
    [SerializeField] private TMP_Text Sucursal;
    [SerializeField] private TMP_Text CondInt;
    [SerializeField] private TMP_Text Descripccion;
    /// <summary>
    /// Inputs that LimpiarFormulario clears together; which fields belong here is set in the
    /// inspector.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    [Space]
    [Header("Agregar Stock")]
    [SerializeField] private TMP_Text AgregarStockOutText;
    [SerializeField] private TMP_Text Agregar_CodInt;
    [SerializeField] private TMP_Text Agregar_Descripccion;
    [SerializeField] private TMP_Text Agregar_CodRef;
    [SerializeField] private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch UbicacionesDropdown;
    [SerializeField] private Campo AgregarStock_field;
    [SerializeField] private Campo AgregarStockCritico_field;
    public GameObject AgregarStockPanel;
    public GameEventStringSO Modal;

    /// <summary>
    /// Message built by the validators and read by the submit methods; it is reset at the start of
    /// each validation.
    /// </summary>
    private string warning;

    /// <summary>
    /// Stock loaded by the edit entry points; ValidarModificarStock copies its ids into
    /// StockIngresado, so an edit must be opened before it is saved.
    /// </summary>
    Stock StockConsultado = new Stock();
    StockViewModel StockIngresado = new StockViewModel();
    /// <summary>
    /// Product the new or edited stock belongs to, set by every form entry point.
    /// </summary>
    Producto ProductoSeleccionado = new Producto();

    void OnEnable()
    {
        // Runs as a coroutine because each dependent dropdown can only be filled after its parent
        // has options to select from.
        StartCoroutine(InitializeDropdowns());
    }

    /// <summary>
    /// The dropdowns cascade as plaza, then sucursal, then ubicación. Each populate call reads the
    /// parent's SelectedId.Value, so a parent must hold a selection before its child is filled.
    /// Each wait does not finish until the dropdown reports at least one option.
    /// </summary>
    private IEnumerator InitializeDropdowns()
    {
        // Asegúrate de que los dropdowns están configurados antes de poblarlos
        PopulateDropdownPlazas();

        // Esperar a que se inicialice el Dropdown de plazas
        yield return new WaitUntil(() => PlazasDropdown._options.Count > 0);

        // Defaults to the plaza of DataManager's current sucursal, which gives
        // PopulateDropdownSucursales a selection to read.
        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id); // Seleccionar el valor por defecto

        // Poblado y selección predeterminada del Dropdown de sucursales
        PopulateDropdownSucursales();

        // Esperar a que se inicialice el Dropdown de sucursales
        yield return new WaitUntil(() => SucursalDropdown._options.Count > 0);

        // The ubicación list is then built for this preselected sucursal.
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
        PopulateDropdownUbicaciones();

        // Listeners are attached only after the defaults are in place. From then on, user changes
        // rebuild the child lists.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        SucursalDropdown.OnValueChanged.AddListener(OnSucursalDropdownValueChanged);
    }
    /// <summary>
    /// Opens the add panel for DataManager.ProductoConsultado. It shows the product's codes and
    /// description and clears any earlier status message.
    /// </summary>
    public void FormularioAgregarStock()
    {
        AgregarStockOutText.text = "";
        ProductoSeleccionado = DataManager.Instance.ProductoConsultado;
        Agregar_CodInt.text = ProductoSeleccionado.CodigoInterno.ToString();
        Agregar_Descripccion.text = ProductoSeleccionado.DescripcionProducto;
        Agregar_CodRef.text = ProductoSeleccionado.CodigoReferencia;
        ModificarStockPanel.SetActive(false);
        AgregarStockPanel.SetActive(true);
        LimpiarFormulario();
    }
    /// <summary>
    /// Same as FormularioModificarStock except that the record is looked up with
    /// ObtenerStocksProductoPorId instead of ObtenerStockPorId.
    /// </summary>
    public void FormularioModificarStockProducto(int idStock)
    {
        StockConsultado = DataManager.Instance.ObtenerStocksProductoPorId(idStock);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(StockConsultado.IdProducto);
        ModificarStockPanel.SetActive(true);
        AgregarStockPanel.SetActive(false);
        LimpiarFormulario();
        PopulatePorductoData();

        // The inputs are filled after LimpiarFormulario, so the clear cannot wipe the loaded
        // quantities if these fields are among Campos.
        ModificarStock_field.SetInput(StockConsultado.Cantidad.ToString());
        ModificarStockCritico_field.SetInput(StockConsultado.StockCritico.ToString());
    }
    public void FormularioModificarStock(int idStock)
    {
        StockConsultado = DataManager.Instance.ObtenerStockPorId(idStock);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(StockConsultado.IdProducto);
        ModificarStockPanel.SetActive(true);
        AgregarStockPanel.SetActive(false);
        LimpiarFormulario();
        PopulatePorductoData();

        ModificarStock_field.SetInput(StockConsultado.Cantidad.ToString());
        ModificarStockCritico_field.SetInput(StockConsultado.StockCritico.ToString());
    }
    /// <summary>
    /// Plaza and sucursal names come from the stock's IdSucursal, and the code and description come
    /// from ProductoSeleccionado. The fields must therefore be set before this is called.
    /// </summary>
    private void PopulatePorductoData()
    {
        Plaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(StockConsultado.IdSucursal);
        Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(StockConsultado.IdSucursal);
        CondInt.text = ProductoSeleccionado.CodigoInterno.ToString();
        Descripccion.text = ProductoSeleccionado.DescripcionProducto;

    }
    /// <summary>
    /// Only the two quantities come from the UI. An empty input adds a comma-terminated item to
    /// warning and makes the result false, but the remaining checks still run.
    /// </summary>
    private bool ValidarModificarStock()
    {
        bool tempBool = true;
        warning = "Revisar los siguientes valores : ";
        string tempStckIngresado = ModificarStock_field.GetInput();
        string tempStckCriticoIngresado = ModificarStockCritico_field.GetInput();

        // A fresh view model on every attempt keeps values from an earlier failed attempt out of
        // this one.
        StockIngresado = new StockViewModel();
        if (tempStckIngresado != "")
        {
            StockIngresado.Cantidad = Convert.ToInt32(tempStckIngresado);
        }
        else
        {
            warning += " Debe ingresar una cantidad Stock,";
            tempBool = false;
        }
        if (tempStckCriticoIngresado != "")
        {
            StockIngresado.StockCritico = Convert.ToInt32(tempStckCriticoIngresado);
        }
        else
        {
            warning += " Debe ingresar una cantidad para Stock Crítico,";
            tempBool = false;
        }
        // The ids are copied from the loaded record, so the update targets that record no matter
        // what the add panel's dropdowns show.
        StockIngresado.Id = StockConsultado.Id;
        StockIngresado.IdSucursal = StockConsultado.IdSucursal;
        StockIngresado.IdUbicacionStock = StockConsultado.IdUbicacionStock;
        StockIngresado.IdProducto = StockConsultado.IdProducto;
        return tempBool;
    }
    /// <summary>
    /// Builds a new stock from the two quantity inputs and the sucursal and ubicación dropdowns.
    /// Each missing value appends its own item, so several problems are reported in one message.
    /// </summary>
    private bool ValidarAgregarStock()
    {
        bool tempBool = true;
        warning = "Revisar los siguientes valores : ";
        string tempStckIngresado = AgregarStock_field.GetInput();
        string tempStckCriticoIngresado = AgregarStockCritico_field.GetInput();

        StockIngresado = new StockViewModel();
        if (tempStckIngresado != "")
        {
            StockIngresado.Cantidad = Convert.ToInt32(tempStckIngresado);
        }
        else
        {
            warning += " Debe ingresar una cantidad Stock,";
            tempBool = false;
        }
        if (tempStckCriticoIngresado != "")
        {
            StockIngresado.StockCritico = Convert.ToInt32(tempStckCriticoIngresado);
        }
        else
        {
            warning += " Debe ingresar una cantidad para Stock Crítico,";
            tempBool = false;
        }
        // Both null and -1 count as no selection.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Sucursal,";
            tempBool = false;
        }
        else
        {
            StockIngresado.IdSucursal = SucursalDropdown.SelectedId.Value;
        }
        if (UbicacionesDropdown.SelectedId == null || UbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubicación,";
            tempBool = false;
        }
        else
        {
            StockIngresado.IdUbicacionStock = UbicacionesDropdown.SelectedId.Value;
        }
        if (ProductoSeleccionado == null)
        {
            warning += " Debe seleccionar un Producto al cual agregar el stock,";
            tempBool = false;
        }
        StockIngresado.IdProducto = ProductoSeleccionado.Id;
        return tempBool;
    }



    /// <summary>
    /// One option per plaza in DataManager, using the plaza's Id as the option id.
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
    /// Closes any open sucursal list before replacing its options, then fills it with the
    /// sucursales of the selected plaza.
    /// </summary>
    public void PopulateDropdownSucursales()
    {
        SucursalDropdown.CerrarDropdown();
        List<DropdownOption> sucursalOptions = new List<DropdownOption>();

        // Requires a selected plaza. The callers only call this after a plaza has been selected or
        // a non-null change has been reported.
        int plazaSeleccionada = PlazasDropdown.SelectedId.Value;

        var sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(plazaSeleccionada);

        if (sucursales == null || sucursales.Count == 0)
        {
            // This shares AgregarStockOutText with PopulateDropdownUbicaciones, so whichever runs
            // later decides the message. During initialization, the ubicación message replaces
            // this one.
            AgregarStockOutText.text = "No hay sucursales disponibles para esta plaza";
        }
        else
        {
            AgregarStockOutText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            var option = new DropdownOption(sucursal.Nombre, sucursal.id);
            sucursalOptions.Add(option);
        }

        SucursalDropdown.SetOptions(sucursalOptions);

    }

    /// <summary>
    /// Rebuilds the ubicación options for the sucursal currently selected, closing any open list
    /// first.
    /// </summary>
    public void PopulateDropdownUbicaciones()
    {
        UbicacionesDropdown.CerrarDropdown();
        List<DropdownOption> ubicacionOptions = new List<DropdownOption>();

        int sucursalSeleccionada = SucursalDropdown.SelectedId.Value;

        var ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(sucursalSeleccionada);

        if (ubicaciones == null || ubicaciones.Count == 0)
        {
            AgregarStockOutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            AgregarStockOutText.text = "";
        }

        foreach (var ubicacion in ubicaciones)
        {
            var option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            ubicacionOptions.Add(option);
        }

        UbicacionesDropdown.SetOptions(ubicacionOptions);

    }
    /// <summary>
    /// A null selection is ignored, so the sucursal list keeps its current options.
    /// </summary>
    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {

            PopulateDropdownSucursales();

        }
    }

    /// <summary>
    /// A change of sucursal rebuilds the ubicaciones. A null selection leaves them as they are.
    /// </summary>
    private void OnSucursalDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {

            PopulateDropdownUbicaciones();

        }
    }
    public void LimpiarFormulario()
    {
        foreach (var i in Campos)
        {
            i.LimpiarInput();
        }
    }
    /// <summary>
    /// Sends the new stock only when every check passes. Otherwise the collected warning is shown.
    /// </summary>
    public void AgregarStock()
    {
        if (ValidarAgregarStock())
        {
            ApiController.Instance.AgregarStock(StockIngresado);
        }
        else
        {
            // Every failing check ends its item with a comma, so the last character is swapped for
            // a period, turning "...cantidad Stock," into "...cantidad Stock.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    /// <summary>
    /// Needs StockConsultado to have been loaded by one of the edit entry points, since its ids go
    /// into the request.
    /// </summary>
    public void ModificarStock()
    {
        if (ValidarModificarStock())
        {
            ApiController.Instance.ModificarStock(StockIngresado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
