/*
 * Lets the user pick one .xlsx file in a native dialog and read it with ExcelDataReader. It can
 * either just log the first column of every sheet, or turn the rows of the first sheet into
 * product, service or business records. Each public Open method shows the dialog, writes progress
 * to infoText and calls a matching private loader. Each record loader skips a header row and
 * validates the remaining rows. It gathers every rejected row into one message raised through
 * Modal, then hands the valid records to ApiController.Instance for a bulk upload. OffCarga is
 * raised on the paths that end in cancellation, an exception or no valid rows. It is not raised
 * once an upload has been requested.
 */
using ExcelDataReader;
using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

public class ExcelFileLoader : MonoBehaviour
{
    /// <summary>
    /// Status label that each step overwrites, so it shows only the latest step: selected file,
    /// loading, success, or the exception message.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI infoText;
    /// <summary>
    /// Receives user-facing texts through Raise(string): no selection, exception messages, and the
    /// combined list of rejected rows.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Raised with no payload on each path where nothing is handed to ApiController.
    /// </summary>
    public GameEventSO OffCarga;
    public GameEventSO OnCarga;


    /// <summary>
    /// Opens the picker and passes the chosen file to LoadExcelData, which catches its own
    /// exceptions, so no try block is needed here.
    /// </summary>
    public void OpenFileDialog()
    {
        string filePath = string.Empty;
        // The arguments are the title, an empty start directory, an "xlsx" extension filter and
        // multiselect off, so at most one path is used. A cancelled dialog yields no path, so
        // filePath stays empty.
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Seleccionar archivo Excel", "", "xlsx", false);
        if (paths.Length > 0)
        {
            filePath = paths[0];
        }

        // Covers both a cancelled dialog and an empty path string; both end in the else branch
        // with a Modal message and OffCarga.
        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            LoadExcelData(filePath);
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Reads every row of every worksheet and logs only the first cell, when it holds a string or a
    /// double; other types such as booleans or dates are passed over silently. Nothing is stored or
    /// uploaded, and the success text is written only after all sheets were read without an
    /// exception.
    /// </summary>
    void LoadExcelData(string path)
    {
        infoText.text = "Cargando archivo: " + Path.GetFileName(path);
        try
        {
            // A missing or unreadable file throws here and lands in the catch block below. The
            // using blocks close the reader and stream on both the success and error paths.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                // The reader picks the Excel format from the stream content; content it cannot
                // parse throws and is handled by the same catch.
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    // do/while reads the current sheet before NextResult moves on, so the first
                    // sheet is never skipped and the loop ends after the last sheet.
                    do
                    {
                        while (reader.Read())
                        {
                            // Empty cells are skipped before asking for their type.
                            if (!reader.IsDBNull(0))
                            {
                                // The type is checked per row because cells in one column may hold
                                // text in one row and numbers in another.
                                Type type = reader.GetFieldType(0);
                                if (type == typeof(string))
                                {
                                    Debug.Log(reader.GetString(0));
                                }
                                else if (type == typeof(double))
                                {
                                    Debug.Log(reader.GetDouble(0));
                                }
                            }
                        }
                    } while (reader.NextResult());
                }
            }
            infoText.text = "Datos del archivo cargados correctamente.";
        }
        catch (Exception ex)
        {
            // The error is written to the log, the label and the Modal, and OffCarga closes the
            // flow, since nothing was loaded.
            Debug.LogError("Error al leer el archivo Excel: " + ex.Message);
            infoText.text = "Error al leer el archivo Excel: " + ex.Message;
            Modal.Raise("Error al leer el archivo Excel: " + ex.Message);
            OffCarga.Raise();
        }
    }


    /// <summary>
    /// Same picker flow as OpenFileDialog, but the loader does not catch, so this try block handles
    /// any exception from reading the file. It also handles any exception thrown synchronously by
    /// the upload call inside the loader.
    /// </summary>
    public void OpenFileAndLoadPlanillaProductos()
    {
        string filePath = string.Empty;
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Seleccionar archivo Excel", "", "xlsx", false);
        if (paths.Length > 0)
        {
            filePath = paths[0];
        }

        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            try
            {
                LoadExcelProductoData(filePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error al leer el archivo Excel: " + ex.Message);
                infoText.text = "Error al leer el archivo Excel: " + ex.Message;
                Modal.Raise("Error al leer el archivo Excel: " + ex.Message);
                OffCarga.Raise();
            }
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Reads only the first worksheet, because NextResult is never called. The columns used are: 0
    /// internal code, 1 supplier code, 2 reference code, 3 short name, 4 description, 5 to 8
    /// origin, brand, category and subcategory names resolved to ids by DataManager, 9 measure, 10
    /// to 14 OEM codes and 15 to 19 part numbers.
    /// </summary>
    private void LoadExcelProductoData(string filePath)
    {
        StringBuilder errores = new StringBuilder();

        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                var productos = new List<Producto>();
                // Uses the default string comparer, so codes are matched after Trim and
                // case-sensitively: "ab1" and "AB1" both pass.
                var codigosInternos = new HashSet<string>(); // Para validar códigos únicos

                // The first row returned is treated as a header whatever it contains. rowNumber
                // still counts it, so the first data row is reported as Fila 2.
                bool isFirstRow = true;
                int rowNumber = 0; // Para rastrear el índice fila actual

                while (reader.Read())
                {
                    rowNumber++; // Incrementar el número de fila

                    if (isFirstRow)
                    {
                        isFirstRow = false;
                        continue; // Saltar la primera fila
                    }

                    // Rows reporting fewer than 20 columns are rejected as a whole, since indexes
                    // up to 19 are read below.
                    if (reader.FieldCount >= 20)
                    {
                        // GetValue gives null for an empty cell; the ?. chain then keeps null,
                        // which the IsNullOrWhiteSpace checks treat as empty. Numeric cells come
                        // back as double, so a code typed as 123 becomes the text "123".
                        string codigoInterno = reader.GetValue(0)?.ToString()?.Trim();
                        string descripcion = reader.GetValue(4)?.ToString()?.Trim();

                        // Validar campos obligatorios
                        if (string.IsNullOrWhiteSpace(codigoInterno))
                        {
                            errores.AppendLine($"Fila {rowNumber}: Código Interno vacío. Producto descartado.");
                            continue;
                        }

                        // The code is recorded in the set before the description is checked. A row
                        // later rejected for its description still claims its code, so a following
                        // row with that code is reported as a duplicate.
                        if (!codigosInternos.Add(codigoInterno))
                        {
                            // Código interno duplicado
                            errores.AppendLine($"Fila {rowNumber}: Código Interno '{codigoInterno}' duplicado. Producto descartado.");
                            continue;
                        }

                        // The placeholder "SIN DESCRIPCIÓN" is compared case-insensitively and
                        // rejected just like a blank description.
                        if (string.IsNullOrWhiteSpace(descripcion) || descripcion.Equals("SIN DESCRIPCIÓN", StringComparison.OrdinalIgnoreCase))
                        {
                            errores.AppendLine($"Fila {rowNumber}: Descripción del Producto inválida. Producto descartado.");
                            continue;
                        }

                        // Optional text fields may end up null. A blank short name becomes "SIN
                        // NOMBRE". The row is kept whatever the four DataManager name lookups
                        // return.
                        var producto = new Producto
                        {
                            CodigoInterno = codigoInterno,
                            CodigoProveedor = reader.GetValue(1)?.ToString()?.Trim(),
                            CodigoReferencia = reader.GetValue(2)?.ToString()?.Trim(),
                            NombreCorto = string.IsNullOrWhiteSpace(reader.GetValue(3)?.ToString()) ? "SIN NOMBRE" : reader.GetValue(3)?.ToString()?.Trim(),
                            DescripcionProducto = descripcion,
                            IdOrigen = DataManager.Instance.GetIdOrigenByName(reader.GetValue(5)?.ToString()?.Trim()),
                            IdMarca = DataManager.Instance.GetIdMarcaByName(reader.GetValue(6)?.ToString()?.Trim()),
                            IdCategoria = DataManager.Instance.GetIdCategoriaByName(reader.GetValue(7)?.ToString()?.Trim()),
                            IdSubcategoria = DataManager.Instance.GetIdSubcategoriaByName(reader.GetValue(8)?.ToString()?.Trim()),
                            Medida = reader.GetValue(9)?.ToString()?.Trim(),
                            Oems = new List<string>
                            {
                                reader.GetValue(10)?.ToString()?.Trim(),
                                reader.GetValue(11)?.ToString()?.Trim(),
                                reader.GetValue(12)?.ToString()?.Trim(),
                                reader.GetValue(13)?.ToString()?.Trim(),
                                reader.GetValue(14)?.ToString()?.Trim(),
                            }.Where(oem => !string.IsNullOrWhiteSpace(oem)).ToList(),
                            NumerosParte = new List<string>
                            {
                                reader.GetValue(15)?.ToString()?.Trim(),
                                reader.GetValue(16)?.ToString()?.Trim(),
                                reader.GetValue(17)?.ToString()?.Trim(),
                                reader.GetValue(18)?.ToString()?.Trim(),
                                reader.GetValue(19)?.ToString()?.Trim(),
                            }.Where(num => !string.IsNullOrWhiteSpace(num)).ToList()
                        };
                        // Blank entries are dropped from both code lists. For example, OEM cells
                        // "A1", "", "B2", empty and " " give the list ["A1", "B2"].
                        productos.Add(producto);
                    }
                    else
                    {
                        // Cantidad de columnas insuficiente
                        errores.AppendLine($"Fila {rowNumber}: No contiene suficientes columnas. Producto descartado.");
                    }
                }

                // All rejected rows go out in one modal before the upload, so a partly valid file
                // is still uploaded while its rejections are reported.
                if (errores.Length > 0)
                {
                    Modal.Raise(errores.ToString());
                    Debug.LogWarning(errores.ToString());
                }

                if (productos.Count > 0)
                {
                    // The upload is only started here; this path does not raise OffCarga.
                    ApiController.Instance.CargaMasivaProductos(productos);
                }
                else
                {
                    Debug.LogError("No se encontraron productos válidos en el archivo Excel.");
                    Modal.Raise("No se encontraron productos válidos en el archivo Excel.");
                    OffCarga.Raise();
                }
            }

        }
    }



    /// <summary>
    /// Same flow as for products, except that a cancelled dialog only updates the label and raises
    /// OffCarga, without a Modal message.
    /// </summary>
    public void OpenFileAndLoadPlanillaServicios()
    {
        string filePath = string.Empty;
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Seleccionar archivo Excel", "", "xlsx", false);
        if (paths.Length > 0)
        {
            filePath = paths[0];
        }

        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            try
            {
                LoadExcelServicioData(filePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error al leer el archivo Excel: " + ex.Message);
                infoText.text = "Error al leer el archivo Excel: " + ex.Message;
                Modal.Raise("Error al leer el archivo Excel: " + ex.Message);
                OffCarga.Raise();
            }
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Reads the first worksheet with columns 0 name, 1 description, 2 price, 3 minutes and 4
    /// service type name, and needs at least six columns. Names are not checked for uniqueness, so
    /// repeated names are all kept.
    /// </summary>
    private void LoadExcelServicioData(string filePath)
    {
        StringBuilder errores = new StringBuilder();

        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                var servicios = new List<Servicio>();

                bool isFirstRow = true;
                int rowNumber = 0; // Para rastrear el índice fila actual

                while (reader.Read())
                {
                    rowNumber++; // Incrementar el número de fila

                    if (isFirstRow)
                    {
                        isFirstRow = false;
                        continue; // Saltar la primera fila
                    }

                    // Rows reporting fewer than six columns are reported and skipped.
                    if (reader.FieldCount >= 6)
                    {
                        string nombre = reader.GetValue(0)?.ToString()?.Trim();
                        string descripcion = reader.GetValue(1)?.ToString()?.Trim();

                        // Validar campos obligatorios
                        if (string.IsNullOrWhiteSpace(nombre))
                        {
                            errores.AppendLine($"Fila {rowNumber}: Nombre del servicio vacío. Servicio descartado.");
                            continue;
                        }

                        // Same description rule as for products: blank or the "SIN DESCRIPCIÓN"
                        // placeholder rejects the row.
                        if (string.IsNullOrWhiteSpace(descripcion) || descripcion.Equals("SIN DESCRIPCIÓN", StringComparison.OrdinalIgnoreCase))
                        {
                            errores.AppendLine($"Fila {rowNumber}: Descripción del servicio inválida. Servicio descartado.");
                            continue;
                        }

                        // Price defaults to 0 instead of rejecting the row. Minutes becomes null
                        // when it does not parse: "45" gives 45, but "45.5" gives null, because
                        // int.TryParse refuses a decimal point. An unknown service type turns the
                        // lookup's null into id 0. IdSucursal comes from the current branch held
                        // by DataManager.
                        var servicio = new Servicio
                        {
                            Nombre = nombre,
                            Descripcion = descripcion,
                            Precio = decimal.TryParse(reader.GetValue(2)?.ToString(), out decimal precio) ? precio : 0,
                            Minutos = int.TryParse(reader.GetValue(3)?.ToString(), out int minutos) ? minutos : (int?)null,
                            IdTipoServicio = DataManager.Instance.GetIdTipoServicioByName(reader.GetValue(4)?.ToString()?.Trim()) ?? 0,
                            IdSucursal = DataManager.Instance.sucursalActual.id
                        };
                        servicios.Add(servicio);
                    }
                    else
                    {
                        // Cantidad de columnas insuficiente
                        errores.AppendLine($"Fila {rowNumber}: No contiene suficientes columnas. Servicio descartado.");
                    }
                }

                if (errores.Length > 0)
                {
                    Modal.Raise(errores.ToString());
                    Debug.LogWarning(errores.ToString());
                }

                if (servicios.Count > 0)
                {
                    // The upload is only started here; this path does not raise OffCarga.
                    ApiController.Instance.CargaMasivaServicios(servicios);
                }
                else
                {
                    Debug.LogError("No se encontraron servicios válidos en el archivo Excel.");
                    Modal.Raise("No se encontraron servicios válidos en el archivo Excel.");
                    OffCarga.Raise();
                }
            }
        }
    }



    public void OpenFileAndLoadPlanillaNegocios()
    {
        string filePath = string.Empty;
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Seleccionar archivo Excel", "", "xlsx", false);
        if (paths.Length > 0)
        {
            filePath = paths[0];
        }

        if (!string.IsNullOrEmpty(filePath))
        {
            Debug.Log("Archivo seleccionado: " + filePath);
            infoText.text = "Archivo seleccionado: " + Path.GetFileName(filePath);
            try
            {
                LoadExcelNegocioData(filePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error al leer el archivo Excel: " + ex.Message);
                infoText.text = "Error al leer el archivo Excel: " + ex.Message;
                Modal.Raise("Error al leer el archivo Excel: " + ex.Message);
                OffCarga.Raise();
            }
        }
        else
        {
            infoText.text = "No se seleccionó ningún archivo.";
            Modal.Raise("No se seleccionó ningún archivo.");
            OffCarga.Raise();
        }
    }

    /// <summary>
    /// Reads the first worksheet with columns 0 internal code, 1 freight percent, 2 freight, 3
    /// LeyRep percent, 4 LeyRep, 5 credit percent, 6 other costs, 7 net invoice cost, 8 final
    /// price, 9 quantity, 10 critical stock and 11 stock location name, and needs at least 13
    /// columns.
    /// </summary>
    private void LoadExcelNegocioData(string filePath)
    {
        StringBuilder errores = new StringBuilder();

        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                var negocios = new List<NegocioCargaViewModel>();
                // As with products, a code is recorded before the later checks, so a row rejected
                // for its cost, price, quantity or location still blocks later rows with the same
                // code.
                var codigosInternos = new HashSet<string>(); // Para validar códigos únicos

                bool isFirstRow = true;
                int rowNumber = 0; // Para rastrear el índice fila actual

                while (reader.Read())
                {
                    rowNumber++; // Incrementar el número de fila

                    if (isFirstRow)
                    {
                        isFirstRow = false;
                        continue; // Saltar la primera fila (cabecera)
                    }

                    if (reader.FieldCount >= 13) // Asegurarse que haya suficientes columnas
                    {
                        string codigoInterno = reader.GetValue(0)?.ToString()?.Trim();

                        // Validar que el código interno no esté vacío
                        if (string.IsNullOrWhiteSpace(codigoInterno))
                        {
                            errores.AppendLine($"Fila {rowNumber}: Código Interno vacío. Negocio descartado.");
                            continue;
                        }

                        // Validar que el código interno sea único
                        if (!codigosInternos.Add(codigoInterno))
                        {
                            errores.AppendLine($"Fila {rowNumber}: Código Interno '{codigoInterno}' duplicado. Negocio descartado.");
                            continue;
                        }

                        // Parsear valores numéricos con defaults
                        float fletePorcentaje = 0;
                        // TryParse sets its out value to 0 when parsing fails, so blank or
                        // non-numeric optional amounts all end as 0.
                        float.TryParse(reader.GetValue(1)?.ToString(), out fletePorcentaje);

                        decimal flete = 0;
                        if (!decimal.TryParse(reader.GetValue(2)?.ToString(), out flete))
                            flete = 0;

                        float leyRepPorcentaje = 0;
                        float.TryParse(reader.GetValue(3)?.ToString(), out leyRepPorcentaje);

                        decimal leyRep = 0;
                        if (!decimal.TryParse(reader.GetValue(4)?.ToString(), out leyRep))
                            leyRep = 0;

                        float creditoPorcentaje = 0;
                        float.TryParse(reader.GetValue(5)?.ToString(), out creditoPorcentaje);

                        decimal otrosCostos = 0;
                        if (!decimal.TryParse(reader.GetValue(6)?.ToString(), out otrosCostos))
                            otrosCostos = 0;

                        // Costo Factura Neto (obligatorio)
                        if (!decimal.TryParse(reader.GetValue(7)?.ToString(), out decimal costoFacturaNeto) || costoFacturaNeto <= 0)
                        {
                            errores.AppendLine($"Fila {rowNumber}: Costo Factura Neto inválido o menor o igual a 0. Negocio descartado.");
                            continue;
                        }

                        // Precio Final (obligatorio)
                        if (!decimal.TryParse(reader.GetValue(8)?.ToString(), out decimal precioFinal) || precioFinal <= 0)
                        {
                            errores.AppendLine($"Fila {rowNumber}: Precio Final inválido o menor o igual a 0. Negocio descartado.");
                            continue;
                        }

                        // Cantidad (obligatorio)
                        int? cantidad = null;
                        // A whole-number cell read as a double, such as 10, prints as "10" and
                        // parses. A value such as 2.5 fails, leaves cantidad null and rejects the
                        // row.
                        if (int.TryParse(reader.GetValue(9)?.ToString(), out int tempCantidad))
                            cantidad = tempCantidad;

                        if (cantidad == null || cantidad <= 0)
                        {
                            errores.AppendLine($"Fila {rowNumber}: Cantidad inválida, vacía o igual a 0. Negocio descartado.");
                            continue;
                        }

                        // StockCritico (opcional, default 0)
                        int stockCritico = 0;
                        // Critical stock is optional; a failed parse leaves 0.
                        int.TryParse(reader.GetValue(10)?.ToString(), out stockCritico);

                        // Ubicación Stock (obligatoria)
                        string ubicacionStockName = reader.GetValue(11)?.ToString()?.Trim();
                        // The location name is looked up within the current branch; a null result
                        // means it was not found and rejects the row.
                        int? idUbicacionStock = DataManager.Instance.GetIdUbicacionStockByName(ubicacionStockName, DataManager.Instance.sucursalActual.id);
                        if (idUbicacionStock == null)
                        {
                            errores.AppendLine($"Fila {rowNumber}: Ubicación Stock '{ubicacionStockName}' no encontrada. Negocio descartado.");
                            continue;
                        }

                        // Cálculo de CostoTotal
                        decimal costoTotal = flete + leyRep + otrosCostos + costoFacturaNeto;

                        // Optional amounts of 0 are sent as null, so a zero, a blank and an
                        // unparsable cell are all indistinguishable in the upload.
                        var negocio = new NegocioCargaViewModel
                        {
                            CodigoInterno = codigoInterno,
                            FletePorcentaje = fletePorcentaje > 0 ? fletePorcentaje : null,
                            Flete = flete > 0 ? flete : null,
                            LeyRepPorcentaje = leyRepPorcentaje > 0 ? leyRepPorcentaje : null,
                            LeyRep = leyRep > 0 ? leyRep : null,
                            CreditoPorcentaje = creditoPorcentaje > 0 ? creditoPorcentaje : null,
                            OtrosCostos = otrosCostos > 0 ? otrosCostos : null,
                            CostoFacturaNeto = costoFacturaNeto,
                            CostoTotal = costoTotal,
                            PrecioFinal = precioFinal,
                            Cantidad = cantidad.Value,
                            StockCritico = stockCritico,
                            IdUbicacionStock = idUbicacionStock.Value,
                            IdSucursal = DataManager.Instance.sucursalActual.id
                        };

                        // neto is precioFinal divided by 1.19 and iva is the rest, each rounded to
                        // two decimals on its own. For 11900 this gives 10000.00 and 1900.00. For
                        // 1000 it gives 840.34 (from 840.336…) and 159.66 (from 159.663…).
                        var neto = Math.Round(precioFinal / 1.19m, 2);
                        var iva = Math.Round(precioFinal - precioFinal / 1.19m, 2);

                        negocio.Neto = neto;
                        negocio.Iva = iva;

                        negocios.Add(negocio);
                    }
                    else
                    {
                        errores.AppendLine($"Fila {rowNumber}: No contiene suficientes columnas. Negocio descartado.");
                    }
                }

                if (errores.Length > 0)
                {
                    Modal.Raise(errores.ToString());
                    Debug.LogWarning(errores.ToString());
                }

                if (negocios.Count > 0)
                {
                    // The upload is only started here; this path does not raise OffCarga.
                    ApiController.Instance.CargaMasivaNegocios(negocios);
                }
                else
                {
                    Debug.LogError("No se encontraron negocios válidos en el archivo Excel.");
                    Modal.Raise("No se encontraron negocios válidos en el archivo Excel.");
                    OffCarga.Raise();
                }
            }
        }
    }



    /// <summary>
    /// Converts a cell text to a flag. Null, empty or whitespace gives true. Otherwise the text is
    /// trimmed, lower-cased and must equal "1", "sí", "si" or "true" to be true; anything else,
    /// such as "no" or "0", gives false.
    /// </summary>
    private bool ParseBoolean(string value = null)
    {
        if (string.IsNullOrWhiteSpace(value)) return true; // No envió valor → asumimos true

        value = value.Trim().ToLower();

        return value == "1" || value == "sí" || value == "si" || value == "true";
    }
}
