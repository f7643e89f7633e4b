/*
 * Downloads the bulk-load templates for products, services and sale prices and fills them by
 * rewriting the first sheet inside the xlsx zip. It then loads them back through ExcelFileLoader
 * and checks the saved records and the messages for discarded rows. Descargar and Cargar hand file
 * paths to the program's dialogs as console input, and Llenar edits the file between the two. Each
 * test uses a four-character suffix, so its records and files are its own.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PlanillasTests : Escena
{
    readonly string U = Guid.NewGuid().ToString("N").Substring(0, 4).ToUpper();
    /// <summary>
    /// Created when the test class is built; CreateDirectory also returns an existing folder, so
    /// all tests share it.
    /// </summary>
    readonly string carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "program-tests", "planillas")).FullName;
    static ApiController Api => ApiController.Instance;

    // Descarga la plantilla como en la consola del programa (cada línea y su espera): llegada la plantilla, el diálogo de guardar lee la ruta
    string Descargar(string cual, string ruta)
    {
        // The path line is queued as input before the download, so the save dialog reads it when
        // the template arrives. An empty line leads to the default location checked below.
        Host.Input = new StringReader(ruta + "\n");
        Host.Execute($"call ApiController.DescargarPlantilla{cual}");
        Host.Wait();
        return Usuario("show ModalHandler");
    }

    // Llena la plantilla descargada: deja la fila de títulos y escribe las filas dadas desde la 2 (celdas separadas por |)
    static void Llenar(string ruta, params string[] filas)
    {
        // An xlsx file is a zip of XML parts, and the first sheet's cells live in
        // xl/worksheets/sheet1.xml.
        using (ZipArchive zip = ZipFile.Open(ruta, ZipArchiveMode.Update))
        {
            ZipArchiveEntry hoja = zip.GetEntry("xl/worksheets/sheet1.xml");
            string xml;
            using (var r = new StreamReader(hoja.Open())) xml = r.ReadToEnd();
            // The entry is deleted and created again rather than written in place, so no tail of
            // the old XML is left behind shorter content.
            hoja.Delete();
            // Row i of filas becomes sheet row i + 2, and cell c gets the letter 'A' + c, so a
            // first row of x|y fills A2 and B2. Empty values write no cell, only columns A to Z
            // can be reached, and values go in as escaped inline strings.
            string datos = string.Concat(filas.Select((f, i) => $"<row r=\"{i + 2}\">" + string.Concat(f.Split('|').Select((v, c) =>
                v == "" ? "" : $"<c r=\"{(char)('A' + c)}{i + 2}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(v)}</t></is></c>")) + "</row>"));
            // Removes every row except row 1, plus the dimension element that describes the old
            // range, and puts the new rows at the end of sheetData.
            xml = Regex.Replace(xml, "<row r=\"(?!1\")\\d+\">.*?</row>|<dimension [^>]*/>", "").Replace("</sheetData>", datos + "</sheetData>");
            using (var w = new StreamWriter(zip.CreateEntry("xl/worksheets/sheet1.xml").Open())) w.Write(xml);
        }
    }

    /// <summary>
    /// The path is given as the line after the load call, for the file dialog to read.
    /// </summary>
    string Cargar(string cual, string ruta) => Usuario("open ExcelFileLoader", $"call ExcelFileLoader.OpenFileAndLoadPlanilla{cual}", ruta, "show ModalHandler", "wait");

    [Fact]
    public void LasPlantillasSeGuardanDondeDiceElUsuarioOEnLaCarpetaDelPrograma()
    {
        Entrar();
        foreach (string cual in new[] { "Productos", "Servicios", "Negocios" })
        {
            string ruta = Path.Combine(carpeta, cual + U + ".xlsx");
            Assert.Contains("Plantilla descargada exitosamente en: " + ruta, Descargar(cual, ruta));
            Assert.True(new FileInfo(ruta).Length > 0);
        }
        string defecto = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaProductos.xlsx");
        // Deleted first, so File.Exists proves that this download wrote it.
        File.Delete(defecto);
        Assert.Contains("Plantilla descargada exitosamente en: " + defecto, Descargar("Productos", ""));
        Assert.True(File.Exists(defecto));
    }

    [Fact]
    public void LosProductosDeLaPlanillaSeGuardanConSusClasificacionesYLasFilasMalasSeAvisan()
    {
        // Creates the marca, origen, categoria and subcategorias the sheet names, in upper case,
        // before logging in.
        ProductosTests.Clasificar(U);
        Entrar();
        Usuario("open ProductosHandler", "wait"); // recarga marcas y categorías
        string ruta = Path.Combine(carpeta, "productos" + U + ".xlsx");
        Descargar("Productos", ruta);
        // The lower-case cells are expected to match the upper-case classifications. Data starts
        // at sheet row 2, so the third and fourth rows here are Fila 4 and Fila 5 in the messages.
        Llenar(ruta, $"C{U}1|PROV1|REF1|CORTO1|DESCRIPCION UNO|or{U}|ma{U}|ca{U}|sa{U}2|UN|OEM1|OEM2|||||NP1||||",
            $"C{U}2||||DESCRIPCION DOS|||CA{U}||||||||||||",
            $"||REF3||SIN CODIGO INTERNO|||||||||||||||",
            $"C{U}4||||SIN DESCRIPCIÓN|||||||||||||||");
        string carga = Cargar("Productos", ruta);
        Assert.Contains("Fila 4: Código Interno vacío. Producto descartado.", carga);
        Assert.Contains("Fila 5: Descripción del Producto inválida. Producto descartado.", carga);
        Assert.Contains("Carga masiva de productos: 2 ingresados", Usuario("show ModalHandler"));

        string lista = Usuario("call ProductosHandler.SolicitarListaProductos", "wait", $"set ProductosHandler.FiltroCategorias CA{U}", $"set ProductosHandler.FiltroSubcategorias SA{U}2",
            "call ProductosHandler.AplicarFiltros", "show ProductosHandler/ColumnTransform");
        Assert.Matches($"CodInterno: \"C{U}1\"\\s+CodRef: \"REF1\"\\s+CodProveedor: \"PROV1\"\\s+Nombre: \"CORTO1\"\\s+Descripcion: \"DESCRIPCION UNO\"\\s+" +
            $"Marca: \"MA{U}\"\\s+Medida: \"UN\"\\s+Origen: \"OR{U}\"\\s+OEMs: \"OEM1; OEM2\"\\s+NPartes: \"NP1\"", lista);
        // The second product has no subcategory, so the SA{U}2 filter leaves it out. It shows once
        // the filter is Todas, named SIN NOMBRE since no short name was given.
        Assert.DoesNotContain($"C{U}2", lista);
        string categoria = Usuario("set ProductosHandler.FiltroSubcategorias Todas", "call ProductosHandler.AplicarFiltros", "show ProductosHandler/ColumnTransform");
        Assert.Matches($"CodInterno: \"C{U}2\"(.|\\n)*Nombre: \"SIN NOMBRE\"", categoria);
        Assert.DoesNotContain($"C{U}4", categoria);
    }

    [Fact]
    public void LosServiciosYLosPreciosConStockDeLasPlanillasSeVen()
    {
        Api.AltaTipoServicio(new AltaModificarTipoServicioViewModel { TipoServicioNombre = "TS" + U });
        Api.AltaOModificarUbicacionStock(new UbicacionStockViewModel { NombreUbicacion = "UN" + U, IdSucursal = 1, Estado = true });
        foreach (string n in new[] { "1", "2", "3" })
            Api.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = $"N{U}{n}", DescripcionProducto = "NEGOCIO " + n });
        Host.Wait();
        Host.Reset(); // los tipos de servicio y las ubicaciones se cargan al arrancar
        Arranque.CrearEscena();
        Host.Wait();
        Entrar();

        string servicios = Path.Combine(carpeta, "servicios" + U + ".xlsx");
        Descargar("Servicios", servicios);
        // ts{U} matches the type created above despite its case, and OTRO matches no type, leaving
        // IdTipoServicio at 0. The nameless third row is Fila 4.
        Llenar(servicios, $"SA{U}|ALINEACION|15000|30|ts{U}|", $"SB{U}|BALANCEO|8000||OTRO|", "|SIN NOMBRE|100|||");
        Assert.Contains("Fila 4: Nombre del servicio vacío. Servicio descartado.", Cargar("Servicios", servicios));
        Usuario("open ServiciosHandler", "wait");
        Servicio a = DataManager.Instance.servicios.Single(s => s.Nombre == "SA" + U), b = DataManager.Instance.servicios.Single(s => s.Nombre == "SB" + U);
        Assert.Equal((15000m, 30, DataManager.Instance.GetIdTipoServicioByName("TS" + U), 1), (a.Precio, a.Minutos, (int?)a.IdTipoServicio, a.IdSucursal));
        Assert.Equal((8000m, 0), (b.Precio, b.IdTipoServicio));

        string negocios = Path.Combine(carpeta, "negocios" + U + ".xlsx");
        Descargar("Negocios", negocios);
        // un{U} finds the location UN{U} despite its case, but OTRA{U} does not exist, so the
        // third row is discarded and N{U}3 never appears for sale.
        Llenar(negocios, $"N{U}1|||||||1000|2380|5|1|UN{U}|", $"N{U}2|10|100||||50|500|1190|4||un{U}|", $"N{U}3|||||||700|1500|2||OTRA{U}|");
        Assert.Contains($"Fila 4: Ubicación Stock 'OTRA{U}' no encontrada. Negocio descartado.", Cargar("Negocios", negocios));
        // N{U}* lists every code starting with N{U} in the sale search.
        string venta = Usuario("open POSProductosHandler", "wait", $"set POSProductosHandler.searchCodigo N{U}*", "key Return", "show POSProductosHandler/ProductosTransform");
        Assert.Matches($"CodInterno: \"N{U}1\"(.|\\n)*Stock: \"5\"\\s+Ubicacion: \"UN{U}\"\\s+Precio: \"2.380\"", venta);
        Assert.Matches($"CodInterno: \"N{U}2\"(.|\\n)*Stock: \"4\"\\s+Ubicacion: \"UN{U}\"\\s+Precio: \"1.190\"", venta);
        Assert.DoesNotContain($"N{U}3", venta);
    }
}
