using TMPro;
using UnityEngine;


/// <summary>
/// Clase para que el vendedor pueda modificar, añadir y quitar descuentos vinculados a productos y servicios
/// </summary>
/// <remarks>
/// 
/// GameEvents:
/// - @var Modal emite mensaje de alerta desde variable GameEventStringSO
/// 
/// </remarks>
/// 
public class VistaDescuento : MonoBehaviour
{
    //Private//
    private CrearDescuentoYRelacionarServicioViewModel DescuentoServicio = new CrearDescuentoYRelacionarServicioViewModel();
    private CrearDescuentoYRelacionarProductoViewModel DescuentoProducto = new CrearDescuentoYRelacionarProductoViewModel();
    private DescuentoActivoServicioViewModel descuentoServicioSelecionado = new DescuentoActivoServicioViewModel();
    private DescuentoActivoProductoViewModel descuentoProductoSelecionado = new DescuentoActivoProductoViewModel();
    /// <summary>
    /// This one instance is shared by the product and service modify flows and is never recreated.
    /// Each validator overwrites its fields, and a field that fails its check keeps whatever an
    /// earlier form left in it.
    /// </summary>
    private Descuento descuentoModificado = new Descuento();
    private Producto productoSelecionado = new Producto();
    private Servicio servicioSelecionado = new Servicio();

    [SerializeField] private TMP_Text TituloText;

    [Header("Datos Produco o Servicio")]
    [Space]
    [SerializeField] private TMP_Text CodInterno_text;
    [SerializeField] private TMP_Text Descripcion_text;
    [SerializeField] private TMP_Text Nombre_text;
    [SerializeField] private TMP_Text PrecioActual_text;
    [SerializeField] private TMP_Text Descuento_text;
    [SerializeField] private TMP_Text ValorConDescuento_text;
    [SerializeField] private Campo DescripccionDescuento_field;
    [SerializeField] private Campo Procentaje_field;
    [SerializeField] private Campo[] Campos;
    public TMP_Dropdown AltaOBaja;

    /// <summary>
    /// A value of 0 means no valid percentage has been calculated yet. All four validators treat 0
    /// as missing, so only the Calcular methods can make a form pass.
    /// </summary>
    private float PorcentajeIngresado;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Each failing check appends a message ending in a comma. The Alta and Modificar methods then
    /// swap the last comma for a period.
    /// </summary>
    private string warning;


    [Header("Botones")]
    [Space]

    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAltaDescuentoServicio;
    [SerializeField] private GameObject BotonModificarDescuentoServicio;
    [SerializeField] private GameObject BotonCalcularDescuentoServicio;
    [SerializeField] private GameObject BotonAltaDescuentoProducto;
    [SerializeField] private GameObject BotonCalcularDescuentoProducto;
    [SerializeField] private GameObject BotonModificarDescuentoProducto;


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
        // Registering here and removing in OnDisable keeps a single listener on AltaOBaja, however
        // many times the popup is shown and hidden.
        AltaOBaja.onValueChanged.AddListener(OnTipoAltaChanged);
    }

    /// <summary>
    /// Metodo que remueve el evento cuando se desactiva el componente
    /// </summary>
    /// <remarks>
    /// 
    /// Al activrse el eventos onValueChanged valida si el cambio es en el dropwdon de baja o alta y llama al metodo AsignarAltaOBaja()
    /// - emite @event ojValueChanged para dejar de detectar
    /// - @call OnTipoAltaChanged() llama al metodo cuando se activa el evento
    /// @returns 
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
        // The value argument is ignored. AsignarAltaOBaja reads AltaOBaja.value itself, so it
        // gives the same result whether it is called from the event or from a button.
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
    /// Método que inicializa los valores del formulario para crear un descuento relacionado a un servicio
    /// </summary>
    /// <remarks>
    /// 
    /// Encuentra el servicio en la variable Data Manager y desactiva los toggles y los input fields correspondientes a la vista. Activa el formulario para ingresar una descripción para el servicio, 
    /// el procentaje en decimal y los campos para visualizar los descuentos segun el calculo del precio total
    /// - @call PopulateServicio() llena los campos con el servicio seleccionado @var DataManager.Instance.ServicioConsultado
    /// - @call LimpiarProducto() limpia los campos de datos del producto o servicio
    /// - @call LimpiarFormulario() limpia los campos con valor @var DescuentoProducto
    /// - @call DesactivarBotones() desactiva los botones de los formularios <see cref="DesactivarBotones()"/>
    /// - @fBotonAltaDescuentoServicio activa el boton de la vista que se senceuntra detro del arreglo para asignarlo al formulario de cracion <see cref="DesactivarBotones()"/>
    /// - @fBotonCalcularDescuentoServicio activa el boton de la vista que se senceuntra detro del arreglo para asignarlo al formulario de cracion
    /// - @var TituloText.text titulo del popup del descuento
    /// </remarks>
    public void FormularioAltaDescuentoServicio()
    {
        TituloText.text = "Crear Descuento";
        // A new view model on every open keeps the name and percentage of an earlier alta from
        // carrying over.
        DescuentoServicio = new CrearDescuentoYRelacionarServicioViewModel();
        servicioSelecionado = DataManager.Instance.ServicioConsultado;
        // The percentage is reset, so saving without pressing calcular fails with the percentage
        // message.
        PorcentajeIngresado = 0;
        // The dropdown is hidden for alta because ValidarAltaDescuentoServicio always sends Estado
        // as true.
        AltaOBaja.gameObject.SetActive(false);
        // The form is cleared before it is filled. Reversing the two calls would blank the service
        // data just shown.
        LimpiarProducto();
        LimpiarFormulario();
        PopulateServicio();
        // DesactivarBotones hides every entry in Botones, so the buttons for this form must be
        // activated after it.
        DesactivarBotones();
        BotonAltaDescuentoServicio.SetActive(true);
        BotonCalcularDescuentoServicio.SetActive(true);
    }

    /// <summary>
    /// Metodo que llena los campos en el formulario con los datos del servicio seleccionado
    /// </summary>
    /// <remarks>
    /// 
    /// Servicio seleccionador se filtra de la variable @var DataManager.Instance.ServicioConsultado los campos se rellenan con los siguientes valores:
    /// - @var CodInterno_text con te.Id
    /// - @var Descripcion_text con servicioSelecionado.Descripcion
    /// - @var Nombre_text con servicioSelecionado.Nombre
    /// - @var PrecioActual_text con servicioSelecionado.Precio
    /// </remarks>
    public void PopulateServicio()
    {
        CodInterno_text.text = servicioSelecionado.Id.ToString() + "";
        Descripcion_text.text = servicioSelecionado.Descripcion;
        Nombre_text.text = servicioSelecionado.Nombre;
        PrecioActual_text.text = servicioSelecionado.Precio.ToString();
    }

    /// <summary>
    /// Método que modifica los valores del formulario del descuento de un servicio
    /// </summary>
    /// <remarks>
    /// 
    /// El id que llega desde la vista es el de descuento, se rellena el campo que muestra los precio en el formulario, se guarda en una variable el descuento buscado por su id y se desactiva los botones necesarios en el formulario para mostrar solo el adecuado
    /// - @call ObtenerdescuentoPorId() obtiene el descuento desde el Data Manager a traves del id recibido de la vista
    /// - @call PopulateServicio() Luena el formulario con la información del servicio recibida
    /// - @fBotonModificarDescuentoServicio activa el boton correspondiente
    /// 
    /// </remarks>
    public void FormularioModificarDescuentoServicio(int id)
    {
        TituloText.text = "Modificar Descuento";
        PrecioActual_text.gameObject.SetActive(true);
        descuentoServicioSelecionado = DataManager.Instance.ObtenerDescuentoServicioParticularPorId(id);
        servicioSelecionado = DataManager.Instance.ServicioConsultado;
        // Nothing is calculated here, so the loaded percentage only counts after calcular is
        // pressed. Until then, saving fails the percentage check unless Baja is chosen.
        PorcentajeIngresado = 0;
        AltaOBaja.gameObject.SetActive(true);
        // When the index actually changes, setting value raises onValueChanged while the listener
        // is registered. This runs AsignarAltaOBaja, and Estado is set to true again further down
        // in any case.
        AltaOBaja.value = 0;
        // This updates the dropdown caption to match the index that was just set.
        AltaOBaja.RefreshShownValue();
        PopulateServicio();
        DesactivarBotones();
        BotonModificarDescuentoServicio.SetActive(true);
        BotonCalcularDescuentoServicio.SetActive(true);
        descuentoModificado.Estado = true;
        // The modify form fills its fields from the selected discount instead of calling
        // LimpiarFormulario.
        DescripccionDescuento_field.SetInput(descuentoServicioSelecionado.NombreDescuento);
        Procentaje_field.SetInput(descuentoServicioSelecionado.ProcentajeDescuento.ToString());
    }

    /// <summary>
    /// Método que inicializa los valores del formulario para crear un descuento relacionado a un producto
    /// </summary>
    /// <remarks>
    /// 
    /// Encuentra el producto en la variable Data Manager y desactiva los toggles y los input fields correspondientes a la vista. Activa el formulario para ingresar una descripción para el producto, 
    /// el procentaje en decimal y los campos para visualizar los descuentos segun el calculo del precio total
    /// - @call PopulateProducto() llena los campos con el producto seleccionado
    /// - @call LimpiarProducto() limpia los campos de datos del producto
    /// - @call LimpiarFormulario() limpia los campos con valor @var DescuentoProducto
    /// - @call DesactivarBotones() desactiva los botones de los formularios <see cref="DesactivarBotones()"/>
    /// - @fBotonAltaDescuentoProducto activa el boton de la vista que se senceuntra detro del arreglo para asignarlo al formulario de cracion <see cref="DesactivarBotones()"/>
    /// - @fBotonCalcularDescuentoProducto activa el boton de la vista que se senceuntra detro del arreglo para asignarlo al formulario de cracion
    /// - @var TituloText.text titulo del popup del descuento
    /// </remarks>
    public void FormularioAltaDescuentoProducto()
    {
        TituloText.text = "Crear Descuento";
        PrecioActual_text.gameObject.SetActive(true);
        DescuentoProducto = new CrearDescuentoYRelacionarProductoViewModel();
        productoSelecionado = DataManager.Instance.ProductoConsultado;
        PorcentajeIngresado = 0;
        AltaOBaja.gameObject.SetActive(false);
        AltaOBaja.value = 0;
        AltaOBaja.RefreshShownValue();
        LimpiarProducto();
        LimpiarFormulario();
        PopulateProducto();
        DesactivarBotones();
        BotonAltaDescuentoProducto.SetActive(true);
        BotonCalcularDescuentoProducto.SetActive(true);
        CalcularDescuentoServicio();

    }

    /// <summary>
    /// Metodo que llena los campos en el formulario con los datos del producto seleccionado
    /// </summary>
    /// <remarks>
    /// 
    /// Producto seleccionador se filtra de la variable @var DataManager.Instance.ProductoConsultado los campos se rellenan con los siguientes valores:
    /// - @var CodInterno_text con te.CodigoInterno
    /// - @var Descripcion_text con servicioSelecionado.DescripcionProducto
    /// - @var Nombre_text con servicioSelecionado.NombreCorto
    /// - @var PrecioActual_text con DataManager.Instance.NegocioConsultado.PrecioFinal
    ///</remarks> 
    public void PopulateProducto()
    {
        CodInterno_text.text = productoSelecionado.CodigoInterno;
        Descripcion_text.text = productoSelecionado.DescripcionProducto;
        Nombre_text.text = productoSelecionado.NombreCorto;
        // The price shown comes from NegocioConsultado.PrecioFinal, not from productoSelecionado.
        // CalcularDescuentoProducto uses the same value, so the shown price and the calculated one
        // agree.
        PrecioActual_text.text = DataManager.Instance.NegocioConsultado.PrecioFinal.ToString();
    }

    /// <summary>
    /// Metodo limpiar campos del formualario viculados a los descuentos
    /// </summary>
    /// <remarks>
    /// 
    /// Limpia los siguientes campos:
    /// - @var CodInterno_text
    /// - @var Descripcion_text 
    /// - @var Nombre_text 
    /// - @var PrecioActual_text 
    /// </remarks>
//Limpia los datos en el formulario del descuento de prodcutos
public void LimpiarProducto()
    {
        CodInterno_text.text = "";
        Descripcion_text.text = "";
        Nombre_text.text = "";
        PrecioActual_text.text = "";
    }

    /// <summary>
    /// Método que modifica los valores del formulario del descuento de un producto
    /// </summary>
    /// <remarks>
    /// 
    /// El id que llega desde la vista es el de descuento, se rellena el campo que muestra los precio en el formulario, se guarda en una variable el descuento buscado por su id y se desactiva los botones necesarios en el formulario para mostrar solo el adecuado
    /// - @call ObtenerdescuentoPorId() obtiene el descuento desde el Data Manager a traves del id recibido de la vista
    /// - @call PopulateProducto() Luena el formulario con la información del producto recibida
    /// - @fBotonModificarDescuentoProducto activa el boton correspondiente
    /// - @var TituloText.text titulo del popup del descuento
    /// </remarks>
    public void FormularioModificarDescuentoProducto(int id)
    {
        TituloText.text = "Modificar Descuento";
        PrecioActual_text.gameObject.SetActive(true);
        descuentoProductoSelecionado = DataManager.Instance.ObtenerDescuentoProductoParticularPorId(id);
        productoSelecionado = DataManager.Instance.ProductoConsultado;
        AltaOBaja.gameObject.SetActive(true);
        AltaOBaja.value = 0;
        AltaOBaja.RefreshShownValue();
        PopulateProducto();
        DesactivarBotones();
        BotonModificarDescuentoProducto.SetActive(true);
        BotonCalcularDescuentoProducto.SetActive(true);
        descuentoModificado.Estado = true;
        DescripccionDescuento_field.SetInput(descuentoProductoSelecionado.NombreDescuento);
        Procentaje_field.SetInput(descuentoProductoSelecionado.PorcentajeDescuento.ToString());
        // This must come after SetInput so the loaded percentage is parsed and stored in
        // PorcentajeIngresado. Because of that, the product discount can be saved without pressing
        // calcular.
        CalcularDescuentoProducto();
    }

    /// <summary>
    /// Método que valida el formulario para alta del descuento sobre el producto el cual se envia al servidor
    /// </summary>
    /// <remarks>
    /// 
    /// Llama al metodo para validar el descuento, confirma el descuento con el backend y sencas los posible alertas por el canal de Modal
    /// - @call ValidarAltaDescuentoProducto() Valida el descuento desde el formulario
    /// - @call CrearDescuentoYRelacionarProducto() Confirma el descuento con el backend y crea el descuento activo
    /// - emite mensaje de alerta por el canal de @var Modal <see cref="UIController.AlertManager"/>
    /// </remarks>
    public void AltaDescuentoProducto()
    {
        if (ValidarAltaDescuentoProducto())
        {
            ApiController.Instance.CrearDescuentoYRelacionarProducto(DescuentoProducto);
        }
        else
        {
            // warning is never empty here, because every check that returns false has appended a
            // message. Example: with both checks failing, the trailing comma of "...mayor a 0,"
            // becomes a period. The two messages stay joined by a comma with no space.
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
    /// <summary>
    /// Método que valida los valores enviados en el formulario
    /// </summary>
    /// <remarks>
    /// 
    /// Verifica si el porcentage no sea 0, verifica que exista un nombre para el descuento y anexa el ID de la sucursal, estado y sintermino y el id del producto vinculado
    /// - @FDescuentoProducto Se rellenan los valores
    /// @returns 
    /// </remarks>
    private bool ValidarAltaDescuentoProducto()
    {
        bool Valido = true;
        warning = "";
        if(DescripccionDescuento_field.GetInput() != "")
        {
            DescuentoProducto.NombreDescuento = DescripccionDescuento_field.GetInput();
        }
        else
        {
            warning += "Debe escribir un nombre para el descuento,";
            Valido = false;
        }
        // PorcentajeIngresado is set only by the Calcular methods, never from the field text. The
        // value sent is therefore the last one calculated, and later edits to the field count only
        // after recalculating.
        if (PorcentajeIngresado != 0)
        {
            DescuentoProducto.PorcentajeDescuento = PorcentajeIngresado;
        }
        else
        {
            warning += "Debe calcular un porcetaje de descuento mayor a 0,";
            Valido = false;
        }
        // These fields are filled even when validation fails. The object is only sent when Valido
        // is true.
        DescuentoProducto.IdSucursal = DataManager.Instance.sucursalActual.id;
        // Every new product discount is created active and with no end date.
        DescuentoProducto.SinTermino = true;
        DescuentoProducto.Estado = true;
        DescuentoProducto.IdProducto = productoSelecionado.Id;
        
        return Valido;
    }

    /// <summary>
    /// Método que valida y confirma la modificación del descuento sobre el producto
    /// </summary>
    /// <remarks>
    /// 
    /// Llama al metodo para validar el modo de modificación del descuento, confirma este estado con el backend y emite mensajes de error por el canal Modal
    /// - @call ValidarModificarDescuentoProducto() Valida el descuento desde el formulario
    /// - @call CrearOModificarDescuento() Confirma la modificación con el backend
    /// - emite mensaje de alerta por el canal de @var Modal <see cref="UIController.AlertManager"/>
    ///</remarks> 
    public void ModificarDescuentoProducto()
    {
        if (ValidarModificarDescuentoProducto())
        {
            // descuentoModificado is sent as the shared instance, and it is reused on the next
            // modify.
            ApiController.Instance.CrearOModificarDescuento(descuentoModificado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
    private bool ValidarModificarDescuentoProducto()
    {
        bool Valido = true;
        warning = "";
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
            warning += "Debe calcular un porcetaje de descuento mayor a 0,";
            Valido = false;
        }
        // The Id from the selected discount makes this a change to that existing discount.
        descuentoModificado.Id = descuentoProductoSelecionado.IdDescuento;
        descuentoModificado.IdSucursal = DataManager.Instance.sucursalActual.id;
        descuentoModificado.SinTermino = true;
        // Choosing Baja forces Valido to true. A deactivation is therefore sent even with an empty
        // name or a zero percentage, and those fields keep their previous values.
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
    /// Método que valida y calcula el descuento en formato decimal a partir del porcentaje ingresado en el formulario
    /// </summary>
    /// <remarks>
    /// 
    /// Obtiene el valor ingresado en el formulario en el campo de porcentaje, asigna el valor a la variable porcentaje ingresado y calcula el descuento y la diferencia sobre el precio ya seteado en 
    /// la variable del DataManager
    /// - @val:Assets/Scripts/Vistas/VistaDescuento.cs "Procentaje_field.GetInput()" obtiene el valor del campo porcentaje
    /// - @var PorcentajeIngresado asigna el valor convertido en int a la variable
    /// - @var DataManager.Instance.NegocioConsultado.PrecioFinal obtiene el valor seteado en el data manager
    /// - @var Descuento_text.text retorna el valor del descuento calculado
    /// - @var ValorConDescuento_text.text retorna el valor del precio final calculado
    /// - Valida que el número ingresado en el campo no sea > 99, < 1 y que no sea un valor en type string
    /// </remarks>
    public void CalcularDescuentoProducto()
    {
        // int.TryParse only accepts whole numbers, so input like "15.5" or "15%" falls to the
        // reset branch.
        if (int.TryParse(Procentaje_field.GetInput(), out int number))
        {
            // The range 1 to 99 excludes 0 and 100. Both are reset to 0, which the validators then
            // reject.
            if(number >= 1 && number <= 99)
            {
                PorcentajeIngresado = number;
                decimal total = DataManager.Instance.NegocioConsultado.PrecioFinal;
                // The cast comes before the division because in int arithmetic 15 / 100 is 0.
                // Example: PrecioFinal 1999 at 15 gives 0.15, a discount of 299.85 and a total of
                // 1699.15.
                decimal Descuento = total * ((decimal)number / 100);
                decimal TotalConDescuento = total - Descuento;
                // F0 shows no decimals, so the example above displays "300" and "1699". The reset
                // branches show two decimals instead.
                Descuento_text.text = Descuento.ToString("F0");
                ValorConDescuento_text.text = TotalConDescuento.ToString("F0");
            }
            else
            {
                // Resetting to 0 stops an earlier valid percentage from being submitted after the
                // field was changed to an invalid value.
                PorcentajeIngresado = 0;
                Descuento_text.text = "0.00";
                ValorConDescuento_text.text = (DataManager.Instance.NegocioConsultado.PrecioFinal).ToString("0.00");
            }
        }
        else
        {
            PorcentajeIngresado = 0;
            Descuento_text.text = "0.00";
            ValorConDescuento_text.text = (DataManager.Instance.NegocioConsultado.PrecioFinal).ToString("0.00");
        }
    }

    /// <summary>
    /// Método que valida y calcula el descuento en formato decimal a partir del porcentaje ingresado en el formulario
    /// </summary>
    /// <remarks>
    /// 
    /// Obtiene el valor ingresado en el formulario en el campo de porcentaje, asigna el valor a la variable porcentaje ingresado y calcula el descuento y la diferencia sobre el precio del servicio seleccionado
    /// - @val:Assets/Scripts/Vistas/VistaDescuento.cs "Procentaje_field.GetInput()" obtiene el valor del campo porcentaje
    /// - @var PorcentajeIngresado asigna el valor convertido en int a la variable
    /// - @var servicioSelecionado.Precio obtiene el precio del servicio seleccionado
    /// - @var Descuento_text.text retorna el valor del descuento calculado
    /// - @var ValorConDescuento_text.text retorna el valor del precio final calculado
    /// - Valida que el número ingresado en el campo no sea > 99, < 1 y que no sea un valor en type string
    /// </remarks>
    public void CalcularDescuentoServicio()
    {
        if (int.TryParse(Procentaje_field.GetInput(), out int number))
        {
            if (number >= 1 && number <= 99)
            {
                PorcentajeIngresado = number;
                // The base here is the service's own price rather than
                // NegocioConsultado.PrecioFinal.
                decimal total = servicioSelecionado.Precio;
                // As in the product method, the cast to decimal must come before dividing by 100,
                // or the rate becomes 0.
                decimal Descuento = total * ((decimal)number / 100);
                decimal TotalConDescuento = total - Descuento;
                Descuento_text.text = Descuento.ToString("F0");
                ValorConDescuento_text.text = TotalConDescuento.ToString("F0");
            }
            else
            {
                PorcentajeIngresado = 0;
                Descuento_text.text = "0.00";
                ValorConDescuento_text.text = (DataManager.Instance.NegocioConsultado.PrecioFinal).ToString("0.00");
            }
        }
        else
        {
            PorcentajeIngresado = 0;
            Descuento_text.text = "0.00";
            ValorConDescuento_text.text = (DataManager.Instance.NegocioConsultado.PrecioFinal).ToString("0.00");
        }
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
        // LimpiarInput is called on every entry of Campos, which is assigned in the inspector.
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

    /// <summary>
    /// Método que valida el formulario para alta del descuento sobre el servicio el cual se envia al servidor
    /// </summary>
    /// <remarks>
    /// 
    /// Llama al metodo para validar el descuento, confirma el descuento con el backend y sencas los posible alertas por el canal de Modal
    /// - @call ValidarAltaDescuentoServicio() Valida el descuento desde el formulario
    /// - @call CrearDescuentoYRelacionarServicio() Confirma el descuento con el backend y crea el descuento activo
    /// - emite mensaje de alerta por el canal de @var Modal <see cref="UIController.AlertManager"/>
    /// </remarks>
    public void AltaDescuentoServicio()
    {
        if (ValidarAltaDescuentoServicio())
        {
            // Only a valid form is sent. After the call, the view model keeps its values until the
            // next alta form replaces it.
            ApiController.Instance.CrearDescuentoYRelacionarServicio(DescuentoServicio);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
    private bool ValidarAltaDescuentoServicio()
    {
        bool Valido = true;
        warning = "";
        if (DescripccionDescuento_field.GetInput() != "")
        {
            DescuentoServicio.NombreDescuento = DescripccionDescuento_field.GetInput();
        }
        else
        {
            warning += "Debe escribir un nombre para el descuento,";
            Valido = false;
        }
        if (PorcentajeIngresado != 0)
        {
            DescuentoServicio.PorcentajeDescuento = PorcentajeIngresado;
        }
        else
        {
            warning += "Debe calcular un porcetaje de descuento mayor a 0,";
            Valido = false;
        }
        DescuentoServicio.IdSucursal = DataManager.Instance.sucursalActual.id;
        // Every new service discount is created active and with no end date.
        DescuentoServicio.SinTermino = true;
        DescuentoServicio.Estado = true;
        DescuentoServicio.IdServicio = servicioSelecionado.Id;

        return Valido;
    }

    /// <summary>
    /// Método que valida y confirma la modificación del descuento sobre el servicio
    /// </summary>
    /// <remarks>
    /// 
    /// Llama al metodo para validar el modo de modificación del descuento, confirma este estado con el backend y emite mensajes de error por el canal Modal
    /// - @call ValidarModificarDescuentoServicio() Valida el descuento desde el formulario
    /// - @call CrearOModificarDescuento() Confirma la modificación con el backend
    /// - emite mensaje de alerta por el canal de @var Modal <see cref="UIController.AlertManager"/>
    ///</remarks> 
    public void ModificarDescuentoServicio()
    {
        if (ValidarModificarDescuentoServicio())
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
    private bool ValidarModificarDescuentoServicio()
    {
        bool Valido = true;
        warning = "";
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
            warning += "Debe calcular un porcetaje de descuento mayor a 0,";
            Valido = false;
        }
        // The Id from the selected service discount makes this a change to that existing discount.
        descuentoModificado.Id = descuentoServicioSelecionado.IdDescuento;
        descuentoModificado.IdSucursal = DataManager.Instance.sucursalActual.id;
        descuentoModificado.SinTermino = true;
        // As in the product flow, Baja forces Valido to true, so a deactivation goes through
        // despite a failed name or percentage check.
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

}
