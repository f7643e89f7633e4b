using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaFactura : MonoBehaviour
{
    // Propiedad para verificar si esta fila ya tiene un Item asociado
    public Item ItemAsociado { get; private set; } // Referencia al Item correspondiente

    // Método para vincular un ItemAsociado con esta fila
    public void VincularItem(Item item)
    {
        ItemAsociado = item;
    }

    public TMP_Text Number_Text;
    public TMP_InputField CodInterno_Input;
    public TMP_InputField CodProveedor_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField PrecioUnitario_Input;
    public TMP_InputField Descuento_Input;
    public TMP_InputField Cantidad_Input;
    public TMP_InputField Valor_Input;
    public TMP_InputField[] Inputs;
    public int? idProducto;

    private decimal precioUnitario;
    private decimal totalDescuento;
    private decimal valorTotal;

    private string Descripccion = "";
    private string codInterno = "";
    private string codProveedor = "";

    public int cantidadItem = 1;

    public TMP_Dropdown Ubicacion;
    public FacturaHandler Handler;

    [SerializeField] public Image Background;

    private List<DropdownOption> ubicacionOptions = new List<DropdownOption>(); // Opciones para el dropdown
    public GameEventStringSO Modal;

    public Button Quitar;
    public Button Buscar;

    private void OnEnable()
    {
        PoblarUbicaciones();
    }

    public void AgregarNavegacion()
    {
        Handler.navigation.AgregarInputFields(Inputs);
    }
    void Start()
    {
        Cantidad_Input.text = cantidadItem.ToString();
    }

    private void OnDisable()
    {
        Handler.navigation.QuitarInputFields(Inputs);
    }

    // Método para poblar el Dropdown con las ubicaciones de la sucursal
    public void PoblarUbicaciones()
    {
        // Obtén la sucursal activa en el contexto del usuario
        int idSucursalActual = DataManager.Instance.sucursalActual.id;

        // Lista de ubicaciones specific para la sucursal activa
        List<UbicacionStock> ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(idSucursalActual).ToList();

        if (ubicaciones.Count <= 0)
        {
            Debug.LogWarning($"No se encontraron ubicaciones activas para la sucursal con ID {idSucursalActual}.");
            return;
        }

        // Limpiar opciones anteriores
        Ubicacion.ClearOptions();
        ubicacionOptions.Clear();

        // Crear opciones para el Dropdown
        List<TMP_Dropdown.OptionData> options = new();

        foreach (var ubicacion in ubicaciones)
        {
            var option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            ubicacionOptions.Add(option);
            options.Add(new TMP_Dropdown.OptionData(option.Text));
        }

        // Actualizar las opciones en el Dropdown
        Ubicacion.AddOptions(options);

        // Seleccionar la primera opción por defecto (opcional)
        if (ubicacionOptions.Count > 0)
        {
            Ubicacion.value = 0;
            Ubicacion.RefreshShownValue();
        }
    }

    // Método para obtener el IdUbicacionStock seleccionado en el Dropdown
    public int? ObtenerIdUbicacionSeleccionada()
    {
        // Obtén el índice seleccionado en el Dropdown
        int selectedIndex = Ubicacion.value;

        // Validar que el índice sea válido
        if (selectedIndex >= 0 && selectedIndex < ubicacionOptions.Count)
        {
            return ubicacionOptions[selectedIndex].Id;
        }

        // Si no hay una selección válida, retornar null
        return null;
    }

    // Método para seleccionar una ubicación específica por su ID
    public void EstablecerUbicacionPorId(int idUbicacion)
    {
        // Buscar el índice en `ubicacionOptions` de la ubicación con el Id correspondiente
        int index = ubicacionOptions.FindIndex(option => option.Id == idUbicacion);

        if (index >= 0)
        {
            // Actualizamos el Dropdown UI para que refleje la selección
            Ubicacion.value = index;
            Ubicacion.RefreshShownValue();
        }
    }



    // Limpiar campos de entrada
    public void ClearFields()
    {
        Descripcion_Input.text = "";
        PrecioUnitario_Input.text = "";
        Descuento_Input.text = "";
        Cantidad_Input.text = "";
        Valor_Input.text = "";
    }

    #region Getters

    public decimal GetPrecioUnitario()
    {
        if (decimal.TryParse(PrecioUnitario_Input.text.Replace(".", ""), out decimal precioUnitario))
        {
            this.precioUnitario = precioUnitario;
        }
        return this.precioUnitario;
    }

    public decimal GetTotalDescuento()
    {
        if (decimal.TryParse(Descuento_Input.text.Replace(".", ""), out decimal descuento))
        {
            this.totalDescuento = descuento;
        }
        return this.totalDescuento;
    }


    public decimal GetTotal()
    {
        if (decimal.TryParse(Valor_Input.text.Replace(".", ""), out decimal valorTotal))
        {
            this.valorTotal = valorTotal;
        }
        return this.valorTotal;
    }

    #endregion
    // Método para bloquear la edición de los InputField
    public void BloquearEdicion()
    {
        Ubicacion.interactable = false;
        Quitar.interactable = false;
        Buscar.interactable = false;

        foreach (TMP_InputField input in Inputs)
        {
            input.interactable = false; // Deshabilitar la interacción con el InputField
        }

    }


    #region Setters
    public int GetCantidadItem()
    {
        return cantidadItem;
    }

    // Método para incrementar la cantidad
    public void IncrementarCantidad()
    {
        cantidadItem++;
        Cantidad_Input.text = cantidadItem.ToString(); // Actualiza el texto visible
    }

    // Método para decrementar la cantidad
    public void DecrementarCantidad()
    {
        cantidadItem = Mathf.Max(1, cantidadItem - 1); // Evita que sea menor que 1
        Cantidad_Input.text = cantidadItem.ToString(); // Actualiza el texto visible
    }

    // Método para actualizar manualmente la cantidad desde un InputField
    public void UpdateCantidad(string text)
    {
        if (int.TryParse(text, out int newCantidad))
        {

            cantidadItem = newCantidad; // Actualiza la cantidad lógica
            Cantidad_Input.text = cantidadItem.ToString();
            AutoCalcularValor();
        }
        else
        {
            Debug.LogError("El texto ingresado no es un número válido.");
        }
    }

    public void UpdatePrecioUnitario(string text)
    {
        UpdateNumericFieldWithCaret(text, ref precioUnitario, PrecioUnitario_Input);
        AutoCalcularValor();
    }

    public void UpdateDescuento(string text)
    {
        UpdateNumericFieldWithCaret(text, ref totalDescuento, Descuento_Input);
        AutoCalcularValor();
    }

    public void UpdateValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref valorTotal, Valor_Input);
        AutoCalcularValor();
    }

    private void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
    {
        int caretPos = inputField.stringPosition;

        string newText = "";
        foreach (char c in text)
            if (char.IsDigit(c)) newText += c;

        if (long.TryParse(newText, out long number))
        {
            field = number;
            string formattedText = field.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
            int dotsDifference = formattedText.Length - newText.Length;
            inputField.text = formattedText;

            int newCaretPos = caretPos + dotsDifference;
            inputField.stringPosition = Mathf.Clamp(newCaretPos, 0, inputField.text.Length);
        }
        else
        {
            field = 0;
            inputField.text = "0";
            inputField.stringPosition = 1;
        }
    }

    public void AutoCalcularValor()
    {
        decimal precio = this.GetPrecioUnitario();
        decimal descuento = this.GetTotalDescuento();
        int cantidad = cantidadItem;

        precioUnitario = precio;

        if (precioUnitario <= 0)
        {
            descuento = 0;
            Descuento_Input.text = descuento.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
        }
        totalDescuento = descuento;
        valorTotal = (precio * cantidad) - descuento;

        Valor_Input.text = valorTotal.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
        Handler.CalcularTotales();
    }
    public void SetDescripcion(string desc)
    {
        this.Descripccion = desc;
        Descripcion_Input.text = desc;
    }

    public string GetDescripcion()
    {
        return Descripccion;
    }

    // Métodos para establecer los códigos en la propiedad y en el InputField
    public void SetCodigoInterno(string cod)
    {
        this.codInterno = cod;
        CodInterno_Input.text = cod; // Mostrar el código en el InputField
    }

    public string GetCodigoInterno()
    {
        return CodInterno_Input.text.Trim();
    }

    public void SetCodigoProveedor(string cod)
    {
        this.codProveedor = cod;
        CodProveedor_Input.text = cod; // Mostrar el código en el InputField
    }

    public string GetCodigoProveedor()
    {
        return codProveedor;
    }

    #endregion

    public void BuscarProductoYActualizar()
    {
        string codigoInterno = CodInterno_Input.text.Trim();
        string codigoProveedor = CodProveedor_Input.text.Trim();

        Producto producto = null;

        // Prioridad 1: CodigoInterno + CodigoProveedor (nueva condición)
        if (!string.IsNullOrEmpty(codigoInterno) && !string.IsNullOrEmpty(codigoProveedor))
        {
            producto = DataManager.Instance.productos
                .FirstOrDefault(p => p.CodigoInterno != null && p.CodigoProveedor != null &&
                                     p.CodigoInterno.Equals(codigoInterno, System.StringComparison.OrdinalIgnoreCase) &&
                                     p.CodigoProveedor.Equals(codigoProveedor, System.StringComparison.OrdinalIgnoreCase));
        }

        // Si no se encontró un producto, intentar buscar por solo CodigoInterno
        if (producto == null && !string.IsNullOrEmpty(codigoInterno))
        {
            producto = DataManager.Instance.productos
                .FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(codigoInterno, System.StringComparison.OrdinalIgnoreCase));
        }

        // Si no se encontró un producto, intentar buscar por solo CodigoProveedor
        if (producto == null && !string.IsNullOrEmpty(codigoProveedor))
        {
            producto = DataManager.Instance.productos
                .FirstOrDefault(p => p.CodigoProveedor != null && p.CodigoProveedor.Equals(codigoProveedor, System.StringComparison.OrdinalIgnoreCase));
        }

        // 3. Si se encontró un producto, actualizar la información
        if (producto != null)
        {
            // Actualizar los campos del producto
            this.SetCodigoProveedor(producto.CodigoProveedor ?? string.Empty);
            this.SetCodigoInterno(producto.CodigoInterno ?? string.Empty);
            this.SetDescripcion(producto.DescripcionProducto);
            this.idProducto = producto.Id;


            // Actualizar el ItemAsociado
            ItemAsociado.Codigo = idProducto;
        }
        else
        {
            // Mostrar mensaje si no se encontró ningún producto
            Modal.Raise("No se encontró un producto que coincida con los criterios de búsqueda.");
        }
    }


    public void EliminarFila()
    {
        // Si Handler ya es una referencia, remueve esta fila
        Handler?.RemoverFila(this);
    }
}
