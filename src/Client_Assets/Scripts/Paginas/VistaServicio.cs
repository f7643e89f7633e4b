/*
 * Drives a form for creating or editing a service and lists the active discounts of the service
 * being edited. OnEnable fills the category, plaza and branch dropdowns from DataManager and
 * preselects the current branch; choosing a plaza refills the branch dropdown.
 * FormularioAltaServicio and FormularioModificarServicio switch the panels and buttons between the
 * two modes, and the edit mode also loads the stored service into the fields and asks
 * ApiController for its discounts. On save, the Validar methods read the fields into
 * ServicioIngresado and build a comma-separated warning; the result goes to ApiController on
 * success or to the Modal event on failure.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using SimpleJSON;
using UnityEngine.Events;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.ComTypes;
using UnityEngine.Networking;

public class VistaServicio : MonoBehaviour
{

    [SerializeField] private TMP_Text Titulo;
    [SerializeField] private TMP_Text CodServicio;
    [SerializeField] private TMP_Text NombrePlaza;
    [SerializeField] private TMP_Text NombreSucursal;
    [SerializeField] private TMP_Text OutConsultaText;

    [SerializeField] private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch CategoriaDropdown;

    [SerializeField] private Campo NombreServicio_field;
    [SerializeField] private Campo DescripcionServicio_field;
    [SerializeField] private Campo PrecioNeto_field;
    [SerializeField] private Campo HH_field;

    [SerializeField] private Campo[] Campos;

    /// <summary>
    /// Rebuilt by each Validar call, so values from an earlier attempt never carry over into the
    /// next request.
    /// </summary>
    AltaModificarServicioViewModel ServicioIngresado = new AltaModificarServicioViewModel();
    /// <summary>
    /// Holds the service loaded by FormularioModificarServicio; CargarDatosServicios, the discount
    /// rows and ValidarModificarServicio all read from it.
    /// </summary>
    Servicio ServicioSelecionado = new Servicio();
    
    public GameEventStringSO Modal;

    /// <summary>
    /// Accumulates validation messages, each ending in a comma, until AltaServicio or
    /// ModificarServicio turns the trailing comma into a period.
    /// </summary>
    private string warning;

    public GameObject SeleccionSucursalPanel;
    public GameObject DatosSucursalPanel;

    [Header("Botones")]
    [Space]
    [SerializeField] GameObject[] Botones;
    [SerializeField] GameObject BotonAlta;
    [SerializeField] GameObject BotonGuardar;
    
    [Header("Descuento")]
    [Space]
    public GameObject DescuentosPanel;
    public GameObject CargaDescuentosPanel;
    public GameObject BotonCrearDescuento;
    public Transform descuentoContent;
    public FilaDescuentoProducto filaDescuentoProducto;
    [SerializeField] private TMP_Text descuentoOutText;
    public Color oddColor;
    public Color evenColor;
    
    /// <summary>
    /// Order matters: PopulateDropdownSucursales reads PlazasDropdown.SelectedId.Value, so the
    /// plaza must be selected first, and branch options must exist before
    /// SucursalDropdown.SelectById can select the current branch.
    /// </summary>
    void OnEnable()
    {
        PopulateDropdownTipoServico();
        PopulateDropdownPlazas();
        SucursalDropdown.InitializeWithNoOptions();
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);
        PopulateDropdownSucursales();
         SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);

    }

    /// <summary>
    /// Pairs with the AddListener in OnEnable so repeated enable/disable cycles leave a single
    /// subscription rather than stacking handlers.
    /// </summary>
    void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
    }

 

    /// <summary>
    /// Create mode: after DesactivarBotones only BotonAlta is shown, and the branch is chosen from
    /// the dropdowns instead of being displayed as read-only data.
    /// </summary>
    public void FormularioAltaServicio()
    {
        Titulo.text = "Crear Servicio";
        LimpiarFormulario();
        DesactivarBotones();
        DatosSucursalPanel.SetActive(false);
        SeleccionSucursalPanel.SetActive(true);
        BotonAlta.SetActive(true);
        DescuentosPanel.SetActive(false);

    }

    /// <summary>
    /// Edit mode: the branch is fixed and shown as text, so the selection panel is hidden; the
    /// service is also stored in DataManager.ServicioConsultado before fields and discounts are
    /// loaded.
    /// </summary>
    public void FormularioModificarServicio(int id)
    {
        Titulo.text = "Modificar Servicio";
       
        LimpiarFormulario();
        DesactivarBotones();
        DatosSucursalPanel.SetActive(true);
        SeleccionSucursalPanel.SetActive(false);
        
        ServicioSelecionado = DataManager.Instance.ObtenerServicioPorId(id);
        DataManager.Instance.ServicioConsultado = ServicioSelecionado;

        BotonGuardar.SetActive(true);
        DescuentosPanel.SetActive(true);
        
        CargarDatosServicios();
        SolicitarDescuentos();
    }

    /// <summary>
    /// Requires ServicioSelecionado to be set; plaza and branch names are resolved from the
    /// service's IdSucursal rather than from the dropdowns.
    /// </summary>
    public void CargarDatosServicios()
    {
        CodServicio.text = ServicioSelecionado.Id.ToString();
        int idSucursalSelecion = ServicioSelecionado.IdSucursal;
        NombrePlaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(idSucursalSelecion);
        NombreSucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(idSucursalSelecion);
        CategoriaDropdown.SelectById(ServicioSelecionado.IdTipoServicio);
        NombreServicio_field.SetInput(ServicioSelecionado.Nombre);
        DescripcionServicio_field.SetInput(ServicioSelecionado.Descripcion);
        PrecioNeto_field.SetInput(ServicioSelecionado.Precio.ToString());
        HH_field.SetInput(ServicioSelecionado.Minutos.ToString());
    }

    /// <summary>
    /// Shows the loading panel, which ListarDescuentos hides again; the query uses the selected
    /// service's Id together with the current branch from DataManager.
    /// </summary>
    public void SolicitarDescuentos()
    {
        Debug.Log("SolicitarDescuentos");
        CargaDescuentosPanel.SetActive(true);
        ApiController.Instance.ObtenerDescuentosActivosPorServicioYSucursal(ServicioSelecionado.Id, DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Rebuilds the discount rows from DataManager.Instance.descuentosServiciosParticular; with an
    /// empty list it clears the rows and reports "0 Descuentos encontrados.".
    /// </summary>
    public void ListarDescuentos()
    {
        CargaDescuentosPanel.SetActive(false);
        Debug.Log("ListarDescuentos");
        LimpiarLista(descuentoContent);
        if (DataManager.Instance.descuentosServiciosParticular.Count == 0)
        {
            descuentoOutText.text = $"0 Descuentos encontrados.";
            return;
        }

        descuentoOutText.text = "";

        Debug.Log("Listar Descuentos");

        for (int i = 0; i != DataManager.Instance.descuentosServiciosParticular.Count; i++)
        {
            var descuento = DataManager.Instance.descuentosServiciosParticular[i];
            FilaDescuentoProducto UsuariosFila = Instantiate(filaDescuentoProducto, descuentoContent);
            int pos = i + 1;
            PopulateDatosDescuento(pos, UsuariosFila, descuento);
            // Index i is zero-based while the shown number is i + 1, so row 1 (i = 0) gets
            // evenColor and row 2 gets oddColor.
            if (i % 2 == 0)
            {
                UsuariosFila.Background.color = evenColor;
            }
            else
            {
                UsuariosFila.Background.color = oddColor;
            }
        }
    }

    /// <summary>
    /// Computes the discounted price from ServicioSelecionado.Precio: casting the percentage to
    /// decimal before dividing keeps the fraction, e.g. 15 becomes 0.15; with price 999 the
    /// discount is 149.85, leaving 849.15, shown as "849" by the "F0" format.
    /// </summary>
    private void PopulateDatosDescuento(int pos, FilaDescuentoProducto f, DescuentoActivoServicioViewModel s)
    {
        decimal precioInicial = ServicioSelecionado.Precio;
        decimal descuento = precioInicial * ((decimal)s.ProcentajeDescuento / 100);
        decimal valorConDescuento = precioInicial - descuento;

        f.SetId(s.IdDescuento);
        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.ProcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = valorConDescuento.ToString("F0");
    }

    /// <summary>
    /// Looks up the discount entry by the given id and sends its IdDescuento to ApiController.
    /// </summary>
    public void DarBajaDescuento(int id)
    {
       var servicioDescuento=DataManager.Instance.ObtenerDescuentoServicioParticularPorId(id);
       ApiController.Instance.DarBajaDescuento(servicioDescuento.IdDescuento);


    }
    
    /// <summary>
    /// Keeps the first child of content and destroys the rest; Unity's Destroy is deferred until
    /// the end of the frame, so childCount stays constant while the loop runs.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    public void CerrarDropdowns()
    {
        PlazasDropdown.CerrarDropdown();
        SucursalDropdown.CerrarDropdown();
        CategoriaDropdown.CerrarDropdown();
    }

    public void LimpiarFormulario()
    {
        foreach (var campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            options.Add(option);
        }

        PlazasDropdown.SetOptions(options);
    }

    /// <summary>
    /// Id and IdSucursal come from ServicioSelecionado because the branch dropdowns are hidden in
    /// edit mode; every check runs even after a failure, so the warning lists all problems at once.
    /// </summary>
    public bool ValidarModificarServicio()
    {
        bool valido = true;

        ServicioIngresado = new AltaModificarServicioViewModel();

        warning = "Revisar los siguientes valores: ";

        ServicioIngresado.IdSucursal = ServicioSelecionado.IdSucursal;
        ServicioIngresado.Id = ServicioSelecionado.Id;

        string nombreServicio = NombreServicio_field.GetInput();
        string descripcionServicio = DescripcionServicio_field.GetInput();
        string precio = PrecioNeto_field.GetInput();
        string hhMinutos = HH_field.GetInput();

        if (!string.IsNullOrEmpty(precio))
        {
            // Convert.ToDecimal parses with the current culture and throws FormatException on
            // non-numeric text; the exception is not caught here.
            ServicioIngresado.Precio = Convert.ToDecimal(precio);
        }
        else
        {
            warning += "El precio neto no puede estar vacío,";
            valido = false;
        }

        if (!string.IsNullOrEmpty(nombreServicio))
        {
            ServicioIngresado.Nombre = nombreServicio;
        }
        else
        {
            warning += "Debe ingresar un nombre para el servicio,";
            valido = false;
        }

        if (!string.IsNullOrEmpty(descripcionServicio))
        {
            ServicioIngresado.Descripcion = descripcionServicio;
        }
        else
        {
            warning += "Debe ingresar una descripción para el servicio,";
            valido = false;
        }

        if (!string.IsNullOrEmpty(hhMinutos))
        {
            ServicioIngresado.Minutos = Convert.ToInt32(hhMinutos);
        }
        else
        {
            warning += "HH en minutos, no puede estar vacío,";
            valido = false;
        }

        // A null id or -1 both count as no selection.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una categoria,";
            valido = false;
        }
        else
        {
            ServicioIngresado.IdTipoServicio = CategoriaDropdown.SelectedId.Value;
        }

        return valido;
    }

    /// <summary>
    /// Same checks as ValidarModificarServicio, plus a branch taken from SucursalDropdown since a
    /// new service has no stored branch.
    /// </summary>
    public bool ValidarAltaServicio()
    {
        bool valido = true;

        ServicioIngresado = new AltaModificarServicioViewModel();
        warning = "Revisar los siguientes valores: ";

        string nombreServicio = NombreServicio_field.GetInput();
        string descripcionServicio = DescripcionServicio_field.GetInput();
        string precio = PrecioNeto_field.GetInput();
        string hhMinutos = HH_field.GetInput();

        if (!string.IsNullOrEmpty(precio))
        {
            ServicioIngresado.Precio = Convert.ToDecimal(precio);
        }
        else
        {
            warning += "El precio neto no puede estar vacío,";
            valido = false;
        }

        if (!string.IsNullOrEmpty(hhMinutos))
        {
            ServicioIngresado.Minutos = Convert.ToInt32(hhMinutos);
        }
        else
        {
            warning += "HH en minutos, no puede estar vacío,";
            valido = false;
        }

        if (!string.IsNullOrEmpty(nombreServicio))
        {
            ServicioIngresado.Nombre = nombreServicio;
        }
        else
        {
            warning += "Debe ingresar un nombre para el servicio,";
            valido = false;
        }

        if (!string.IsNullOrEmpty(descripcionServicio))
        {
            ServicioIngresado.Descripcion = descripcionServicio;
        }
        else
        {
            warning += "Debe ingresar una descripción para el servicio,";
            valido = false;
        }

        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una sucursal,";
            valido = false;
        }
        else
        {
            ServicioIngresado.IdSucursal = SucursalDropdown.SelectedId.Value;
        }

        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una categoria,";
            valido = false;
        }
        else
        {
            ServicioIngresado.IdTipoServicio = CategoriaDropdown.SelectedId.Value;
        }

        return valido;
    }

    public void ModificarServicio()
    {
        if (ValidarModificarServicio())
        {
            ApiController.Instance.AltaServicio(ServicioIngresado);
        }
        else
        {
            // Example: "Revisar los siguientes valores: El precio neto no puede estar vacío,"
            // becomes "...vacío." before it is shown through the Modal event.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);

        }

    }
    public void AltaServicio()
    {

        if (ValidarAltaServicio())
        {
            ApiController.Instance.AltaServicio(ServicioIngresado);
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);

        }
    }


    /// <summary>
    /// Builds one option per branch of the selected plaza, using its Nombre as label and its id as
    /// value, and shows "No hay sucursales disponibles" when the plaza has none.
    /// </summary>
    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        int idPlazaSelecionada = PlazasDropdown.SelectedId.Value;

        List<Sucursal> sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(idPlazaSelecionada);

        if (sucursales == null || sucursales.Count <= 0)
        {
            OutConsultaText.text = "No hay sucursales disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }

        SucursalDropdown.SetOptions(options);
    }
    /// <summary>
    /// Fills the category dropdown from DataManager.Instance.tiposServicios and writes to the same
    /// OutConsultaText as the branch list, so whichever of the two runs later decides the message
    /// shown.
    /// </summary>
    public void PopulateDropdownTipoServico()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        List<TipoServicio> tipoServicios = DataManager.Instance.tiposServicios;

        if (tipoServicios == null || tipoServicios.Count <= 0)
        {
            OutConsultaText.text = "No hay Categorias disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        foreach (var tipoServicio in tipoServicios)
        {
            DropdownOption option = new DropdownOption(tipoServicio.TipoServicioNombre, tipoServicio.Id);
            options.Add(option);
        }

        CategoriaDropdown.SetOptions(options);
    }


    /// <summary>
    /// A null id means the plaza selection was cleared, and then the branch list is left as it is.
    /// </summary>
    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            PopulateDropdownSucursales();
        }
    }

    public void DesactivarBotones()
    {
        foreach (var item in Botones)
        {
            item.SetActive(false);
        }
    }

}
