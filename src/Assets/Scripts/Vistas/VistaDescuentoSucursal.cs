using TMPro;
using UnityEngine;

/// <summary>
/// Clase para que el vendedor pueda dar de alta un nuevo descuento general para la totalidad de productos y servicios de una
/// sucursal. Tambien puede desactivar o eliminar un descuento de sucursal
/// </summary>
/// <remarks>
/// 
/// GameEvents:
/// - @var Modal emite mensaje de alerta desde variable GameEventStringSO
/// 
/// </remarks>
public class VistaDescuentoSucursal : MonoBehaviour
{

    //Private//
    private Descuento descuentoModificado = new Descuento();
    private ViewModelDescuentoSucursal descuentoSucursal = new ViewModelDescuentoSucursal();
    private Descuento descuentoSucursalSeleccionado = new Descuento();

    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private Campo DescripccionDescuento_field;
    [SerializeField] private Campo Procentaje_field;
    [SerializeField] private Campo[] Campos;
    public TMP_Dropdown AltaOBaja;

    private float PorcentajeIngresado;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;


    [Header("Botones")]
    [Space]

    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAltaDescuentoSucursal;
    [SerializeField] private GameObject BotonModificarDescuentoSucursal;

    /// <summary>
    /// Metodo que activa eventos cuando el usuario haga cambios en el dropdown de valor binario a Alta
    /// </summary>
    /// <remarks>
    /// 
    /// Al activrse el eventos onValueChanged valida si el cambio es en el dropwdon de baja o alta y llama al metodo AsignarAltaOBaja()
    /// - emite @event ojValueChanged para detectar los cambios en el valor del dropdown
    /// - @call OnTipoAltaChanged() llama al metodo cuando se activa el evento
    /// - @call AsignarAltaOBaja() 
    /// 
    /// </remarks>
    private void OnEnable()
    {
        AltaOBaja.onValueChanged.AddListener(OnTipoAltaChanged);
    }

    /// <summary>
    /// Metodo que remueve el evento cuando se desactiva el componente
    /// </summary>
    /// <remarks>
    /// 
    /// - deja de escuchar el @event onValueChanged del dropdown
    /// - @call OnTipoAltaChanged() deja de llamarse cuando cambia el valor
    /// 
    /// </remarks>
    private void OnDisable()
    {
        AltaOBaja.onValueChanged.RemoveListener(OnTipoAltaChanged);
    }

    /// <summary>
    /// Metodo que asigna el valor a el descuento a modificar segun el caso
    /// </summary>
    /// <remarks>
    /// 
    /// Si en el caso que el dropdown fuere a modificar el estado enviar al server un mensaje de Alta (value 0), si fuere Baja mandar un falso al estado
    /// - @call AsignarAltaOBaja() se activa cuando se presiona el boton de modificar
    /// - @fdescuentoModificado actualiza el estado a modificar segun el caso
    /// </remarks>
    private void OnTipoAltaChanged(int value)
    {
        AsignarAltaOBaja();
    }
    public void AsignarAltaOBaja()
    {
        // Lógica para manejar el cambio en el dropdown
        if(AltaOBaja.value == 0)
        {
            descuentoModificado.Estado = true;
        }
        if (AltaOBaja.value == 1)
        {
            Debug.LogWarning("BAJA ESTADO");

            descuentoModificado.Estado = false;
        }
    }

    /// <summary>
    /// Método que inicializa los valores del formulario para crear un descuento general para la sucursal
    /// </summary>
    /// <remarks>
    /// 
    /// Crea una nueva instancia del descuento vinculado con una sucursal.
    /// - @var descuentoSucursal guarda la nueva instancia del descuento
    /// - @var TituloText.text titulo del popup del descuento
    /// </remarks>
    public void FormularioAltaDescuentoSucursal()
    {
        TituloText.text = "Crear Descuento";
        descuentoSucursal = new ViewModelDescuentoSucursal();
        AltaOBaja.gameObject.SetActive(false);
        LimpiarFormulario();
        DesactivarBotones();
        BotonAltaDescuentoSucursal.SetActive(true);
    }

    /// <summary>
    /// Método que modifica los valores del formulario del descuento de la sucursal
    /// </summary>
    /// <remarks>
    /// 
    /// El id que llega desde la vista es el de descuento, se guarda en una variable el descuento buscado por su id y se desactiva los botones necesarios en el formulario para mostrar solo el adecuado
    /// - @call ObtenerdescuentoPorId() obtiene el descuento desde el Data Manager a traves del id recibido de la vista
    /// - @fBotonModificarDescuentoSucursal activa el boton correspondiente
    /// - @var TituloText.text titulo del popup del descuento
    /// </remarks>
    public void FormularioModificarDescuentoSucursal(int id)
    {
        TituloText.text = "Modificar Descuento";
        descuentoSucursalSeleccionado = DataManager.Instance.ObtenerDescuentoSucursalPorId(id);
        PorcentajeIngresado = descuentoSucursalSeleccionado.PorcentajeDescuento;
        AltaOBaja.gameObject.SetActive(true);
        AltaOBaja.value = 0;
        AltaOBaja.RefreshShownValue();
        DesactivarBotones();
        BotonModificarDescuentoSucursal.SetActive(true);
        descuentoModificado.Estado = true;
        DescripccionDescuento_field.SetInput(descuentoSucursalSeleccionado.NombreDescuento);
        Procentaje_field.SetInput(descuentoSucursalSeleccionado.PorcentajeDescuento.ToString());
    }

    /// <summary>
    /// Método que valida y confirma el alta del descuento descuento sobre la sucursal actual
    /// </summary>
    /// <remarks>
    /// 
    /// Llama al metodo para validar el modo de alta del descuento, confirma este estado con el backend y emite mensajes de error por el canal Modal
    /// - @call ValidarAlatDescuentoSucursal() Valida el descuento desde el formulario
    /// - @call CrearDescuentoSucursal() Confirma el alta con el backend
    /// - emite mensaje de alerta por el canal de @var Modal <see cref="UIController.AlertManager"/>
    ///</remarks> 
    public void AltaDescuentoSucursal()
    {
        if (ValidarAlatDescuentoSucursal())
        {
            ApiController.Instance.CrearDescuentoSucursal(descuentoSucursal);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
    private bool ValidarAlatDescuentoSucursal()
    {
        bool Valido = true;
        warning = "";
        if (int.TryParse(Procentaje_field.GetInput(), out int number))
        {
            if (number >= 1 && number <= 99)
            {
                PorcentajeIngresado = number;
            }
            else
            {
                PorcentajeIngresado = 0;
            }
        }
        else
        {
            PorcentajeIngresado = 0;
        }
        if (DescripccionDescuento_field.GetInput() != "")
        {
            descuentoSucursal.NombreDescuento = DescripccionDescuento_field.GetInput();
        }
        else
        {
            warning += "Debe escribir un nombre para el descuento,";
            Valido = false;
        }
        if (PorcentajeIngresado != 0)
        {
            descuentoSucursal.PorcentajeDescuento = PorcentajeIngresado;
        }
        else
        {
            warning += "Debe ingresar un porcetaje de descuento mayor a 0,";
            Valido = false;
        }
        descuentoSucursal.IdSucursal = DataManager.Instance.sucursalActual.id;
        descuentoSucursal.SinTermino = true;
        descuentoSucursal.Estado = true;
        return Valido;
    }

    /// <summary>
    /// Método que valida y confirma la modificación del descuento sobre la sucursal actual
    /// </summary>
    /// <remarks>
    /// 
    /// Llama al metodo para validar el modo de modificación del descuento, confirma este estado con el backend y emite mensajes de error por el canal Modal
    /// - @call ValidarModificarDescuentoSucusarl() Valida el descuento desde el formulario
    /// - @call CrearOModificarDescuento() Confirma la modificación con el backend
    /// - emite mensaje de alerta por el canal de @var Modal <see cref="UIController.AlertManager"/>
    ///</remarks> 
    public void ModificarDescuentoSucusarl()
    {
        if (ValidarModificarDescuentoSucusarl())
        {
            ApiController.Instance.CrearOModificarDescuento(descuentoModificado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
    private bool ValidarModificarDescuentoSucusarl()
    {
        bool Valido = true;
        warning = "";
        if (int.TryParse(Procentaje_field.GetInput(), out int number))
        {
            if (number >= 1 && number <= 99)
            {
                PorcentajeIngresado = number;
            }
            else
            {
                PorcentajeIngresado = 0;
            }
        }
        else
        {
            PorcentajeIngresado = 0;
        }
        if (DescripccionDescuento_field.GetInput() != "")
        {
            descuentoModificado.NombreDescuento = DescripccionDescuento_field.GetInput();
        }
        else
        {
            warning += "Debe escribir un nombre para el descuento,";
            Valido = false;
        }
        if (PorcentajeIngresado != 0)
        {
            descuentoModificado.PorcentajeDescuento = PorcentajeIngresado;
        }
        else
        {
            warning += "Debe ingresar un porcetaje de descuento mayor a 0,";
            Valido = false;
        }
        descuentoModificado.Id = descuentoSucursalSeleccionado.Id;
        descuentoModificado.IdSucursal = DataManager.Instance.sucursalActual.id;
        descuentoModificado.SinTermino = true;
        if (AltaOBaja.value == 0)
        {
            descuentoModificado.Estado = true;
        }
        else if (AltaOBaja.value == 1)
        {
            Debug.LogWarning("BAJA ESTADO");
            descuentoModificado.Estado = false;
            Valido = true;
        }
        return Valido;
    }

    /// <summary>
    /// Metodo que llama a la función de cada uno de los campos del formualrio llamados campos
    /// </summary>
    /// <remarks>
    /// 
    /// - @var campos es el que arreglo que tiene en su interior cada uno de los campos que tiene el formulario, el cual es llamado Campos
    /// - se ejecuta el metodo se llama al metodo para limpiar el imput field de cada uno de los Campos
    ///
    /// </remarks>
    public void LimpiarFormulario()
    {
        foreach (var campos in Campos)
        {
            campos.LimpiarInput();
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
