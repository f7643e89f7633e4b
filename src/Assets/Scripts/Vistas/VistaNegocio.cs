using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
/// <summary>
/// Business screen for one product in one sucursal: costs, margin, suggested price, and IVA and
/// neto from the sale price. It loads stock, invoices and discounts through the handlers and sends
/// a new negocio to the API.
/// </summary>
public class VistaNegocio : MonoBehaviour {
    
        [SerializeField]
        private TMP_Text Titulo;

    [Header("Producto")]
    [Space]
    [SerializeField] private TMP_Text NombreProducto_Text; // Para mostrar el Nombre del Producto
    [SerializeField] private TMP_Text DescripcionProducto_Text; // Para mostrar la Descripcion del Producto
    [SerializeField] private TMP_Text CodInterno_Text;
    [Header("Negocio")]
    [Space]
    [SerializeField] private TMP_Text NegocioOutText; 
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown; // Para seleccionar Sucursal 
    [SerializeField] private TMP_Text CostoTotalText; // Para mostrar el costo total del producto
    private CultureInfo cultura = new CultureInfo("es-CL");
    public float porcentajeIVA;

    [SerializeField] private Campo CostoFactura_field; // Costo factura neto del producto 
    [SerializeField] private Campo LeyRep_field; // Valor de la ley REP del producto
    [SerializeField] private Campo LeyRep_Porcentaje_field; // Porcentaje de la ley REP del producto
    [SerializeField] private Campo Flete_field; // Valor del Flete del producto
    [SerializeField] private Campo Flete_Porcentaje_field; // Porcentaje del Flete del producto
    [SerializeField] private Campo Credito_Procentaje_field; // Porcentaje de ganancia por Credito del producto
    [SerializeField] private Campo Variacion_Porcentaje_field; // Porcentaje de ganancia por Variacion por control del producto
    [SerializeField] private Campo OtrosCostos_field; // Otros costos extras del Producto
    [SerializeField] private Campo Margen_Porcentaje_field; // Margen por unidad en porcentaje del producto
    [SerializeField] private Campo PrecioVentaPublico_field; // Precio de venta publico del producto
    
    [SerializeField] private TMP_Text IVA_Text; // Texto que muestra el IVA a pagar
    [SerializeField] private TMP_Text NETO_Text; // Texto que muestra el NETO del producto
    [SerializeField] private TMP_Text MARGEN_Text; // Margen generado por el producto
    [SerializeField] private TMP_Text PRECIOSUGERIDO_Text; //Sugerencia de precio en base a funcion 
    [SerializeField] private Campo[] CamposNegocio; // Campos en general 

    //Costos declarados
    private decimal CostoNetoFactura; // Almacena el costo de la factura neto
    private float LeyRepPorcentaje; // Almacena el porcentaje de la ley REP 
    private decimal leyRepValor; // Almacena el valor correspondiente de la ley REP
    private float FletePorcentaje; // Almacena el porcentaje de el flete
    private decimal fleteValor; // Almacena el valor de flete calculado
    private float CreditoPorcentaje; // Porcentaje de el crédito
    private float VariacionPorcentaje; // Porcentaje da la variación
    private decimal OtrosCostos; // Almacena otros costos que no esten contemplados
    private decimal CostoTotal; // Almacena el costo total del producto
    //---------------------------------------------------
    private float MargenIngresado;
    private decimal Margen; // Margen calculado a partir del costo total
    //----------------------------------------------------
    private decimal PrecioVentaSugerido; // Precio de venta sugerido calculado
    private decimal IvaCalculado; // Almacena el IVA calculado a partir de la venta al publico
    private decimal PrecioVentaFinal; // Almacena el precio de venta final del producto
    private decimal ValorNeto; // Almacena el neto calculado a partir de la venta al publico

    private AltaNegocioViewModel NegocioIngresado = new AltaNegocioViewModel(); // Instancia del objeto  a ingresar

    //Handlers
    public StockNegocioHandler stockHanlder;
    public DescuentoNegocioHandler descuentosHandler;
    public FacturasNegocioHandler facturaHandler;
    // Botones 
    public GameObject BotonCrearDescuento;

    // Eventos
    [Header("Eventos")]
    [Space]
    public GameEventSO OnCargaScreen;  // Cambiar al cargar la info
    public GameEventIntSO VerRotacionStock; // Abrir ventana de Rotación
    public GameEventStringSO Modal;  // Eventos de modal compartido

    private string warning; // Texto de aviso
    private Producto ProductoSeleccionado; // Variable que almacena los datos del producto recibido
    private int IdProductoSeleccionado; // Almacena el ID del producto recibido
    private int IdSucursalSeleccionada; // Almacena el id de la sucursal seleccionada

    public void CambiarSucursal()
    {
        if (ValidarCambioDeSursal())
        {
            // SelectedId.Value is reached only after validation has rejected null and -1.
            DataManager.Instance.AsignarSucursal(SucursalDropdown.SelectedId.Value);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public void VerRotacionDelProducto()
    {
        // Requires ModificarNegocio to have set ProductoSeleccionado.
        VerRotacionStock.Raise(ProductoSeleccionado.Id); // Obtenemos la informacion relacionada a la rotación
    }

    private bool ValidarCambioDeSursal()
    {
        bool cambioValido = true;
        warning = "";

        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Sucursal para operar.";
            cambioValido = false;
        }

        return cambioValido;
    }

    /// <summary>
    /// The order matters. Old values are cleared first. ProductoSeleccionado must be set before
    /// anything reads its Id. The dropdown must be filled before SelectById, and the sucursal
    /// selected before SolicitarNegocioProducto reads SelectedId. The discount button stays hidden
    /// until PopulateNegocio finds a negocio.
    /// </summary>
    public void ModificarNegocio(int _id)
    {
        LimpiarFormularioNegocio();
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        DataManager.Instance.ProductoConsultado = ProductoSeleccionado;

        BotonCrearDescuento.SetActive(false);

        PopulateProductoData(); // Rellena los datos generales del producto
        PopulateDropdownSucursales(); // Rellena el dropDown para seleccionar la sucursal

        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);//Selecciona por defecto la sucursal con la cual se esta trabajando

        SolicitarNegocioProducto();

        SolicitarStock();

        SolicitarFacturas();

    }

    public void PopulateProductoData()// Redellena la informacion generar del producto seleccionado
    {
        NombreProducto_Text.text = ProductoSeleccionado.NombreCorto;
        DescripcionProducto_Text.text = ProductoSeleccionado.DescripcionProducto;
        CodInterno_Text.text = ProductoSeleccionado.CodigoInterno;
    }



    /// <summary>
    /// Removes the fixed 19% IVA from the sale price: 11900 gives neto 10000 and IVA 1900. For a
    /// price ≤ 0, neto and IVA become 0 but the shown texts are not refreshed.
    /// </summary>
    public void CalcularNetoIva() // Se activa el cambiar el campo de venta público. Calcula el IVA y el neto del producto
    {
        // Obtener el precio de venta público ingresado
        decimal PrecioVenta;
        if (decimal.TryParse(PrecioVentaPublico_field.GetInput(),
                NumberStyles.Any,
                cultura,
                out PrecioVenta))
        {
           PrecioVentaFinal = PrecioVenta;

            // Validar que el precio de venta sea válido
            if (PrecioVentaFinal <= 0)
            {
                Modal.Raise("No es posible calcular IVA y Neto con un Precio de Venta menor o igual a 0.");
                ValorNeto = IvaCalculado = 0;
                return;
            }

            decimal porcentajeIva = 19m; // IVA fijo del 19%
            ValorNeto = PrecioVentaFinal / (1 + (porcentajeIva / 100m));
            IvaCalculado = PrecioVentaFinal - ValorNeto;

            // Actualizar los textos de la interfaz
            ActualizarTextos();
        }
        else
        {
            Modal.Raise("Error al Recaclular IVA y Neto, revise parametros faltantes.");
            PrecioVentaFinal = 0;
            ValorNeto = 0;
            IvaCalculado = 0;

            ActualizarTextos(); // Actualiza a 0 los valores mostrados
        }
    }

    public void CalcularMargen() // Se activa al cambiar Precio venta publico, o al modificar el Margen
    {
        CalcularCosto();

        // Margen ingresado, si no es válido, se asigna 0
        MargenIngresado = 0;
        // The margin is parsed with the current culture. Margen is recomputed only when it parses.
        if (float.TryParse(Margen_Porcentaje_field.GetInput(), out float margenIngresado))
        {    MargenIngresado = margenIngresado;
            // Calcular el margen en valor absoluto
            Margen = CostoTotal * ((decimal)MargenIngresado / 100);
        }

        // Ahora calculamos el precio de venta sugerido con la función CalcularPrecioSugerido
        CalcularPrecioSugerido();

        // Actualiza la UI con los nuevos valores calculados
        ActualizarTextos();
    }

    /// <summary>
    /// Goes through CalcularMargen, which recomputes cost, margin and suggested price in that
    /// order.
    /// </summary>
    public void RecalcularCosto()
    {
        CalcularMargen();
        
    }

    public void AsignarCostoDesUltimaFactura()
    {
        // Written with es-CL so CalcularCosto reads the amount back.
        CostoFactura_field.SetInput(facturaHandler.GetCostoCostoUltimaFactura().ToString(cultura));
        RecalcularCosto();

    }

    /// <summary>
    /// Empty or unparseable inputs count as 0. Every percentage applies to CostoNetoFactura alone,
    /// not to a running total, and the fixed flete and ley REP amounts are added on top. E.g.
    /// factura 10000, flete 500, LeyRep 2%, crédito 3% gives 11000.
    /// </summary>
    public void CalcularCosto()// Ejecutar al cambiar un valor en los costos
    {
        decimal AuxCostoNetoFactura;
        // With es-CL and NumberStyles.Any, "." reads as the thousands separator and "," as the
        // decimal one, so "1.234.567" parses as 1234567.
        CostoNetoFactura = decimal.TryParse(CostoFactura_field.GetInput(),
          NumberStyles.Any,
          cultura,
          out AuxCostoNetoFactura) ? AuxCostoNetoFactura : 0m;

        decimal AuxFleteValor;
        fleteValor = decimal.TryParse(Flete_field.GetInput(),
           NumberStyles.Any,
           cultura,
           out AuxFleteValor) ? AuxFleteValor : 0m;

        decimal AuxLeyRepValor;
        leyRepValor = decimal.TryParse(LeyRep_field.GetInput(),
          NumberStyles.Any,
          cultura,
          out AuxLeyRepValor) ? AuxLeyRepValor : 0m;


        decimal AuxOtrosCostos;
        OtrosCostos = decimal.TryParse(OtrosCostos_field.GetInput(),
         NumberStyles.Any,
         cultura,
         out AuxOtrosCostos) ? AuxOtrosCostos : 0m;


        // Percentages are parsed with the current culture, not es-CL as the amounts are.
        float AuxLeyRepPorcentaje;
        LeyRepPorcentaje = float.TryParse(LeyRep_Porcentaje_field.GetInput(), out AuxLeyRepPorcentaje) ? AuxLeyRepPorcentaje : 0;

        float AuxFletePorcentaje;
        FletePorcentaje = float.TryParse(Flete_Porcentaje_field.GetInput(), out AuxFletePorcentaje) ? AuxFletePorcentaje : 0;

        float AuxCreditoPorcentaje;
        CreditoPorcentaje = float.TryParse(Credito_Procentaje_field.GetInput(), out AuxCreditoPorcentaje) ? AuxCreditoPorcentaje : 0;

        float AuxVariacionPorcentaje;
        VariacionPorcentaje = float.TryParse(Variacion_Porcentaje_field.GetInput(), out AuxVariacionPorcentaje) ? AuxVariacionPorcentaje : 0;

        // Calcular el costo total, asegurándose de que CostoTotal sea de tipo decimal
        decimal ValorLeyRep = CostoNetoFactura * ((decimal)LeyRepPorcentaje / 100);
        decimal ValorFlete = CostoNetoFactura * ((decimal) FletePorcentaje / 100);
        decimal ValorCredito = CostoNetoFactura * ((decimal)CreditoPorcentaje / 100);
        decimal ValorVariacion = CostoNetoFactura * ((decimal)VariacionPorcentaje / 100);
        CostoTotal = CostoNetoFactura + fleteValor + leyRepValor + OtrosCostos +
                             ValorLeyRep + ValorFlete + ValorCredito + ValorVariacion;

        // Mostrar el costo total calculado en la consola
        Debug.Log($"El costo total calculado es: {CostoTotal}");
    }
  
    public void ActualizarTextos() // Actualiza los campos que muestran informacion calculada del producto por cambios en precios o costos
    {
        //Margen
        MARGEN_Text.text = Math.Round(Margen).ToString("N0", cultura);

        // IVA calculado
        IVA_Text.text = Math.Round(IvaCalculado).ToString("N0", cultura);

        // Neto calculado
        NETO_Text.text = Math.Round(ValorNeto).ToString("N0", cultura);

        // Costo total calculado
        CostoTotalText.text = Math.Round(CostoTotal).ToString("N0", cultura);

        // Precio de venta sugerido
        PRECIOSUGERIDO_Text.text = Math.Round(PrecioVentaSugerido).ToString("N0", cultura);
    }

    /// <summary>
    /// Suggested price = CostoTotal × 1.19 × (1 + margin/100), e.g. 10000 at 30% gives 15470.
    /// Without a positive margin only the 1.19 applies. With CostoTotal ≤ 0 the previous suggestion
    /// stays and a modal is raised.
    /// </summary>
    public void CalcularPrecioSugerido() // Calcula el precio de venta sugerido
    {
        if (CostoTotal > 0) // Asegurarse de que el costo total sea mayor que 0
        {
            // Calcular el precio de venta sugerido con el margen
            decimal PrecioVentaSugerido = CostoTotal * (decimal)1.19;

            

            // Si el margen es mayor a 0, aplicar el margen
            if (MargenIngresado > 0)
            {
                // Aplicar el margen al costo total
                PrecioVentaSugerido *= (1 + ((decimal)MargenIngresado / 100)); // Convertir el margen a decimal 
            }

            this.PrecioVentaSugerido = PrecioVentaSugerido;
            Debug.Log($"El precio de venta sugerido es: {PrecioVentaSugerido}");
        }
        else
        {
            // Mostrar un mensaje de error si el costo total es 0 o menor
            Modal.Raise("El costo total debe ser mayor que 0 para calcular el precio de venta sugerido.");
        }
    }
    
    // Llenado Lista Entidades
    public void SolicitarNegocioProducto()
    {
        // This value, captured at request time, is what ValidarAltaNegocio sends. Later changes to
        // the dropdown do not change it until the next request.
        IdSucursalSeleccionada = SucursalDropdown.SelectedId.Value;
        // Cleared before the request so the previous product's negocio cannot be shown in place of
        // this one.
        DataManager.Instance.NegocioConsultado = null; // Limpiar negocio anterior

        // Invocar el evento OnCargaScreen que mostrará el LoadPanel
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerUltimoNegocio(ProductoSeleccionado.Id, IdSucursalSeleccionada);
    }

    public void PopulateNegocio()
    {
        if (DataManager.Instance.NegocioConsultado == null)
        {
            NegocioOutText.text = "No hay valores de negocio encontrados para este producto";
            BotonCrearDescuento.SetActive(false);
        }
        else
        {
            BotonCrearDescuento.SetActive(true);
            NegocioOutText.text = "";
            
            // Stored values are copied back into the fields. Decimals are written with es-CL so
            // CalcularCosto's es-CL parse reads them back. Percentages use the current culture,
            // the same one float.TryParse uses.
            CostoNetoFactura = DataManager.Instance.NegocioConsultado.CostoFacturaNeto;
            CostoTotal = DataManager.Instance.NegocioConsultado.CostoTotal;
            PrecioVentaFinal = DataManager.Instance.NegocioConsultado.PrecioFinal;
            decimal NetoAux = CostoNetoFactura;
            decimal PrecioVentaAux =PrecioVentaFinal;
            decimal LeyREPAux = DataManager.Instance.NegocioConsultado.LeyRep;
            float LeyREPPorcentajeAux = DataManager.Instance.NegocioConsultado.LeyRepPorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.LeyRepPorcentaje.Value : 0;
            float FletePorcentajeAux = DataManager.Instance.NegocioConsultado.FletePorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.FletePorcentaje.Value : 0;
            decimal FleteAux = DataManager.Instance.NegocioConsultado.Flete;
            float CreditoPorcentajeAux = DataManager.Instance.NegocioConsultado.CreditoPorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.CreditoPorcentaje.Value : 0;
            float VariacionAux = (float)DataManager.Instance.NegocioConsultado.VariacionPorcentaje.Value;
            decimal OtrosCostosAux = DataManager.Instance.NegocioConsultado.OtrosCostos;
            float MargenAux = (float)DataManager.Instance.NegocioConsultado.Margen.Value;
            
            CostoFactura_field.SetInput(NetoAux.ToString(cultura));
            LeyRep_field.SetInput(LeyREPAux.ToString(cultura));
            LeyRep_Porcentaje_field.SetInput(LeyREPPorcentajeAux.ToString());
            Flete_field.SetInput(FleteAux.ToString(cultura));
            Flete_Porcentaje_field.SetInput(FletePorcentajeAux.ToString());
            Credito_Procentaje_field.SetInput(CreditoPorcentajeAux.ToString());
            Variacion_Porcentaje_field.SetInput(VariacionAux.ToString());
            OtrosCostos_field.SetInput(OtrosCostosAux.ToString(cultura));
            Margen_Porcentaje_field.SetInput(MargenAux.ToString());
            PrecioVentaPublico_field.SetInput(PrecioVentaAux.ToString(cultura));

            ValorNeto = PrecioVentaFinal / 1.19m;
            IvaCalculado = PrecioVentaFinal - ValorNeto;
            // This margin is neto minus total cost, which differs from CalcularMargen's CostoTotal
            // × percent. E.g. price 11900 and cost 8000 give neto 10000 and Margen 2000.
            Margen = ValorNeto - CostoTotal;
            MargenIngresado = MargenAux;
            // Calcula el precio de venta sugerido con el margen ya seteado.
            if (CostoTotal > 0) // Asegurarse de que el costo total sea mayor que 0
            {
                // Calcular el precio de venta sugerido con el margen
                decimal PrecioVentaSugerido = CostoTotal * (decimal)1.19;

                

                // Si el margen es mayor a 0, aplicar el margen
                if (MargenIngresado > 0)
                {
                    // Aplicar el margen al costo total
                    PrecioVentaSugerido *= (1 + ((decimal)MargenIngresado / 100)); 
                }

                
                this.PrecioVentaSugerido = PrecioVentaSugerido;
                Debug.Log($"El precio de venta sugerido es: {PrecioVentaSugerido}");
            }
            else
            {
                // Mostrar un mensaje de error si el costo total es 0 o menor
                Debug.LogError("El costo total debe ser mayor que 0 para calcular el precio de venta sugerido.");
            }


            //Solicitar info referente a descuentos
            SolicitarDescuentos();


        }
        


        // Runs in both branches. With no negocio, it shows whatever values are currently stored.
        ActualizarTextos();
    }

    public void SolicitarFacturas()
    {
        facturaHandler.SolicitarFacturas(ProductoSeleccionado.Id);
    }

    public void SolicitarDescuentos()
    {
        descuentosHandler.SolicitarDescuentos(ProductoSeleccionado.Id);
    }

    public void SolicitarStock()
    {
        stockHanlder.SolicitarStock(ProductoSeleccionado.Id);
    }
    // Manejo de Negocio

    public void AltaNegocio()
    {
        

        
        if (ValidarAltaNegocio())
        {
            ApiController.Instance.AltaNegocio(NegocioIngresado); // Envía el objeto a la API
            

        }
        else
        {
            
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public void RespuestaNegocio(string mensaje)
    {
        NegocioOutText.text = mensaje;
    }

    /// <summary>
    /// CalcularCosto and CalcularNetoIva run first because CostoTotal, ValorNeto and IvaCalculado,
    /// checked below, come from them. CalcularNetoIva can raise its own modal before this warning
    /// does.
    /// </summary>
    public bool ValidarAltaNegocio()
    {
        bool flagCampos = true; // Variable para comprobar si todos los datos están correctos
        NegocioIngresado = new AltaNegocioViewModel(); // Objeto que almacena los datos ingresados

        // Configurar IDs principales
        NegocioIngresado.IdProducto = ProductoSeleccionado.Id; // Validado en ModificarNegocio
        NegocioIngresado.IdSucursal = IdSucursalSeleccionada; // Extraído del dropdown

        // Calcular costos y neto/iva antes de obtener los valores
        CalcularCosto();
        CalcularNetoIva();

        // Obtener valores actuales de los campos
        string auxCostoNetoFactura = CostoFactura_field.GetValue();
        string auxLeyRepValor = LeyRep_field.GetValue();
        string auxFleteValor = Flete_field.GetValue();
        string auxLeyRepPorcentaje = LeyRep_Porcentaje_field.GetValue();
        string auxFletePorcentaje = Flete_Porcentaje_field.GetValue();
        string auxCreditoPorcentaje = Credito_Procentaje_field.GetValue();
        string auxVariacionPorcentaje = Variacion_Porcentaje_field.GetValue();
        string auxOtrosCostos = OtrosCostos_field.GetValue();
        string auxPrecioVentaFinal = PrecioVentaPublico_field.GetValue();
        string auxMargen = Margen_Porcentaje_field.GetValue();

        // Because of this header the warning is never empty. Each required failure appends text
        // ending in ",", which AltaNegocio turns into ".".
        warning = "Revisar los siguientes valores : "; // Reiniciar el texto de advertencia

        // Validación y asignación de campos opcionales (valores por defecto si están vacíos)
        NegocioIngresado.LeyRep = auxLeyRepValor != "" ? (decimal.TryParse(auxLeyRepValor, NumberStyles.Any, cultura, out decimal auxLeyRepDec) ? auxLeyRepDec : 0) : 0;
        NegocioIngresado.Flete = auxFleteValor != "" ? (decimal.TryParse(auxFleteValor, NumberStyles.Any, cultura, out decimal auxFleteDec) ? auxFleteDec : 0) : 0;
        NegocioIngresado.LeyRepPorcentaje = auxLeyRepPorcentaje != "" ? (float?)(float.TryParse(auxLeyRepPorcentaje, out float aux) ? aux : 0) : 0;
        NegocioIngresado.FletePorcentaje = auxFletePorcentaje != "" ? (float?)(float.TryParse(auxFletePorcentaje, out float auxFlete) ? auxFlete : 0) : 0;
        NegocioIngresado.CreditoPorcentaje = auxCreditoPorcentaje != "" ? (float?)(float.TryParse(auxCreditoPorcentaje, out float auxCredito) ? auxCredito : 0) : 0;
        NegocioIngresado.VariacionPorcentaje = auxVariacionPorcentaje != "" ? (float?)(float.TryParse(auxVariacionPorcentaje, out float auxVariacion) ? auxVariacion : 0) : 0;
        NegocioIngresado.OtrosCostos = auxOtrosCostos != "" ? (decimal.TryParse(auxOtrosCostos, NumberStyles.Any, cultura, out decimal auxOtrosDec) ? auxOtrosDec : 0) : 0;

        // Validación y asignación de campos obligatorios
        if (auxCostoNetoFactura != "" && decimal.TryParse(auxCostoNetoFactura, NumberStyles.Any, cultura, out decimal auxCostoNeto))
        {
            NegocioIngresado.CostoFacturaNeto = auxCostoNeto;
        }
        else
        {
            warning += "Costo neto factura no se puede enviar vacio,";
            flagCampos = false;
        }

        // Only exactly 0 is rejected; a negative cost total passes.
        if (CostoTotal != 0)
        {
            NegocioIngresado.CostoTotal = CostoTotal;
        }
        else
        {
            warning += "Precio costo, no se puede enviar vacio,";
            flagCampos = false;
        }

        if (float.TryParse(auxMargen, out float auxMargenTry))
        {
            NegocioIngresado.Margen = auxMargenTry;
        }
        else
        {
            warning += "Margen, no se pude enviar vacio,";
            flagCampos = false;
        }

        if (ValorNeto != 0)
        {
            NegocioIngresado.Neto = ValorNeto;
        }
        else
        {
            warning += "Precio neto, no puede ser 0,";
            flagCampos = false;
        }

        if (IvaCalculado != 0)
        {
            NegocioIngresado.Iva = IvaCalculado;
        }
        else
        {
            warning += "Valor IVA, no puede ser 0,";
            flagCampos = false;
        }

        if (auxPrecioVentaFinal != "" && decimal.TryParse(auxPrecioVentaFinal, NumberStyles.Any, cultura, out decimal auxPrecioFinal))
        {
            NegocioIngresado.PrecioFinal = auxPrecioFinal;
        }
        else
        {
            warning += "Precio final, no puede ser 0,";
            flagCampos = false;
        }

        return flagCampos;
    }

    /// <summary>
    /// Clears the handlers, all inputs, the shown totals and the cost state. Margen, ValorNeto,
    /// IvaCalculado and PrecioVentaSugerido keep their values until they are recomputed.
    /// </summary>
    public void LimpiarFormularioNegocio()
    {
        stockHanlder.LimpiarFormulatio();
        facturaHandler.LimpiarFormulario();
        descuentosHandler.LimpiarFormulatio();

        foreach (Campo campo in CamposNegocio)
        {
            campo.LimpiarInput();
        }


        NegocioIngresado = new AltaNegocioViewModel(); // Reiniciar instancia

        CostoTotalText.text = "";
        IVA_Text.text = "";
        NETO_Text.text = "";
        MARGEN_Text.text = "";
        PRECIOSUGERIDO_Text.text = "";
        LimpiarCostos();

    }

    public void LimpiarCostos()
    {
        CostoFactura_field.LimpiarInput(); // Reiniciar costo factura neto
        LeyRep_Porcentaje_field.LimpiarInput(); // Reiniciar porcentaje de la ley REP
        Flete_field.LimpiarInput(); // Reiniciar costo de flete
        LeyRep_field.LimpiarInput(); // Reiniciar valor de la ley REP
        Flete_Porcentaje_field.LimpiarInput(); // Reiniciar porcentaje de flete
        Credito_Procentaje_field.LimpiarInput(); // Reiniciar porcentaje de crédito
        OtrosCostos_field.LimpiarInput(); // Reiniciar otros costos
        Variacion_Porcentaje_field.LimpiarInput(); // Reiniciar porcentaje de variación
        // Reinicializar variables a 0
        CostoNetoFactura = 0;
        LeyRepPorcentaje = 0;
        leyRepValor = 0;
        FletePorcentaje = 0;
        fleteValor = 0;
        CreditoPorcentaje = 0;
        VariacionPorcentaje = 0;
        OtrosCostos = 0;
        CostoTotal = 0;

        // Limpiar los campos de texto
        CostoTotalText.text = "";
    }

    /// <summary>
    /// Unlike LimpiarFormularioNegocio, this leaves CostoTotalText and the stored numbers
    /// untouched.
    /// </summary>
    public void LimpiarValores()
    {
        foreach (Campo campo in CamposNegocio)
        {
            campo.LimpiarInput();
        }

        IVA_Text.text = "";
        NETO_Text.text = "";
        MARGEN_Text.text = "";
        PRECIOSUGERIDO_Text.text = "";
    }

    public void PopulateDropdownSucursales()
    {
        // Crear una lista de opciones para el dropdown
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Sucursal sucursal in DataManager.Instance.sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id); // Nombre y ID
            options.Add(option);
        }

        // Poblar el dropdown con las opciones
        SucursalDropdown.SetOptions(options);
    }
}
