/*
 * Drives the supplier form in two modes. FormularioAltaProveedor shows the company search with a
 * taller layout and clears the company and both product lists. FormularioModificarProveedor hides
 * the search, loads the supplier from DataManager, and fills in its company and linked products.
 * ProductosProveedor is the working list: AgregarProductoAProveedor and QuitarProductoAProveedor
 * edit it by Id and redraw its rows, while BuscarProducto fills a separate results list. On
 * submit, a Validar method builds a fresh AgregarOModificarProveedorViewModel that is sent through
 * ApiController, or the accumulated warning is shown through Modal.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaProveedor : MonoBehaviour
{
    [SerializeField] private TMP_Text rutEmpresa;
    [SerializeField] private TMP_Text razonSocial;

    /// <summary>
    /// Rut of the company on screen. PopulateEmpresa sets it and LimpiarEmpresa empties it, and
    /// only the create path validates it.
    /// </summary>
    private string rutProveedor;

    List<int> idProductosProveedor = new List<int>();
    List<Producto> ProductosProveedor = new List<Producto>();
    private List<Producto> ProductosEncontrados = new List<Producto>();
    private Empresa EmpresaConsultada = new Empresa();
    private AgregarOModificarProveedorViewModel ProveedorIngresado = new AgregarOModificarProveedorViewModel();
    private string warning;

    public GameEventStringSO Modal;

    #region Contenidos a llenar
    public Transform ProductosProveedorTransform;
    public Transform ProductosTransform;
    public FilaProductoProveedor filaProductoProveedor;
    public FilaProductoProveedor filaProductoParaProveedor;
    [SerializeField] private TMP_Text ResultadoProductos;
    [SerializeField] private TMP_Text ResultadoEmpresa;
    public Button VerEmpresa;
    public GameObject BuscarEmpresa;
    public RectTransform ProveedorContent;
    /// <summary>
    /// Content heights for the two modes: 1000 with the company search visible (create) and 870
    /// without it (modify).
    /// </summary>
    private const float alturaConBuscarEmpresa = 1000f;
    private const float alturaSinBuscarEmpresa = 870f;
    #endregion

    #region Campos de entrada
    [Header("Campos de Busqueda")]
    [Space]
    [SerializeField] private Campo CodigoProducto;
    [SerializeField] private Campo DescripccionProducto;

    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;
    #endregion

    #region Eventos
    //Al modificar
    public GameEventStringSO ConsultarRut;
    #endregion

    Proveedor proveedorSeleccionado = new Proveedor();

    private void AjustarAlturaRectTransform(float nuevaAltura)
    {
        ProveedorContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nuevaAltura);
    }


    /// <summary>
    /// VerEmpresa stays disabled until PopulateEmpresa has a company to show.
    /// </summary>
    private void OnEnable()
    {
        VerEmpresa.interactable = false;
    }

    public void LimpiarBuscador()
    {
        CodigoProducto.LimpiarInput();
        DescripccionProducto.LimpiarInput();
    }

    public void LimpiarEmpresa()
    {
        rutProveedor = "";
        rutEmpresa.text = "";
        razonSocial.text = "";
        ResultadoEmpresa.text = "";
        ResultadoProductos.text = "";
    }
    /// <summary>
    /// Create mode: the product lists and the working list start empty and the company is cleared,
    /// so validation fails until a company and at least one product are set.
    /// </summary>
    public void FormularioAltaProveedor()
    {
        
        DesactivarBotones();
        BotonAlta.SetActive(true);
        BuscarEmpresa.SetActive(true);

        LimpiarLista(ProductosTransform);
        LimpiarLista(ProductosProveedorTransform);
        ProductosProveedor = new List<Producto>();
        AjustarAlturaRectTransform(alturaConBuscarEmpresa);
        LimpiarBuscador();
        LimpiarEmpresa();
    }

    public void FormularioModificarProveedor(int id)
    {
        
        DesactivarBotones();
        BotonGuardar.SetActive(true);
        BuscarEmpresa.SetActive(false);
        AjustarAlturaRectTransform(alturaSinBuscarEmpresa);
        proveedorSeleccionado = new Proveedor();
        // The supplier's company is published on DataManager.EmpresaConsultada because
        // PopulateEmpresa reads it from there.
        proveedorSeleccionado = DataManager.Instance.ObtenerProveedorPorId(id);
        DataManager.Instance.EmpresaConsultada = proveedorSeleccionado.Empresa;
        PopulateEmpresa();
        ProductosProveedor = DataManager.Instance.ObtenerProductosPorIds(proveedorSeleccionado.IdProductosProveedor);
        PopulateList(ProductosProveedorTransform, filaProductoProveedor, ProductosProveedor);
    }

    public void PopulateEmpresa()
    {
        ResultadoEmpresa.text = "Empresa Encontrada";
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        rutProveedor = EmpresaConsultada.rut_empresa;
        rutEmpresa.text = rutProveedor;
        razonSocial.text = EmpresaConsultada.razon_social;
        VerEmpresa.interactable = true;
    }

    /// <summary>
    /// Modify validation only requires at least one product. The supplier Id and rut come from the
    /// loaded supplier rather than from the form.
    /// </summary>
    public bool ValidarFormularioModificarProveedor()
    {
        ProveedorIngresado = new AgregarOModificarProveedorViewModel();
        ProveedorIngresado.IdProveedor = proveedorSeleccionado.Id;
        ProveedorIngresado.RutProveedor = proveedorSeleccionado.Empresa.rut_empresa;
        bool validado = true;
        warning = "Revisar los siguientes valores : ";
        if (ProductosProveedor.Count > 0)
        {
            foreach (Producto item in ProductosProveedor)
            {
                ProveedorIngresado.Productos.Add(item.Id);
            }
        }
        else
        {
            warning += " Debe al menos ingresar un producto por Proveedor,";
            validado = false;
        }
        return validado;
    }
    public bool ValidarFormularioAltaProveedor()
    {
        ProveedorIngresado = new AgregarOModificarProveedorViewModel();
        ProveedorIngresado.IdProveedor = null;
        bool validado = true;
        warning = "Revisar los siguientes valores : ";

        //Rut obligatorio valido
        var rut = rutProveedor;
        // The rut must be non-empty and pass Rut.ValidaRut; an empty rut fails without reaching
        // that check.
        if (rut != "" && Rut.ValidaRut(rut))
        {
            ProveedorIngresado.RutProveedor = rut;
        }
        else { warning += " Rut,"; validado = false; }

        if (ProductosProveedor.Count > 0)
        {
            foreach (Producto item in ProductosProveedor)
            {
                ProveedorIngresado.Productos.Add(item.Id);
            }
        }
        else
        {
            warning += " Debe al menos ingresar un producto por Proveedor,";
            validado = false;
        }

        return validado;
    }

    public bool ValidarBusqueda()
    {

        bool validado = true;
        warning = "Revisar los siguientes valores : ";

        bool codigopresente = CodigoProducto.GetInput() != "";
        bool descripcionpresente = DescripccionProducto.GetInput() != "";

        if (!codigopresente && !descripcionpresente)
        {
            warning += " Al menos un criterio de busqueda debe ser ingresado,";
            validado = false;
        }


        return validado;
    }

    /// <summary>
    /// The code takes precedence: when both criteria are filled, only the code is searched, and it
    /// is passed as both arguments. With no matches, the message is set and any existing result
    /// rows stay as they are.
    /// </summary>
    public void BuscarProducto()
    {
        if (ValidarBusqueda())
        {
            //No existe mensaje de exito hasta que se es respondido
            if (CodigoProducto.GetInput() != "")
            {
                ProductosEncontrados = DataManager.Instance.ObtenerProductosPorCodigo(CodigoProducto.GetInput(), CodigoProducto.GetInput());
            }
            else if (DescripccionProducto.GetInput() != "")
            {
                ProductosEncontrados = DataManager.Instance.ObtenerProductosPorDescripcionFactura(DescripccionProducto.GetInput());
            }
            if (ProductosEncontrados.Count > 0)
            {
                PopulateList(ProductosTransform, filaProductoParaProveedor, ProductosEncontrados);
            }
            else
            {
                ResultadoProductos.text = "No se encontraron coincidencias.";
            }
        }else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";//Elimino la , y pongo un punto al final.
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Always rebuilds from scratch: rows after the first child are destroyed, then one row is
    /// created per product, numbered from 1.
    /// </summary>
    public void PopulateList(Transform content, FilaProductoProveedor _f, List<Producto> Productos)
    {
        LimpiarLista(content);
        for (int i = 0; i < Productos.Count; i++)
        {
            FilaProductoProveedor fpp = Instantiate(_f, content);
            int pos = i + 1;
            PopularDatosProducto(pos, fpp, Productos[i]);
        }
    }

    private void PopularDatosProducto(int pos, FilaProductoProveedor f, Producto c)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = c.CodigoInterno?.ToString() ?? string.Empty;
        f.CodRef.text = c.CodigoReferencia?.ToString() ?? string.Empty;
        // The codes may be null and show as empty, but the description is used without a null
        // check.
        f.DescripcionFactura.text = c.DescripcionProducto.ToString();
        f.SetId(c.Id);
    }

    /// <summary>
    /// Child 0 is kept. Destroy only takes effect at the end of the frame, so the forward loop
    /// visits every other child.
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

    public void AltaProveedor()
    {
        if (ValidarFormularioAltaProveedor())
        {
            ApiController.Instance.AgregarOModificarProveedor(ProveedorIngresado);
        }else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";//Elimino la , y pongo un punto al final.
            Modal.Raise(warning);
        }
    }

    public void ModificarProveedor()
    {
        if (ValidarFormularioModificarProveedor())
        {
            ApiController.Instance.AgregarOModificarProveedor(ProveedorIngresado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";//Elimino la , y pongo un punto al final.
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// A duplicate Id is rejected with a message. Otherwise the product is fetched from DataManager
    /// and the whole list is redrawn.
    /// </summary>
    public void AgregarProductoAProveedor(int id)
    {
        if (ProductosProveedor.Any(producto => producto.Id == id))
        {
            ResultadoProductos.text = "El producto ya ha sido agregado.";
        }
        else
        {
            ResultadoProductos.text = "";
            ProductosProveedor.Add(DataManager.Instance.ObtenerProductoPorId(id));
            PopulateList(ProductosProveedorTransform, filaProductoProveedor, ProductosProveedor);
        }        
    }

    /// <summary>
    /// For an unknown Id, FirstOrDefault returns null. Removing null from a list with no null
    /// entries changes nothing, so the redraw shows the same list.
    /// </summary>
    public void QuitarProductoAProveedor(int id)
    {
        ProductosProveedor.Remove(ProductosProveedor.FirstOrDefault(p => p.Id == id));
        PopulateList(ProductosProveedorTransform, filaProductoProveedor, ProductosProveedor);
    }

    public void DesactivarBotones()
    {
        foreach (GameObject item in Botones) { item.SetActive(false); }
    }
}
