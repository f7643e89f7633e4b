/*
 * Tests discounts end to end through the host's commands. Branch-wide discounts are created,
 * edited and switched off, and only the active one is then offered at the point of sale;
 * percentages of 0 or 100 are refused. Product and service discounts are computed from the item's
 * price, edited, removed and finally listed for an item in a sale. Descriptions are typed in lower
 * case and come back capitalized, so rows are looked up by the capitalized text.
 */
using Xunit;

public class DescuentosTests : Venta
{
    /// <summary>
    /// Paths to the branch-discount list, the branch-discount form and the discount list inside the
    /// business view.
    /// </summary>
    const string Lista = "DescuentosSucursalHandler/ColumnTransform", Vista = "VistaDescuentoSucursal", Negocio = "VistaNegocio/DescuentoNegocioHandler/descuentoContent";

    [Fact]
    public void LosDescuentosDeSucursalSeCreanSeEditanYSeApaganEnLaListaYEnLaVenta()
    {
        Entrar();
        // Two branch discounts, 8% and 15%, each typed into a fresh form; the wait after each save
        // lets the reply arrive before the next step.
        Usuario("open DescuentosSucursalHandler", "wait", $"open {Vista}", $"call {Vista}.FormularioAltaDescuentoSucursal",
            $"set {Vista}.DescripccionDescuento_field f{U}", $"set {Vista}.Procentaje_field 8", $"call {Vista}.AltaDescuentoSucursal", "wait",
            $"call {Vista}.FormularioAltaDescuentoSucursal", $"set {Vista}.DescripccionDescuento_field g{U}", $"set {Vista}.Procentaje_field 15",
            $"call {Vista}.AltaDescuentoSucursal", "wait");
        string fila = Usuario($"show {Fila(Lista, "FilaDescuentoSucursal", "G" + U)}");
        Assert.Contains("Porcentaje: \"15\"", fila);
        Assert.Contains("Estado: \"ACTIVO\"", fila);

        string form = Usuario($"call {Fila(Lista, "FilaDescuentoSucursal", "F" + U)}.Editar", $"show {Vista}");
        Assert.Contains($"[F{U}]", form);
        // A field shows as its name and, on the next indented line, its content in brackets.
        Assert.Contains("Procentaje_field\n    Contenido: [8]", form);
        // Choosing Baja in the AltaOBaja dropdown saves the discount as INACTIVO.
        Usuario($"set {Vista}.Procentaje_field 9", $"set {Vista}.AltaOBaja Baja", $"call {Vista}.ModificarDescuentoSucusarl", "wait");
        fila = Usuario($"show {Fila(Lista, "FilaDescuentoSucursal", "F" + U)}");
        Assert.Contains("Porcentaje: \"9\"", fila);
        Assert.Contains("Estado: \"INACTIVO\"", fila);

        Usuario("close DescuentosSucursalHandler", "open PosHandler", "open AplicarDescuentoSucursal", "wait");
        // The point of sale offers only the active discount; the inactive one has no row there.
        Assert.NotNull(Fila("AplicarDescuentoSucursal/ColumnTransform", "FilaDescuentoSucursalPOS", "G" + U));
        Assert.Null(Fila("AplicarDescuentoSucursal/ColumnTransform", "FilaDescuentoSucursalPOS", "F" + U));
    }

    /// <summary>
    /// Both 100 and 0 are refused with the same message, though it only speaks of a value above 0;
    /// the list reopened afterwards has no row for the discount.
    /// </summary>
    [Theory]
    [InlineData("100")]
    [InlineData("0")]
    public void UnPorcentajeFueraDe1A99NoCreaElDescuento(string porcentaje)
    {
        Entrar();
        string modal = Usuario($"open {Vista}", $"call {Vista}.FormularioAltaDescuentoSucursal", $"set {Vista}.DescripccionDescuento_field h{U}",
            $"set {Vista}.Procentaje_field {porcentaje}", $"call {Vista}.AltaDescuentoSucursal", "wait", "show ModalHandler", "open DescuentosSucursalHandler", "wait");
        Assert.Contains("Debe ingresar un porcetaje de descuento mayor a 0.", modal);
        Assert.Null(Fila(Lista, "FilaDescuentoSucursal", "H" + U));
    }

    [Fact]
    public void LosDescuentosDeProductoYServicioSeCreanEditanYTerminan()
    {
        Datos();
        Entrar();
        Usuario("open VistaNegocio", $"call VistaNegocio.ModificarNegocio {A}", "wait", "open VistaDescuento", "call VistaDescuento.FormularioAltaDescuentoProducto");
        // Saving an empty form reports both missing values in one comma-joined message.
        Assert.Contains("Debe escribir un nombre para el descuento,Debe calcular un porcetaje de descuento mayor a 0.",
            Usuario("call VistaDescuento.AltaDescuentoProducto", "wait", "show ModalHandler"));
        string form = Usuario($"set VistaDescuento.DescripccionDescuento_field i{U}", "set VistaDescuento.Procentaje_field 20",
            "call VistaDescuento.CalcularDescuentoProducto", "show VistaDescuento", "call VistaDescuento.AltaDescuentoProducto", "wait",
            "call VistaDescuento.FormularioAltaDescuentoProducto", $"set VistaDescuento.DescripccionDescuento_field j{U}", "set VistaDescuento.Procentaje_field 10",
            "call VistaDescuento.CalcularDescuentoProducto", "call VistaDescuento.AltaDescuentoProducto", "wait");
        // Usuario returns everything shown during its commands, so the show taken before saving is
        // in form: 20% off 1190 gives 1190 × 0.8 = 952.
        Assert.Contains("PrecioActual_text: \"1190\"", form);
        Assert.Contains("ValorConDescuento_text: \"952\"", form);

        string lista = Usuario($"call {Negocio}/FilaDescuentoProducto(Clone).Modificar", "set VistaDescuento.Procentaje_field 25",
            "call VistaDescuento.CalcularDescuentoProducto", "call VistaDescuento.ModificarDescuentoProducto", "wait",
            $"call {Negocio}/FilaDescuentoProducto(Clone)#2.Quitar", "wait", "show VistaNegocio/DescuentoNegocioHandler");
        // Editing the first row to 25% gives 1190 × 0.75 = 892.5, shown as 893, and Quitar on the
        // second row removes the 10% discount.
        Assert.Contains($"Descuento: \"I{U}\"\n      Procentaje: \"25%\"", lista);
        Assert.Contains("ValorConDescuento: \"893\"", lista);
        Assert.DoesNotContain($"J{U}", lista);
        Assert.Contains("Procentaje: \"25\"", Usuario("open DescuentosProductosHandler", "wait", $"show {Fila("DescuentosProductosHandler/ColumnTransform", "FilaDescuento", "PROD A" + U)}"));

        Usuario("open VistaServicio", $"call VistaServicio.FormularioModificarServicio {S}", "wait", "call VistaDescuento.FormularioAltaDescuentoServicio",
            $"set VistaDescuento.DescripccionDescuento_field k{U}", "set VistaDescuento.Procentaje_field 30", "call VistaDescuento.CalcularDescuentoServicio",
            "call VistaDescuento.AltaDescuentoServicio", "wait");
        // For the service, 30% off giving 14000 means a base price of 20000; the edit to 40% below
        // gives 20000 × 0.6 = 12000.
        Assert.Contains("ValorConDescuento: \"14000\"", Usuario("show VistaServicio/descuentoContent"));
        // With a description but no percentage, only the percentage message shows.
        Assert.Contains("Debe calcular un porcetaje de descuento mayor a 0.", Usuario("call VistaDescuento.FormularioAltaDescuentoServicio",
            $"set VistaDescuento.DescripccionDescuento_field m{U}", "call VistaDescuento.AltaDescuentoServicio", "wait", "show ModalHandler"));
        Assert.Contains("ValorConDescuento: \"12000\"", Usuario("call VistaServicio/descuentoContent/FilaDescuentoProducto(Clone).Modificar", "set VistaDescuento.Procentaje_field 40",
            "call VistaDescuento.CalcularDescuentoServicio", "call VistaDescuento.ModificarDescuentoServicio", "wait", "show VistaServicio/descuentoContent"));
        Assert.DoesNotContain("FilaDescuentoProducto", Usuario("call VistaServicio/descuentoContent/FilaDescuentoProducto(Clone).Quitar", "wait", "show VistaServicio/descuentoContent"));

        // In a sale, the item's discount list offers the product discount that is left and not the
        // removed one.
        string venta = Usuario(L("close VistaNegocio", "close VistaServicio", AbrirPOS(), Agregar("A"), "call PosHandler/ItemsTransform/FilaItem(Clone).BuscarDescuentos", "wait", "show VistaListaDescuentos"));
        Assert.Contains($"Descuento: \"I{U}\"", venta);
        Assert.DoesNotContain($"J{U}", venta);
    }
}
