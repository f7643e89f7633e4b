/*
 * Builds and submits a sales voucher or a quote from the current cart and a customer form.
 * FormularioAltaVoucher and FormularioCotizacion each start a fresh view model with its document
 * type, copy the seller, head-office issuer and cart totals into it, then clear the customer
 * inputs. They also fill the branch and issuer labels and show only the matching create button.
 * GenerarVoucher and GenerarCotizacion validate the form into that view model and send it to
 * ApiController, and the voucher first sends pending stock changes from the PosHandler. When
 * validation fails, a modal event shows the collected warnings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class VistaDocumento : MonoBehaviour
{
    //Titulo
    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private TMP_Text Output_Text;
    [Header("Textos Emisor")]
    [Space]
    [SerializeField] private TMP_Text RutEmisorText;
    [SerializeField] private TMP_Text RazonSocialEmisorText;
    [SerializeField] private TMP_Text GiroEmisorText;
    [SerializeField] private TMP_Text DireccionEmisorText;
    [SerializeField] private TMP_Text ComunaEmisorText;
    [SerializeField] private TMP_Text CiudadEmisorText;
    [SerializeField] private TMP_Text TelefonoEmisorText;
    [SerializeField] private TMP_Text EmailEmisorText;
    
    [Header("Textos Sucursal")]
    [Space]
    
    [SerializeField] private TMP_Text NombreSucursalText;
    [SerializeField] private TMP_Text DireccionSucursalText;
    [SerializeField] private TMP_Text ComunaSucursalText;
    [SerializeField] private TMP_Text CiudadSucursalText;
    [SerializeField] private TMP_Text TelefonoSucursalText;
    [SerializeField] private TMP_Text EmailSucursalText;
    
    
    [Header("Campos Receptor")]
    [Space]
    public TMP_Dropdown TipoCliente;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private CustomDropdownWithScroll CiudadScroll;
    [SerializeField] private CustomDropdownWithScroll ComunaScroll;
    
    /// <summary>
    /// Every input cleared by LimpiarFormulario; a null entry would throw there.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonCrearCotizacion;
    [SerializeField] private GameObject BotonCrearVoucher;
    
    /// <summary>
    /// View model sent to ApiController; each Formulario method recreates it, so no values carry
    /// over from a previous document.
    /// </summary>
    private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();

    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Validation message built by ValidarFormularioDocumento and trimmed by the Generar methods
    /// before display.
    /// </summary>
    private string warning;

    void OnEnable()
    {
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
    }

    void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
    }
    
    /// <summary>
    /// Switching between company and person clears the customer inputs and updates IdTipoCliente,
    /// so inputs filled for one type are not kept after switching.
    /// </summary>
    private void OnTipoClienteChanged(int value)
    {
        LimpiarFormulario();
        AsignarTipoCliente();
    }
    
    public void FormularioAltaVoucher()
    {
        TituloText.text = "Voucher de Venta";
        // The new view model must exist before the steps below, because AsignarTipoCliente,
        // PopulateEmisorData and PopulateCarroData all write into it.
        documento = new AltaOModificacionDocumentoViewModel();
        documento.IdTipoDocumento = 5; // ID Tipo documento Voucher se encuentra en base de datos del ASP en el TipoDocumentoController
        AsignarTipoCliente();
        PopulateEmisorData();
        PopulateCarroData();
        
        // Only the input fields, the output text and the two dropdowns are reset here; values
        // already written into the view model stay.
        LimpiarFormulario();
        PopulateSucursal();
        PopulateEmisor();
        
        // All listed buttons are hidden first so that only the voucher button is left visible.
        DesactivarBotones();
        BotonCrearVoucher.SetActive(true);
    }

    public void FormularioCotizacion()
    {
        TituloText.text = "COTIZACION";
        documento = new AltaOModificacionDocumentoViewModel();
        documento.IdTipoDocumento = 4; // ID Tipo documento Cotizacion se encuentra en base de datos del ASP en el TipoDocumentoController
        AsignarTipoCliente();
        PopulateEmisorData();
        PopulateCarroData();
        
        LimpiarFormulario();
        PopulateSucursal();
        PopulateEmisor();
        
        DesactivarBotones();
        BotonCrearCotizacion.SetActive(true);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo c in Campos)
        {
            c.LimpiarInput();
        }

        Output_Text.text = "";

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    public void PopulateClientePersonaData()
    {
        Debug.Log("PopulateClientePersonaData");
        
        ParticularConsultado = DataManager.Instance.PersonaConsultada;
        
        // Copies the looked-up person into the inputs. Contacto and Direccion are dereferenced, so
        // the person from DataManager needs both to be set.
        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    
    public void PopulateClienteEmpresaData()
    {
        Debug.Log("PopulateClienteEmpresaData");
        
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        
        // Same as the person variant, but reads the company's contacto and direccion objects.
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }


    #region Datos Documento

    public void PopulateSucursal()
    {
        Sucursal SucursalActual = DataManager.Instance.sucursalActual;
        
        NombreSucursalText.text = SucursalActual.Nombre;
        DireccionSucursalText.text = SucursalActual.Direccion.direccion;
        ComunaSucursalText.text = SucursalActual.Direccion.comuna;
        CiudadSucursalText.text = SucursalActual.Direccion.ciudad;
        TelefonoSucursalText.text = SucursalActual.Contacto.telefono_principal;
        EmailSucursalText.text = SucursalActual.Contacto.email;
    }
    
    public void PopulateEmisor()
    {
        Empresa Casamatriz = DataManager.Instance.CasaMatriz;
        
        RutEmisorText.text =  Casamatriz.rut_empresa;
        RazonSocialEmisorText.text = Casamatriz.razon_social;
        GiroEmisorText.text = Casamatriz.giro;
        DireccionEmisorText.text = Casamatriz.direccion.direccion;
        ComunaEmisorText.text = Casamatriz.direccion.comuna;
        CiudadEmisorText.text = Casamatriz.direccion.ciudad;
        TelefonoEmisorText.text = Casamatriz.contacto.telefono_principal;
        EmailEmisorText.text = Casamatriz.contacto.email;
    }

    #endregion

    #region Crear o Modificar Documento

    /// <summary>
    /// Reads every input and writes the accepted values into the view model. It returns false if
    /// the Rut, name or phone check fails, and a failed field leaves its view-model value as it
    /// was. Email is optional: an invalid address only skips setting EmailReceptor. Address, comuna
    /// and city are copied unchecked, even when empty.
    /// </summary>
    public bool ValidarFormularioDocumento()
    {

        bool flag = true;
        // Each failing check appends an entry that ends in a comma, which the Generar methods
        // later swap for a period.
        warning = "Revisar los siguientes valores : ";
        //validar rut
        string _rut = Rut_field.GetInput();
        string _nombreRazonSocial = NombreRazonSocial_field.GetInput(); 
        string _direccion = calle_field.GetInput(); 
        string _comuna = comuna_field.GetInput(); 
        string _ciudad = ciudad_field.GetInput(); 
        string _telefono = telefono_principal_field.GetInput(); 
        string _email = Email_field.GetInput(); 
        
        // An empty Rut is rejected before Rut.ValidaRut is called.
        if (_rut != "" && Rut.ValidaRut(_rut))
        {
            documento.RutReceptor = _rut;
        }
        else
        {
            warning += " Rut,";
            flag = false;
        }

        if(_nombreRazonSocial != "")
        {
            documento.NombreReceptor = _nombreRazonSocial;
        }
        else
        {
            warning += " Nombre completo,";
            flag = false;
        }

        if( _telefono != "" && telefono_principal_field.CheckNumber(_telefono))
        {
            documento.TelefonoReceptor = _telefono;
        }
        else
        {
            // When the phone check fails, the messages below are added independently; for "12345",
            // both the length message and the missing '+' message are added.
            if (_telefono.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }

            if (_telefono.StartsWith("+") && _telefono.Length > 1)
            {
                if (!NumericValidator.IsNumeric(_telefono.Substring(1)))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";
            }
            // A phone failure always invalidates the form, even when none of the messages above
            // applied.
            flag = false;
        }

        if(_email != "" && EmailValidator.IsValidEmail(_email))
        {
            documento.EmailReceptor = _email;
        }

        documento.DireccionReceptor = _direccion;
        documento.ComunaReceptor = _comuna;
        documento.CiudadReceptor = _ciudad;

        return flag;
    }
    
    public void GenerarVoucher()
    {
        if (ValidarFormularioDocumento())
        {
            // Pending stock changes for the current branch are sent before the document. A null
            // result means there is nothing to update, and the document is still created.
            if (POS.GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                Debug.Log(POS.GetStock(DataManager.Instance.sucursalActual.id));
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id));
            }
            else
            {
                Debug.LogWarning("Lista sin cambios!");
            }
            ApiController.Instance.CrearOModificarDocumento(documento);
        }
        else
        {
            // Replaces the last character, normally the trailing comma, with a period, so "...
            // Rut, Nombre completo," becomes "... Rut, Nombre completo.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Quotes skip the stock update and only send the validated document.
    /// </summary>
    public void GenerarCotizacion()
    {
        if (ValidarFormularioDocumento())
        {
            ApiController.Instance.CrearOModificarDocumento(documento);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public void PopulateEmisorData()
    {
        documento.IdSucursal = DataManager.Instance.sucursalActual.id;
        
        documento.IdVendedor = DataManager.Instance.Credenciales.id;
        documento.NombreVendedor = DataManager.Instance.Credenciales.nombre;
                                                                
        Empresa Casamatriz = DataManager.Instance.CasaMatriz;
        
        documento.RutEmisor =  Casamatriz.rut_empresa;
        documento.NombreEmisor = Casamatriz.razon_social;
        documento.GiroEmisor = Casamatriz.giro;
        documento.DireccionEmisor = Casamatriz.direccion.direccion;
        documento.ComunaEmisor = Casamatriz.direccion.comuna;
        documento.CiudadEmisor = Casamatriz.direccion.ciudad;
        documento.TelefonoEmisor = Casamatriz.contacto.telefono_principal;
        documento.EmailEmisor = Casamatriz.contacto.email;
    }

    public void PopulateCarroData()
    {
        // The cart list is assigned to the view model, then CalcularTotalesCarro writes
        // DescuentoTotal and ValorTotal onto each of its items.
        documento.ListaItem = DataManager.Instance.CarroActual;
        CalcularTotalesCarro(documento.ListaItem.Items);
    }

    /// <summary>
    /// Prices are treated as including 19% tax. The net is the total divided by 1.19, rounded to
    /// two decimals with Math.Round's default banker's rounding, and IVA is the remainder, so net
    /// plus IVA always equals the total. Example: items totalling 1000 give a net of 840.34 and IVA
    /// of 159.66.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)
    {
        Debug.Log("CalcularTotalesCarro");
        decimal totalValorItems = 0;
        decimal totalDescuentos = 0;
        foreach (Item i in _listaActual)
        {
            CalcularValorItem(i);
            // ValorTotal already has the discount taken off, so TotalDescuentos is reported
            // alongside it and is not subtracted again.
            totalValorItems += i.ValorTotal;
            totalDescuentos += (decimal)i.DescuentoTotal;
        }

        TOTAL_DESCUENTOS = totalDescuentos;

        TOTAL = totalValorItems;
        NETO = (Math.Round((totalValorItems) / (1.19m), 2));
        IVA = TOTAL - NETO;

        documento.Neto = NETO;
        documento.Total = TOTAL;
        documento.Iva = IVA;
        documento.TotalDescuentos = TOTAL_DESCUENTOS;
    }

    /// <summary>
    /// Totals from the last CalcularTotalesCarro call, which copies them into the view model.
    /// </summary>
    private decimal IVA;
    private decimal TOTAL;
    private decimal TOTAL_DESCUENTOS;
    private decimal NETO;

    /// <summary>
    /// A missing unit discount counts as 0. Example: price 5000, discount 500 and quantity 3 give
    /// DescuentoTotal 1500 and ValorTotal 13500.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal valorUnitario = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
        item.ValorTotal = valorUnitario * item.Cantidad;
    }

    #endregion

    /// <summary>
    /// Dropdown index 0 maps to the company client type and index 1 to the person type; any other
    /// index leaves IdTipoCliente unchanged.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0) // Empresa
        {
            documento.IdTipoCliente = 1003; // Cliente estado activo empresa, se consume de la db de asp
        }
        else if (TipoCliente.value == 1) // Persona
        {
            documento.IdTipoCliente = 1004; // Cliente estado activo persona, se consume de la db de asp
        }
    }
    
    public PosHandler POS;
    
    /// <summary>
    /// Shows a response message in the output label; LimpiarFormulario blanks it again.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        Output_Text.text = _string;
    }

    /// <summary>
    /// Null entries in Botones are skipped.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (var g in Botones)
        {
            if (g != null)
            {
                g.SetActive(false);
            }
        }
    }
}
