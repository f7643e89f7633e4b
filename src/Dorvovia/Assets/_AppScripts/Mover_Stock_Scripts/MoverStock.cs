/*
 * Runs a form that moves a quantity of the product in DataManager.ProductoConsultado from one
 * stock location to another, which may be in a different branch. Origin and destination each use
 * two linked searchable dropdowns: choosing a branch fills its location list from DataManager, and
 * choosing a location shows the current stock there. OnEnable fills both branch lists and
 * subscribes the handlers, and OnDisable unsubscribes them. IntentarMoverStock checks the
 * selections and the amount, builds StockIngresado and sends it through ApiController.MoverStock;
 * if a check fails, it shows the collected warning through the Modal event instead.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using System;



public class MoverStock : MonoBehaviour
{
    //Scripts
    [SerializeField] private TMP_Text OutText;
    [SerializeField] private TMP_Text Destino_OutText;
    [SerializeField] private TMP_Text Origen_OutText;
    /// <summary>
    /// Show the current quantity at the chosen origin and destination locations; LimpiarFormulario
    /// resets both to "0".
    /// </summary>
    public TMP_Text StockOrigen, StockDestino;
    [SerializeField] private DropdownControllerWithSearch Origen_SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch Origen_UbicacionesDropdown;
    [SerializeField] private DropdownControllerWithSearch Destino_SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch Destino_UbicacionesDropdown;
    [SerializeField] private Campo CantidadAMover_field;
    
    private Producto ProductoSeleccionado = new Producto();
    public List<Stock> stockActual = new List<Stock>();
    /// <summary>
    /// Request built up across the form: FormularioModificarStock sets the product id, and
    /// ValidarFormularioMoverStock fills in the branches, locations and quantity.
    /// </summary>
    private MoverStockViewModel StockIngresado = new MoverStockViewModel();
    public GameEventStringSO Modal;
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Holds the message from the last failed validation; each message ends with a comma that
    /// IntentarMoverStock turns into a period.
    /// </summary>
    private string warning;


    /// <summary>
    /// The location dropdowns start with no options until a branch is chosen, and each subscription
    /// made here is removed again in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        PopulateDropdownOrigenSucursales();
        Origen_UbicacionesDropdown.InitializeWithNoOptions();
        Origen_SucursalDropdown.OnValueChanged.AddListener(OnSucursalOrigenDropdownValueChanged);
        Origen_UbicacionesDropdown.OnValueChanged.AddListener(OnOrigenUbicacionDropdownValueChanged);
        
        


        PopulateDropdownDestinoSucursales();
        Destino_UbicacionesDropdown.InitializeWithNoOptions();
        Destino_SucursalDropdown.OnValueChanged.AddListener(OnSucursalDestinoDropdownValueChanged);
        Destino_UbicacionesDropdown.OnValueChanged.AddListener(OnDestinoUbicacionDropdownValueChanged);
       
    }
    private void OnDisable()
    {
        Origen_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalOrigenDropdownValueChanged);
        Origen_UbicacionesDropdown.OnValueChanged.RemoveListener(OnOrigenUbicacionDropdownValueChanged);

        
        Destino_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalDestinoDropdownValueChanged);
        Destino_UbicacionesDropdown.OnValueChanged.RemoveListener(OnDestinoUbicacionDropdownValueChanged);
    }

    /// <summary>
    /// Prepares the form for a new move: it clears the inputs, discards the previous request and
    /// takes the product id from the product DataManager has loaded.
    /// </summary>
    public void FormularioModificarStock()
    {
        LimpiarFormulario();
        StockIngresado = new MoverStockViewModel();

        ProductoSeleccionado = DataManager.Instance.ProductoConsultado;

        StockIngresado.IdProducto = ProductoSeleccionado.Id;


        // An empty stock list only shows a notice; the form stays usable.
        if (DataManager.Instance.stockConsultado.Count == 0)
        {
            OutText.text = "No hay Stock disponible para mover";
        }
    }

    /// <summary>
    /// Raises the loading screen before asking the API for all of the latest stock records.
    /// </summary>
    public void SoliciartStock()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.TraerTodosLosUltimosStock();
    }


    public void LimpiarFormulario()
    {
        // Clears the amount and both messages, resets both stock labels to "0" and closes all four
        // dropdowns.
        CantidadAMover_field.LimpiarInput();
        Destino_OutText.text = "";
        Origen_OutText.text = "";
        StockOrigen.text = "0";
        StockDestino.text = "0";
        Origen_SucursalDropdown.CerrarDropdown();
        Origen_UbicacionesDropdown.CerrarDropdown();
        Destino_SucursalDropdown.CerrarDropdown();
        Destino_UbicacionesDropdown.CerrarDropdown();

    }
    public void IntentarMoverStock()
    {
        if (ValidarFormularioMoverStock())
        {
            ApiController.Instance.MoverStock(StockIngresado);
        }
        else
        {
            // For example, " Debe ingresar la cantidad a mover," ends as "...a mover." before it
            // is shown.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }




    /// <summary>
    /// The checks run in a fixed order, and the first failure returns false at once, so warning
    /// holds a single message. The order is: origin chosen, destination chosen, different
    /// locations, origin stock found, then an amount that is present, positive and within stock.
    /// </summary>
    public bool ValidarFormularioMoverStock()
    {

        bool formularioValido = true;
        
        warning = "Revisar los siguientes valores : ";

        
        string input_CantidadMover = CantidadAMover_field.GetInput();


        Stock stockSeleccionadoOrigen;

        



        // Both null and -1 are rejected as "no location selected".
        if( Origen_UbicacionesDropdown.SelectedId == null || Origen_UbicacionesDropdown.SelectedId == -1 )
        {
            warning += " Debe seleccionar Ubiacion de Origen,";
            formularioValido = false;
            return formularioValido;

        }
        if (Destino_UbicacionesDropdown.SelectedId == null || Destino_UbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubicacion de Destino,";
            formularioValido = false;
            return formularioValido;

        }


        
        // Only location ids are compared, so two different locations in the same branch are
        // allowed.
        if( Destino_UbicacionesDropdown.SelectedId == Origen_UbicacionesDropdown.SelectedId)
        {
            warning += " El Origen debe se diferente del Destino,";
            formularioValido = false;
            return formularioValido;

        }


        // Validación del stock seleccionado
        stockSeleccionadoOrigen = DataManager.Instance.ObtenerStockPorIdUbicacionStock((int)Origen_UbicacionesDropdown.SelectedId);
        // Origin stock is looked up by location id in DataManager's data; if there is no record,
        // the origin is refused.
        if (stockSeleccionadoOrigen == null)
        {
            warning += " Debe selecionar ubicaciones validas,";
            formularioValido = false;
            return formularioValido;
        }

        // Asignación de valores a StockIngresado
        StockIngresado.IdSucursalDestino = (int)Destino_SucursalDropdown.SelectedId;
        // The ids are copied into the request before the amount is checked, so a failed amount
        // check leaves them set. Casting a null branch selection to int throws
        // InvalidOperationException.
        StockIngresado.IdUbicacionStockDestino = (int)Destino_UbicacionesDropdown.SelectedId;
        StockIngresado.IdSucursalOrigen = (int)Origen_SucursalDropdown.SelectedId;
        StockIngresado.IdUbicacionStockOrigen = (int)Origen_UbicacionesDropdown.SelectedId;
        
        // Empty text gets its own message; anything else goes to Convert.ToInt32, which throws
        // FormatException for text that is not a number, and nothing here catches it.
        if (input_CantidadMover != "")
        {
            int cantidadMover = Convert.ToInt32(input_CantidadMover);

            if (cantidadMover > 0)
            {
                // Moving the whole available stock is allowed: with 10 available, 10 passes and 11
                // fails.
                if (cantidadMover > stockSeleccionadoOrigen.Cantidad)
                {
                    warning += " El Stock a Mover debe ser menor o igual que el Stock Disponible,";
                    formularioValido = false;
                    return formularioValido;
                }

                // The quantity is stored only after both range checks pass.
                StockIngresado.Cantidad = cantidadMover;
            }
            else
            {
                warning += " El Stock a Mover debe ser mayor que 0,";
                formularioValido = false;
                return formularioValido;
            }
        }
        else
        {
            warning += " Debe ingresar la cantidad a mover,";
            formularioValido = false;
            return formularioValido;
        }


        

        // Reached only when every check passed.
        return formularioValido;
    }




    public void PopulateDropdownOrigenSucursales()
    {
        
        List<DropdownOption> options = new List<DropdownOption>();

        
        List<Sucursal>  sucursales = DataManager.Instance.sucursales;

        // A null or empty branch list shows a notice. The ?? below turns a null list into an empty
        // loop, so the dropdown still receives an empty option list.
        if (sucursales == null || sucursales.Count == 0)
        {
            Debug.LogWarning("No hay sucursales disponibles");
            Origen_OutText.text = "No hay sucursales disponibles";
        }
        else {
            Origen_OutText.text = "";
        }

        foreach (Sucursal sucursal in sucursales ?? new List<Sucursal>())
        {
            // Each option pairs the branch name that is shown with its id, and that id becomes the
            // dropdown's SelectedId.
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }


        // Configurar el dropdown con las opciones
        Origen_SucursalDropdown.SetOptions(options);


    }


    private void OnSucursalOrigenDropdownValueChanged(int? selectedId)
    {
        
        
        
        // Clearing the branch selection leaves the location dropdown as it is.
        if (selectedId != null)
        {
            PopulateOrigenDropdownUbicaciones();
        }
    }

    public void PopulateOrigenDropdownUbicaciones()
    {
        // Closes the location dropdown before its options are replaced for the new branch.
        Origen_UbicacionesDropdown.CerrarDropdown();
        
        
        List<DropdownOption> options = new List<DropdownOption>();



        // The handler calls this only after a non-null selection; calling it directly with no
        // branch selected makes this cast throw InvalidOperationException.
        int sucursalId = (int)Origen_SucursalDropdown.SelectedId;

        // Obtener ubicaciones filtradas por la sucursal seleccionada
        List<UbicacionStock> ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(sucursalId);

        if (ubicaciones == null || ubicaciones.Count == 0)
        {
            Debug.LogWarning("No hayubicaciones disponibles para esta sucursal");
            Origen_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            Origen_OutText.text = "";
        }

        // Crear opciones para el dropdown
        foreach (UbicacionStock ubicaion in ubicaciones ?? new List<UbicacionStock>())
        {
            DropdownOption option = new DropdownOption(ubicaion.NombreUbicacion, ubicaion.Id);
            options.Add(option);
        }

        // Configurar el dropdown con las opciones
        Origen_UbicacionesDropdown.SetOptions(options);
    }

    private void OnOrigenUbicacionDropdownValueChanged(int? selectedId)
    {
        Debug.LogWarning("OnOrigenUbicacionDropdownValueChanged id :" + selectedId);

        // If stock is found, its quantity is shown; if there is no record, it only logs and the
        // label keeps its previous text.
        if (selectedId != null)
        {
            // Buscar el stock por el id de la ubicación seleccionada
            Stock stockSeleccionado = DataManager.Instance.ObtenerStockPorIdUbicacionStock((int)selectedId);

            if (stockSeleccionado != null)
            {
                StockOrigen.text = stockSeleccionado.Cantidad.ToString();


            }
            else
            {
                Debug.LogWarning("STOCK NULL : " +selectedId);
            }
        }
        else {
            // Clearing the origin location shows "NULL" and asks for a location that has stock.
            StockOrigen.text = "NULL";
            Origen_OutText.text = "Debe selccionar una ubicacion con stock dispoble como origen";


        }

    }



    public void PopulateDropdownDestinoSucursales()
    {
        // The destination branch list is built from the same DataManager.sucursales as the origin
        // list.
        Destino_SucursalDropdown.CerrarDropdown();
        
        
        List<DropdownOption> options = new List<DropdownOption>();


        List<Sucursal> sucursales = DataManager.Instance.sucursales;

        if (sucursales == null || sucursales.Count == 0)
        {
            Debug.LogWarning("No hay sucursales disponibles");
            Destino_OutText.text = "No hay sucursales disponibles";
        }
        else
        {
            Destino_OutText.text = "";
        }

        foreach (Sucursal sucursal in sucursales ?? new List<Sucursal>())
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }


        // Configurar el dropdown con las opciones
        Destino_SucursalDropdown.SetOptions(options);
    }


    private void OnSucursalDestinoDropdownValueChanged(int? selectedId)
    {
        
        if (selectedId != null )
        {
            
            PopulateDestinoDropdownUbicaciones();
        }
    }

    /// <summary>
    /// Applies the same branch filtering as PopulateOrigenDropdownUbicaciones, but for the
    /// destination branch.
    /// </summary>
    public void PopulateDestinoDropdownUbicaciones()
    {


        List<DropdownOption> options = new List<DropdownOption>();

        
        int idSucursal = (int)Destino_SucursalDropdown.SelectedId;

        // Obtener ubicaciones filtradas por la sucursal seleccionada
        List<UbicacionStock> ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(idSucursal);

        if (ubicaciones == null || ubicaciones.Count == 0)
        {
            Debug.LogWarning("No ha yubicaciones disponibles para esta sucursal");
            Destino_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            Destino_OutText.text = "";
        }

        // Crear opciones para el dropdown
        foreach (UbicacionStock ubicaion in ubicaciones ?? new List<UbicacionStock>())
        {
            DropdownOption option = new DropdownOption(ubicaion.NombreUbicacion, ubicaion.Id);
            options.Add(option);
        }

        // Configurar el dropdown con las opciones
        Destino_UbicacionesDropdown.SetOptions(options);
    }

    private void OnDestinoUbicacionDropdownValueChanged(int? selectedId)
    {
        Debug.LogWarning("OnDestinoUbicacionDropdownValueChanged id :" + selectedId);

        if (selectedId != null)
        {
            // Buscar el stock por el id de la ubicación seleccionada
            Stock stockSeleccionado = DataManager.Instance.ObtenerStockPorIdUbicacionStock((int)selectedId);

            // A destination with no stock record shows "0" instead of keeping the old label, while
            // the origin handler in the same case only logs.
            if (stockSeleccionado != null)
            {
                
                StockDestino.text = stockSeleccionado.Cantidad.ToString();


            }
            else
            {
                StockDestino.text = "0";
                Debug.LogWarning("STOCK NULL : " + selectedId);
            }
        }
        else {
            // Clearing the destination location shows "NULL".
            StockDestino.text = "NULL";
        }
    }
}
