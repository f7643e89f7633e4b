using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clase para que el vendedor pueda dar de alta una nueva caja (POS) o modificarla
/// </summary>
/// <remarks>
/// 
/// GameEvents:
/// - Modal
/// 
/// </remarks>

public class VistaCaja : MonoBehaviour
{
    //Private//
    private CajaViewModel cajaActual = new CajaViewModel();
    private Caja CajaSeleccionada = new Caja();

    [SerializeField] private TMP_Text Titulo;
    [SerializeField] private Campo NombreCaja_field;
    [SerializeField] private Campo Sucursal_field;


    [Header("Dropdown")]
    [Space]

    [SerializeField]
    private DropdownControllerWithSearch SucursalDropdown;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;


    [Header("Botones")]
    [Space]

    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;


    /// <summary>
    /// Metodo que se activa cuando se activa el GameObject. Valida y actualiza el dropdown de sucursales
    /// </summary>
    /// <remarks>
    /// 
    /// - PopulateDropdownSucursales()
    /// </remarks>
    public void OnEnable()
    {
        PopulateDropdownSucursales();
    }

    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> sucursales = DataManager.Instance.sucursales.Select(sucursal => new DropdownOption(sucursal.Nombre, sucursal.id)).ToList();
        SucursalDropdown.SetOptions(sucursales);
    }
    /// <summary>
    /// Metodo que carga en el formulario los datos de la caja seleccionada y activa el modo GUARDAR
    /// </summary>
    /// <remarks>
    /// 
    /// - SetInput()
    ///
    /// </remarks>
    public void ModificarCaja(int id)
    {
        CajaSeleccionada = DataManager.Instance.ObtenerCajaPorId(id);
        cajaActual.Id = CajaSeleccionada.Id;
        SucursalDropdown.SelectById(CajaSeleccionada.IdSucursal);
        NombreCaja_field.SetInput(CajaSeleccionada.NombreCaja);
        DesactivarBotones();
        BotonGuardar.SetActive( true );
    }

    /// <summary>
    /// Metodo que vuelve a los campos a sus valores predeterminados y activa el modo ALTA
    /// </summary>
    /// <remarks>
    /// 
    /// - LimpiarInput()
    ///
    /// </remarks>
    public void FormularioAltaCaja()
    {
        cajaActual = new CajaViewModel();
        LimpiarCampos();
        DesactivarBotones();
        BotonAlta.SetActive(true);
    }

    /// <summary>
    /// Metodo que vuelve a los campos a sus valores predeterminados
    /// </summary>
    /// <remarks>
    /// 
    /// - LimpiarInput()
    ///
    /// </remarks>
    public void LimpiarCampos()
    {
        NombreCaja_field.LimpiarInput();
        Sucursal_field.LimpiarInput();
        SucursalDropdown.CerrarDropdown();
    }

    /// <summary>
    /// Metodo que valida el input de los campos del formulario
    /// </summary>
    /// <remarks>
    /// 
    ///Emmite un mensaje de error si el input es erroneo
    ///- Nombre caja
    ///- Sucursal
    ///</remarks>
    /// <returns>
    /// Un booleano true o false si todos los campos son validos"
    /// </returns>
    public bool ValidarCaja()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";
        if(!string.IsNullOrEmpty(NombreCaja_field.GetInput()))
        {
            cajaActual.NombreCaja = NombreCaja_field.GetInput();
        }
        else
        {
            warning += " Debe ingresar un nombre para la Caja,";
            valido = false;
        }
        if (SucursalDropdown.SelectedId == null)
        {
            warning += " Debe seleccionar una Sucursal,";
            valido = false;
        }
        else
        {
            cajaActual.IdSucursal = (int)SucursalDropdown.SelectedId;
        }
        return valido;
    }

    /// <summary>
    /// Alta de caja en base de datos
    /// </summary>
    /// <remarks>
    /// 
    /// - send model to server
    /// @returns emite por el canal modal un mensaje de validación
    ///
    /// </remarks>
    public void AltaCaja()
    {
        if (ValidarCaja())
        {
                ApiController.Instance.ActualizarCaja(cajaActual);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Metodo para desactivar la totalidad de los botones
    /// </summary>
    /// <remarks>
    /// 
    ///- Botones: botones que serán desactivados
    ///
    /// </remarks>
    public void DesactivarBotones()
    {
        foreach (GameObject btn in Botones)
        {
            btn.SetActive(false);
        }
    }

}
