using UnityEngine;

/// <summary>
/// Clase para que el vendedor pueda dar de alta nuevos cargos extra al total de la venta
/// </summary>
/// <remarks>
/// 
/// GameEvents:
/// - @var Modal emite mensaje de alerta desde variable GameEventStringSO
/// - @var CargoExtra emite valor y descripcion del cargo extra desde la variable GameEventIntStringSO
/// 
/// </remarks>

public class VistaCargoExtra : MonoBehaviour
{

    private string warning;
    private string descripcion;
    private int valor;

    public Campo descripccionInput;
    public Campo valorInput;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    public GameEventIntStringSO CargoExtra;


    /// <summary>
    /// Metodo que vuelve a los campos a sus valores predeterminados
    /// </summary>
    /// <remarks>
    /// 
    /// - LimpiarInput()
    ///
    /// </remarks>
    public void FormularioCargoExtra()
    {
        descripcion = "";
        valor = 0;
        descripccionInput.LimpiarInput();
        valorInput.LimpiarInput();
    }

    /// <summary>
    /// Metodo que valida el input de los campos del formulario
    /// </summary>
    /// <remarks>
    /// 
    ///Emmite un mensaje de error si el input es erroneo
    ///- Valor
    ///- Descripcion
    ///@returns
    /// Un booleano true o false si todos los campos son validos"
    ///</remarks>
    /// 
    public bool ValidarCargoExtra()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";
        if (!string.IsNullOrEmpty(valorInput.GetInput()))
        {
            try
            {
                if(!int.TryParse(valorInput.GetInput().Replace(".", ""), out valor) || valor <= 0)
                {
                    warning += "Debe ingresar un valor mayor a 0, ";
                    valido = false;
                }
            }
            catch
            {
                warning += "El valor ingresado no es un número válido, ";
                valido = false;
            }
        }
        else
        {
            warning += "Debe ingresar un valor mayor a 0, ";
            valido = false;
        }

        if (descripcion == "")
        {
            warning += "Debre ingresar una Descripccin para el cargo, ";
            valido = false;
        }

        return valido;
    }

    /// <summary>
    /// Metodo que escucha por evento onValueChanged el texto ingresado en el campo y actualiza el valor de la variable
    /// </summary>
    /// <remarks>
    /// 
    ///Escucha el evento onValueChanged en el textbox
    ///@var descripcion actualiza el valor ingresado en el inputfield
    /// </remarks> 
    public void UpdateDescripcion(string _string)
    {
        descripcion = _string;
    }

    /// <summary>
    /// Metodo que emite mensajes de error en caso de encontrar valores vacios en el formulario y confirma los valores del cargo extra
    /// </summary>
    /// <remarks>
    /// 
    ///-Valida los valores del formulario con el metodo ValidarCargoExtra()
    ///-emite mensaje de wrning por el canal Modal @returns
    ///-emite los valores del cargo extra con el evento "GameEventIntStringSO CargoExtra" @returns
    /// 
    /// </remarks>
    public void AgregarCargoExtra()
    {
        if (ValidarCargoExtra())
        {
            CargoExtra.Raise(valor, descripcion);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 2);
            warning += ".";
            Modal.Raise(warning);
        }
    }

}
