/*
 * Lets the user pick one of the installed printers from a dropdown, remembers that choice in
 * PlayerPrefs, and prints several kinds of documents with System.Drawing.Printing: sales
 * documents, barcode shelf labels, cash-closing summaries, warehouse pick slips, cash-withdrawal
 * slips, a test page and full-page work orders. The Formulario methods write a header into
 * Output_Text and show only the buttons that fit the current record. Those buttons call a print
 * method that reads the current record from DataManager.Instance. Each print path checks
 * selectedPrinter, builds a PrintDocument, and draws the whole page in one PrintPage handler by
 * moving a running y offset down the sheet. Start must run LoadPrinters before
 * LoadLastSelectedPrinter, because the saved printer name can only be matched against a filled
 * dropdown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using System.Globalization;
using UnityEngine.UI;
using UnityEngine.Events;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using Image = System.Drawing.Image;

/// <summary>
/// Needs printerDropdown, Output_Text, Modal and every individual button field assigned in the
/// Inspector, because the Formulario methods call SetActive on those fields directly. Only the
/// Botones array is null-checked.
/// </summary>
public class PrinterSelector : MonoBehaviour
{
    /// <summary>
    /// Relative path, checked with File.Exists when each page is drawn. If the file is missing,
    /// PrintDocument skips the image but still leaves 120 units of blank space where the logo would
    /// be.
    /// </summary>
    [SerializeField] string logoPath = @"Assets/Data/Logo.png";
    /// <summary>
    /// PlayerPrefs key for the printer name. The stored name is later matched by exact,
    /// case-sensitive text against the dropdown options.
    /// </summary>
    private const string PrinterPrefKey = "LastSelectedPrinter";
    /// <summary>
    /// Character limit passed to WrapText by PrintRetiroDeBodega and PrintTestPage. PrintDocument
    /// passes a literal 40 instead. Because every thermal layout uses the monospaced Courier New, a
    /// character count stands in for a width.
    /// </summary>
    [SerializeField] private int maxCharsPerLine =40;
    [SerializeField] private TMP_Dropdown printerDropdown;
    /// <summary>
    /// Preview label that shows which document or product the visible print button will act on.
    /// </summary>
    [SerializeField] private TMP_Text Output_Text;
    /// <summary>
    /// Name of the target printer. Every print method refuses to print while it is null or empty.
    /// LoadPrinters, OnPrinterSelected and LoadLastSelectedPrinter set it.
    /// </summary>
    private string selectedPrinter;
    [Header("Botones")]
    [Space]
    [SerializeField] GameObject[] Botones;  
    [SerializeField] GameObject BotonImprimirFlejeProducto;
    [SerializeField] GameObject BotonImprimirVoucher;
    [SerializeField] GameObject BotonImprimirVoucherEnCodigo;
    [SerializeField] GameObject BotonImprimirComprobantePago;
    [SerializeField] GameObject BotonImprimirOT;
    [SerializeField] GameObject BotonImprimirRetiroDeBodega;
    [SerializeField] GameObject BotonImprimirPruebaLogo;
    [SerializeField] GameObject BotonImprimirPruebaTexto;
    [SerializeField] GameObject BotonImprimirCierreDeCaja;
    [SerializeField] GameObject BotonImprimirCotizacion;
    [SerializeField] GameObject BotonImprimirRetiro;
    /// <summary>
    /// Event raised with a text message when SetRetiroHeader or SetOTHeader finds no record to
    /// show.
    /// </summary>
    public GameEventStringSO  Modal;


    /// <summary>
    /// FormularioFlejeProducto sets this and ImprimirFlejeProducto reads it, so the label form must
    /// be opened before the label is printed.
    /// </summary>
    private Producto ProductoSeleccionado;



    /// <summary>
    /// Start runs once per component lifetime. Because of that, the dropdown listener added inside
    /// LoadPrinters is registered only once.
    /// </summary>
    void Start()
    {
        LoadPrinters();
        LoadLastSelectedPrinter(); // OnEnable corre antes que Start: la lista aún no tenía impresoras
    }

    /// <summary>
    /// Hides every non-null entry in Botones. Callers then switch on just the buttons that belong
    /// to the form being opened.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach ( GameObject item in Botones)
        {
            if(item != null)
                item.SetActive(false);
        }
    }
    
    /// <summary>
    /// Runs on every activation. It puts the panel back to its default state, where only the
    /// voucher button is visible, so buttons left on by an earlier form do not carry over.
    /// </summary>
    private void OnEnable()
    {
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        // On the first activation the dropdown is still empty, so the lookup fails. On later
        // activations the options exist and the saved printer is selected again.
        LoadLastSelectedPrinter();
    }

    /// <summary>
    /// Dropdown callback registered in LoadPrinters. It takes the option text as the printer name
    /// and saves it right away, so the next session starts on the same printer.
    /// </summary>
    private void OnPrinterSelected(int index)
    {
        selectedPrinter = printerDropdown.options[index].text;
        Debug.Log($"Impresora seleccionada: {selectedPrinter}");

        // Guardar la impresora seleccionada en PlayerPrefs
        PlayerPrefs.SetString(PrinterPrefKey, selectedPrinter);
        // Save writes PlayerPrefs to disk now instead of waiting for a normal application quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Restores the saved printer only if its exact name is still among the dropdown options.
    /// Otherwise selectedPrinter keeps the value LoadPrinters gave it, which is the first installed
    /// printer.
    /// </summary>
    private void LoadLastSelectedPrinter()
    {
        // Cargar la impresora seleccionada desde PlayerPrefs
        if (PlayerPrefs.HasKey(PrinterPrefKey))
        {
            string lastSelectedPrinter = PlayerPrefs.GetString(PrinterPrefKey);
            // FindIndex returns -1 when the saved printer has been removed or renamed since it was
            // stored.
            int index = printerDropdown.options.FindIndex(option => option.text == lastSelectedPrinter);

            if (index != -1)
            {
                printerDropdown.value = index;
                // Setting value alone does not update the caption text, so RefreshShownValue makes
                // the dropdown show the restored name.
                printerDropdown.RefreshShownValue();
                selectedPrinter = lastSelectedPrinter;
                Debug.Log($"Impresora cargada desde PlayerPrefs: {lastSelectedPrinter}");
            }
            else
            {
                Debug.LogWarning("La impresora guardada no está disponible.");
            }
        }
        else
        {
            Debug.Log("No se encontró una impresora guardada.");
        }
    }

    #region Frontend
    /// <summary>
    /// Reads CajaActual.NombreCaja for the preview, so a current cash register must be loaded
    /// before this form opens.
    /// </summary>
    public void FormularioCierreDeCaja()
    {
        Output_Text.text = "Imprimir Cierre de Caja " + DataManager.Instance.CajaActual.NombreCaja;
        DesactivarBotones();
        BotonImprimirCierreDeCaja.SetActive(true);
    }
    /// <summary>
    /// All three buttons shown here print from DataManager.Instance.documentoConsultado: the full
    /// receipt, the document number as a barcode, and the warehouse pick slip.
    /// </summary>
    public void FormularioImprimirVoucher()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        BotonImprimirVoucherEnCodigo.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    /// <summary>
    /// Same header as the voucher form. It offers the payment-receipt button and the pick slip, but
    /// not the barcode option.
    /// </summary>
    public void FormularioImprimirComprobantePago()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirComprobantePago.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }
    /// <summary>
    /// Quotes get only their own button. PrintDocument later adds a no-stock-reservation notice
    /// when IdTipoDocumento is 4.
    /// </summary>
    public void FormularioImprimirCotizacion()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirCotizacion.SetActive(true);
    }

    /// <summary>
    /// Work-order form. The header comes from SetOTHeader, and the pick slip is offered alongside
    /// the OT print.
    /// </summary>
    public void FormularioImprimirOT()
    {
        SetOTHeader();
        DesactivarBotones();
        BotonImprimirOT.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }
    /// <summary>
    /// Cash-withdrawal form. The retiro button is shown whatever SetRetiroHeader found.
    /// </summary>
    public void FormularioImprimirRetiro()
    {
        SetRetiroHeader();
        DesactivarBotones();
        BotonImprimirRetiro.SetActive(true);
    }

    /// <summary>
    /// Shows a fixed title when a withdrawal is loaded. Otherwise it raises Modal and leaves
    /// Output_Text unchanged.
    /// </summary>
    public void SetRetiroHeader()
    {
        if (DataManager.Instance.retiroIngresado != null)
            Output_Text.text = $" Retiro de Efectivo ";
        else
            Modal.Raise("Retiro no econtrado");
    }
    /// <summary>
    /// Hands the withdrawal held in DataManager to PrintRetiroDeEfectivo, which reads its fields
    /// only when the page is drawn.
    /// </summary>
    public void ImprimirRetiroEfectivo()
    {
        PrintRetiroDeEfectivo(DataManager.Instance.retiroIngresado);
    }

    /// <summary>
    /// Shows the label button first, then looks up the product by id. Output_Text changes only when
    /// the product is found; if it is not, the previous text stays.
    /// </summary>
    public void FormularioFlejeProducto(int _id)
    {
    
        DesactivarBotones();
        BotonImprimirFlejeProducto.SetActive(true);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        if(ProductoSeleccionado !=null)
        {
            string descripcionTemp = ProductoSeleccionado.DescripcionProducto ?? "";
            // Cuts the preview at 50 characters. An 80-character description shows its first 50, a
            // 30-character one shows all 30, and a null description becomes an empty string.
            int longitud = Math.Min(descripcionTemp.Length, 50);
            Output_Text.text = $"Cod: {ProductoSeleccionado.CodigoInterno} , Desc: {descripcionTemp.Substring(0, longitud)}";
        }
    }
    /// <summary>
    /// Prints a label whose title is the document type name and whose barcode is the document
    /// number. Nothing happens, and nothing is logged, when no document is loaded.
    /// </summary>
    public void ImprimirVoucherEnCodigo()
    {
        if (DataManager.Instance.documentoConsultado != null)
        {
            string tituloTemp = ParsearIdTipoDocumento(DataManager.Instance.documentoConsultado.IdTipoDocumento);
            ImprimCodigo(tituloTemp, DataManager.Instance.documentoConsultado.NumeroDocumento.ToString());
        }
    }

    /// <summary>
    /// Applies the same 50-character cut as the preview, so the printed title matches what the user
    /// saw. The barcode content is the product's CodigoInterno.
    /// </summary>
    public void ImprimirFlejeProducto()
    {
        string descripcionTemp = ProductoSeleccionado.DescripcionProducto ?? "";
        descripcionTemp = descripcionTemp.Substring(0, Math.Min(50, descripcionTemp.Length));
        ImprimCodigo(descripcionTemp, ProductoSeleccionado.CodigoInterno);
    }

    /// <summary>
    /// Prints one small label. Above the barcode is a centered title, below it the encoded text in
    /// readable form, and at the bottom the print time. The title, barcode and code are laid out as
    /// a block that is centered vertically within the margins.
    /// </summary>
    public void ImprimCodigo(string titulo, string codigoFleje)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        // The name must match an installed printer exactly. IsValid below is false when it does
        // not.
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        // Ajustar tamaño de la página: 295 x 250
        PaperSize customPaperSize = new PaperSize("Fleje", 295, 250);
        // PaperSize and Margins use hundredths of an inch, so the label is 2.95 by 2.50 inches
        // with 0.05-inch margins. That leaves a 285 by 240 drawing area.
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        // Configurar el evento de impresión
        printDocument.PrintPage += (sender, e) =>
        {
            Font fontTitulo = new Font("Courier New", 12, FontStyle.Bold);
            Font fontCodigo = new Font("Courier New", 12, FontStyle.Bold);
            Font fontTexto = new Font("Courier New", 10, FontStyle.Bold);

            SizeF tituloSize = e.Graphics.MeasureString(titulo, fontTitulo);

            // Encodes as CODE_39. Width, Height and Margin are hints for the bit matrix.
            // MyBitmapRenderer turns that matrix into the Bitmap drawn below.
            BarcodeWriter<Bitmap> writer = new BarcodeWriter<Bitmap>
            {
                Format = BarcodeFormat.CODE_39,
                Options = new EncodingOptions
                {
                    Height = 75,
                    Width = 500,
                    Margin = 10
                },
                Renderer = new MyBitmapRenderer()
            };
            Bitmap barcodeImage = writer.Write(codigoFleje);

            SizeF codigoSize = e.Graphics.MeasureString(codigoFleje, fontCodigo);
            // Estimated block height, used only to center the block vertically. With a 240-high
            // margin area and a 160-high block, startY = 5 + (240 - 160) / 2 = 45.
            float textHeight = tituloSize.Height + 5 + barcodeImage.Height + 5 + codigoSize.Height;
            float startY = e.MarginBounds.Top + (e.MarginBounds.Height - textHeight) / 2;

            // Dibujar el título centrado
            float titleX = e.MarginBounds.Left + (e.MarginBounds.Width - tituloSize.Width) / 2;
            e.Graphics.DrawString(titulo, fontTitulo, Brushes.Black, titleX, startY);
            // The real gaps drawn below are 10 units, and the barcode height used is the scaled
            // one from the next step.
            startY += tituloSize.Height + 10;

            // Dibujar el código de barras centrado
            int maxWidth = Math.Min(barcodeImage.Width, e.MarginBounds.Width);
            // Multiplying before dividing keeps the aspect ratio exact in integer math. Dividing
            // first would round the ratio to 0 whenever the bitmap is wider than the area.
            int maxHeight = barcodeImage.Height * maxWidth / barcodeImage.Width;
            float barcodeX = e.MarginBounds.Left + (e.MarginBounds.Width - maxWidth) / 2;
            e.Graphics.DrawImage(barcodeImage, new Rectangle((int)barcodeX, (int)startY, maxWidth, maxHeight));
            startY += maxHeight + 10;

            // Dibujar el código centrado
            float codigoX = e.MarginBounds.Left + (e.MarginBounds.Width - codigoSize.Width) / 2;
            e.Graphics.DrawString(codigoFleje, fontCodigo, Brushes.Black, codigoX, startY);
            startY += codigoSize.Height + 10;

            // Dibujar la fecha
            string currentDateTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            float dateX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString("Fecha : " + currentDateTime, fontTexto).Width) / 2;
            e.Graphics.DrawString("Fecha : " + currentDateTime, fontTexto, Brushes.Black, dateX, startY);
        };

        // Print failures such as an offline printer are only logged. The user gets no message on
        // screen.
        try
        {
            printDocument.Print();
            Debug.Log($"Fleje enviado a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir fleje: {e.Message}");
        }
    }

    /// <summary>
    /// Writes the document type name and number, for example "Boleta N° Documento : 1520". When no
    /// document is loaded it leaves the previous text in place.
    /// </summary>
    public void SetDocumentHeader()
    {
        if (DataManager.Instance.documentoConsultado != null)
         Output_Text.text = ParsearIdTipoDocumento(DataManager.Instance.documentoConsultado.IdTipoDocumento) + " N° Documento : " + DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();
    }
    /// <summary>
    /// The OT number shown is read from ordenConsultada, the same source PrintAltaOrdenDeTrabajo
    /// uses for its title and document name.
    /// </summary>
    public void SetOTHeader()
    {
        if (DataManager.Instance.OTActual != null)
            Output_Text.text = $" N° OT : {DataManager.Instance.ordenConsultada.NumeroOrden.ToString()}"; 
        else
            Modal.Raise("Documento no econtrado, Guarde OT y intentie imprimir denuevo");
    }

    /// <summary>
    /// Adds the test buttons on top of whatever is already visible. They are hidden again only if
    /// they are listed in Botones.
    /// </summary>
    public void ModoDePrueba()
    {
        BotonImprimirPruebaLogo.SetActive(true);
        BotonImprimirPruebaTexto.SetActive(true);
    }
    #endregion
    
    #region Codigo Minimarket
    /// <summary>
    /// Fills the dropdown with the names of installed printers. When there are none, it adds one
    /// placeholder option and disables the dropdown.
    /// </summary>
    private void LoadPrinters()
    {
        printerDropdown.ClearOptions();
        List<string> printers = new List<string>();

        foreach (var printerName in PrinterSettings.InstalledPrinters)
        {
            // InstalledPrinters yields strings, so ToString keeps each name exactly as the print
            // system reports it. That exact name is what PrinterSettings.PrinterName needs.
            printers.Add(printerName.ToString());
        }

        if (printers.Count == 0)
        {
            printers.Add("No se encontraron impresoras");
            printerDropdown.interactable = false;
        }
        else
        {
            printerDropdown.interactable= true;
        }
        
        printerDropdown.AddOptions(printers);

        // The placeholder text is never taken as a printer. With no printers, selectedPrinter
        // stays empty and every print method stops at its first check.
        if (printers.Count > 0 && printers[0] != "No se encontraron impresoras")
        {
            selectedPrinter = printers[0];
        }

        // Establecer evento de selección de impresora
             printerDropdown.onValueChanged.AddListener(OnPrinterSelected);
    }

    /// <summary>
    /// Exposes the current printer name. It is empty until LoadPrinters or a user selection sets
    /// it.
    /// </summary>
    public string GetSelectedPrinter()
    {
        return selectedPrinter;
    }

    /// <summary>
    /// Prints the closing only when the day's payment list exists and has entries. Otherwise it
    /// returns without printing or logging anything.
    /// </summary>
    public void PrintCierreDeCaja()
    {
        if (DataManager.Instance.importesDelDia != null && DataManager.Instance.importesDelDia.Count>0)
        {
            PrintCierreDeCaja(DataManager.Instance.importesDelDia);
        }
    }

        /// <summary>
        /// Prints the cash-closing summary on a 2.75-inch roll. It draws a title with the register
        /// name, the cashier, the payment date, and a table of time, receipt numbers and amount per
        /// payment. After the table come totals per payment method and the emission time.
        /// </summary>
        public void PrintCierreDeCaja(List<PagosPorCajaYDiaViewModel> importesDelDia)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        // 2.75 by 11.69 inches. Everything has to fit on this one page, because the handler never
        // sets HasMorePages.
        PaperSize customPaperSize = new PaperSize("Custom75mm", 275, 1169); // alto de página: con 0 la hoja sale vacía
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        printDocument.PrintPage += (sender, e) =>
        {
            float lineX = e.MarginBounds.Left;
            float yOffset = e.MarginBounds.Top;

            // Definir las fuentes
            Font heavyFont = new Font("Courier New", 12, FontStyle.Bold);
            Font boldFont = new Font("Courier New", 10, FontStyle.Bold);
            Font normalFont = new Font("Courier New", 8);
            Font totalFont = new Font("Courier New", 10, FontStyle.Bold);

            // Calcular la altura de la línea para cada fuente
            float normalLineHeight = heavyFont.GetHeight(e.Graphics) ;
            float boldLineHeight = boldFont.GetHeight(e.Graphics) ;
            float smallLineHeight = normalFont.GetHeight(e.Graphics);
            float totalLineHeight = totalFont.GetHeight(e.Graphics) ;

            // Título del documento endrito
            string title = "CIERRE DE CAJA";
            string tituloSubTitulo = ": " + DataManager.Instance.CajaActual.NombreCaja;
            float titleX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(title, heavyFont).Width) / 2;
            e.Graphics.DrawString(title, heavyFont, Brushes.Black, titleX, yOffset);
            yOffset += normalLineHeight;
            titleX      = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tituloSubTitulo, heavyFont).Width) / 2;
            e.Graphics.DrawString(tituloSubTitulo, heavyFont, Brushes.Black, titleX, yOffset);
            yOffset += normalLineHeight + 10;
            string cajero = "Cajero: "+DataManager.Instance.Credenciales.nombre;
            e.Graphics.DrawString(cajero, totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight + 10;
                // Imprimir la fecha de los pagos
            if (importesDelDia.Any())
            {
                // The date comes from the first entry only. Each row then shows just the hour and
                // minute of its own payment.
                string fechaPago = importesDelDia.First().FechaHoraPago.ToString("dd/MM/yyyy");
                e.Graphics.DrawString("Fecha: " + fechaPago, boldFont, Brushes.Black, lineX, yOffset);
                yOffset += boldLineHeight + 5;
            }


    
            // Cabecera de la tabla
            e.Graphics.DrawString("HORA", boldFont, Brushes.Black, lineX, yOffset);
            // The columns start at fixed offsets of 0, 80 and 200 from the left margin. The
            // 120-wide wrap width below keeps receipt numbers between the second and third column.
            e.Graphics.DrawString("COMPROBANTES", boldFont, Brushes.Black, lineX + 80, yOffset);
            e.Graphics.DrawString("TOTAL", boldFont, Brushes.Black, lineX + 200, yOffset);
            yOffset += boldLineHeight + 5;

            // Imprimir los items del documento
            foreach (var item in importesDelDia)
            {
                string horaPago = item.FechaHoraPago.ToString("HH:mm");
                // es-ES with N0 uses a dot as the thousands separator and no decimals, so 1234567
                // prints as "1.234.567".
                string Pagado = item.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

                // Imprimir la hora del pago
                e.Graphics.DrawString(horaPago, normalFont, Brushes.Black, lineX, yOffset);

                // Procesar los números de comprobante
                List<string> comprobantesLines = WrapTextPorAncho(e.Graphics, item.NumerosComprobante, normalFont, 120);

                // Primera línea de los comprobantes junto a la hora
                if (comprobantesLines.Count > 0)
                {
                    e.Graphics.DrawString(comprobantesLines[0], normalFont, Brushes.Black, lineX + 80, yOffset);
                }

                // Imprimir el total pagado
                e.Graphics.DrawString(Pagado, normalFont, Brushes.Black, lineX + 200, yOffset);

                // Imprimir las líneas adicionales de los comprobantes
                yOffset += smallLineHeight;
                for (int i = 1; i < comprobantesLines.Count; i++)
                {
                    e.Graphics.DrawString(comprobantesLines[i], normalFont, Brushes.Black, lineX + 80, yOffset);
                    yOffset += smallLineHeight;
                }
            }

             // Totales al final
            yOffset += 10;
            // Each total adds one payment-method field across all entries. TotalPagado is summed
            // separately and is not computed from the method totals.
            decimal totalPagadoEnCaja = importesDelDia.Sum(p => p.TotalPagado);
            decimal totalEfectivoEnCaja = importesDelDia.Sum(p => p.Efectivo);
            decimal totalCreditoEnCaja =  importesDelDia.Sum(p => p.TarjetaCredito);
            decimal totalDebitoEnCaja = importesDelDia.Sum(p => p.TarjetaDebito);
            decimal totalTransferenciasEnCaja =importesDelDia.Sum(p => p.TransferenciaBancaria);
            decimal totalChequeEnCaja = importesDelDia.Sum(p => p.Cheque);
            decimal totalPendienteEnCaja =importesDelDia.Sum(p => p.CuentaCorriente);
            e.Graphics.DrawString("TOTALES:", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            // These amounts use N0 with the current thread culture, while the rows above use es-ES
            // explicitly.
            e.Graphics.DrawString($"Efectivo: {totalEfectivoEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            e.Graphics.DrawString($"Crédito: {totalCreditoEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            e.Graphics.DrawString($"Débito: {totalDebitoEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            e.Graphics.DrawString($"Transferencias: {totalTransferenciasEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            e.Graphics.DrawString($"Cheque: {totalChequeEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            e.Graphics.DrawString($"Cta. Corriente: {totalPendienteEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);
            yOffset += totalLineHeight;
            e.Graphics.DrawString($"Total del día: {totalPagadoEnCaja:N0}", totalFont, Brushes.Black, lineX, yOffset);


            // Imprimir la fecha y hora de creación del documento
            yOffset += boldLineHeight * 5;
            // The emission time is when the sheet is printed, not when the payments were made.
            string currentDateTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            float footerX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(currentDateTime, normalFont).Width) / 2;
            e.Graphics.DrawString("Fecha de Emisión: " + currentDateTime, normalFont, Brushes.Black, footerX, yOffset);

        };

        try
        {
            printDocument.Print();
            Debug.Log($"Cierre de caja enviado a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir: {e.Message}");
        }
    }

  
    /// <summary>
    /// Prints the receipt for documentoConsultado on a 2.90-inch roll. It draws the logo, document
    /// type, number and payment type, then company and branch data, the seller, one line group per
    /// item with its total on the right, the summary totals and the emission date. Quotes also get
    /// a closing notice.
    /// </summary>
    public void PrintDocument()
    {
        if (String.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        PaperSize customPaperSize = new PaperSize("Custom75mm", 290, 1169); // alto de página: con 0 la hoja sale vacía
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        // Margins(left, right, top, bottom) in hundredths of an inch. This gives 0.05 inch on the
        // left and top and 0.07 inch on the right and bottom.
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

        printDocument.PrintPage += (sender, e) =>
        {
            float lineX = e.MarginBounds.Left;
            float yOffset = e.MarginBounds.Top;

            Font boldFont = new Font("Courier New", 10, FontStyle.Bold);
            Font normalFont = new Font("Courier New", 8);
            Font boldSmallFont = new Font("Courier New", 8, FontStyle.Bold);
            Font totalFont = new Font("Courier New", 12, FontStyle.Bold); // Fuente más grande para el título

            float normalLineHeight = normalFont.GetHeight(e.Graphics);
            float boldLineHeight = boldFont.GetHeight(e.Graphics);

            // The document, head office and branch are read when the page is drawn, not when this
            // method is called. Whatever DataManager holds at that moment is what prints.
            Documento documento = DataManager.Instance.documentoConsultado;
            Empresa empresa = DataManager.Instance.CasaMatriz;

            // The logo sits at fixed coordinates measured from the page origin, not from
            // MarginBounds. It is drawn 120 by 120 whatever the image's own size is.
            float logoX = 80; // Desplazar el logo hacia la derecha
            float logoWidth = 120;
            float logoHeight = 120;

                // Logo de la empresa
            if (!string.IsNullOrEmpty(logoPath) && System.IO.File.Exists(logoPath))
            {
                Image logoImage = Image.FromFile(logoPath);
                e.Graphics.DrawImage(logoImage, logoX, yOffset, logoWidth, logoHeight);
            }
            // The logo's space is reserved even when the file is missing, so the text below lands
            // at the same height either way.
            yOffset += logoHeight + 5;


            // Tipo de documento
            string tipoDocumento = ParsearIdTipoDocumento(documento.IdTipoDocumento);
            string numeroDocumento = $"N° {documento.NumeroDocumento}";
            float tipoX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tipoDocumento, totalFont).Width) / 2;
            e.Graphics.DrawString(tipoDocumento, totalFont, Brushes.Black, tipoX, yOffset);
            yOffset += normalLineHeight+5;
            tipoX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(numeroDocumento, totalFont).Width) / 2;
            e.Graphics.DrawString(numeroDocumento, totalFont, Brushes.Black, tipoX, yOffset);
            yOffset +=  normalLineHeight +5;


            // Tipo de pago debajo del número de documento (justificado al centro)
            yOffset += 5;
            // Skips the payment line when IdTipoPago is null or 0. Any other id is converted by
            // ParsearTipoDePago, and unknown ids print as the default text.
            if (documento.IdTipoPago.HasValue && documento.IdTipoPago != 0)
            {
                string tipoPago = "Tipo de pago: " + ParsearTipoDePago(documento.IdTipoPago.Value);
                tipoX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tipoPago, boldFont).Width) / 2;
                e.Graphics.DrawString(tipoPago, boldFont, Brushes.Black, tipoX, yOffset);
                yOffset += normalLineHeight+5;
            }

            // Información de la empresa
            string[] empresaInfo = { $"RUT: {empresa.rut_empresa}", empresa.razon_social, empresa.giro};
            foreach (var linea in empresaInfo)
            {
                yOffset = PrintWrappedText(e, linea, boldFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            }

            // Información de la Casa Matriz
            yOffset += 5;
            e.Graphics.DrawString("Casa Matriz", boldFont, Brushes.Black, lineX, yOffset);
            yOffset += boldLineHeight;
            yOffset = PrintWrappedText(e, "Dirección: " + empresa.direccion.direccion, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            yOffset = PrintWrappedText(e, empresa.direccion.comuna + ", " + empresa.direccion.ciudad, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            yOffset = PrintWrappedText(e, "Teléfono: " + empresa.contacto.telefono_principal, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            // The head-office email line appears only when an address is set.
            if (!string.IsNullOrEmpty(empresa.contacto.email))
            {
                yOffset = PrintWrappedText(e, "Email: " + empresa.contacto.email, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            }

            // Información de la Sucursal
            yOffset += 5;
            Sucursal sucursal = DataManager.Instance.sucursalActual;
            yOffset = PrintWrappedText(e, "SUCURSAL: " + sucursal.Nombre, boldFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            // The branch address lines are optional. The branch name line always prints.
            if (sucursal.Direccion != null)
            {
                    yOffset = PrintWrappedText(e, sucursal.Direccion.direccion, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
                    yOffset = PrintWrappedText(e, sucursal.Direccion.comuna + ", " + sucursal.Direccion.ciudad, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            }
            yOffset += 5;
            yOffset = PrintWrappedText(e, "Vendedor: " + documento.NombreVendedor, normalFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);

            // Detalle del documento
            yOffset += 5;
            // This caption is 39 characters long, so the 40-character wrap keeps it on one line.
            yOffset = PrintWrappedText(e, "Item. Cantidad. V.Unidad. Desc. V.Total", boldSmallFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);
            yOffset += 5;

            // Imprimir los items del documento
            foreach (var item in documento.ListaItem?.Items ?? new List<Item>())
            {
                string cantidad = FormatearDecimal(item.Cantidad);
                string valorUnitario = FormatearDecimal(item.PrecioUnitario);
                // The discount text appears only when DescuentoTotal is above zero, and a null
                // value counts as no discount. The non-breaking spaces keep the sign, "$" and
                // amount together, because the wrap splits only on ordinary spaces.
                string desc = item.DescuentoTotal > 0 ? "-\u00A0$" + FormatearDecimal(item.DescuentoTotal.Value) : "";
                string valorTotal = "\u00A0$" + FormatearDecimal(item.ValorTotal);

                // Crear una sola cadena con descripción, cantidad, valorUnitario y desc
                string linea = $"{item.Descripcion} x {cantidad} ${valorUnitario} {desc}".Trim();
                
                // Ajustar la longitud máxima para que deje espacio para el valorTotal
                float maxLineaWidth = e.MarginBounds.Width - e.Graphics.MeasureString(valorTotal, normalFont).Width - 10;
                
                // Dividir la línea completa en múltiples líneas si es necesario
                List<string> lineasItem = WrapTextPorAncho(e.Graphics, linea, normalFont, maxLineaWidth);

                // Imprimir la primera línea junto con el valor total
                e.Graphics.DrawString(lineasItem[0], normalFont, Brushes.Black, lineX, yOffset);
                // Right-aligns the item total 5 units inside the right margin, level with the
                // first description line.
                float valorTotalX = e.MarginBounds.Right - e.Graphics.MeasureString(valorTotal, normalFont).Width - 5;
                e.Graphics.DrawString(valorTotal, normalFont, Brushes.Black, valorTotalX, yOffset);

                // Imprimir las líneas adicionales si el texto del item fue muy largo
                for (int i = 1; i < lineasItem.Count; i++)
                {
                    yOffset += normalLineHeight;
                    e.Graphics.DrawString(lineasItem[i], normalFont, Brushes.Black, lineX, yOffset);
                }

                // After the last wrapped line, moves down one and a half lines so items are
                // visibly separated.
                yOffset += normalLineHeight *1.5f;
            }
            
            // Totales al final
            yOffset += 10;
            // Every total is right-aligned by subtracting its measured width from the right edge
            // of the margin area.
            float totalX = e.MarginBounds.Right;
            string totalDescuentos = $"Total Descuentos: ${FormatearDecimal(documento.TotalDescuentos ?? 0)}";
            SizeF descuentoSize = e.Graphics.MeasureString(totalDescuentos, boldFont);
            float descuentoX = totalX - descuentoSize.Width;
            e.Graphics.DrawString(totalDescuentos, boldFont, Brushes.Black, descuentoX, yOffset);
            yOffset += normalLineHeight;
            string neto = $"Neto: ${FormatearDecimal(documento.Neto)}";
            SizeF netoSize = e.Graphics.MeasureString(neto, boldFont);
            float netoX = totalX - netoSize.Width;
            e.Graphics.DrawString(neto, boldFont, Brushes.Black, netoX, yOffset);
            yOffset += normalLineHeight;
            // Prints the stored Iva value as it is. The "19%" in the label is fixed text, and this
            // code does not calculate it.
            string iva = $"IVA 19%: ${FormatearDecimal(documento.Iva)}";
            SizeF ivaSize = e.Graphics.MeasureString(iva, boldFont);
            float ivaX = totalX - ivaSize.Width;
            e.Graphics.DrawString(iva, boldFont, Brushes.Black, ivaX, yOffset);
            yOffset += normalLineHeight;
            string total = $"TOTAL: ${FormatearDecimal(documento.Total)}";
            SizeF totalSize = e.Graphics.MeasureString(total, boldFont);
            float totalFontX = totalX - totalSize.Width;
            e.Graphics.DrawString(total, boldFont, Brushes.Black, totalFontX, yOffset);
            yOffset += normalLineHeight;

            // Fecha de emisión
            yOffset += 10;
            // Uses the document's own FechaEmision, unlike the label and closing prints, which
            // stamp the current time.
            string fechaEmision = $"Fecha de Emisión: {documento.FechaEmision:dd/MM/yyyy HH:mm}";
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(fechaEmision, normalFont).Width) / 2;
            e.Graphics.DrawString(fechaEmision, normalFont, Brushes.Black, fechaX, yOffset);
            yOffset += 10;

            // Id 4 is the quote type in ParsearIdTipoDocumento. Only quotes get the notice that
            // stock is not reserved and prices may change.
            if(documento.IdTipoDocumento == 4)
            {
                string mensajeReserva = $"Esta cotizacion no genera una reserva de stock, los productos señalados pueden no estar disponibles en el futuro y los precios referidos pueden variar.";
                yOffset = PrintWrappedText(e, mensajeReserva, boldSmallFont, Brushes.Black, lineX, yOffset, 40, normalLineHeight);            
                yOffset += 10; 
            }
        };

        try
        {
            printDocument.Print();
            Debug.Log($"Documento enviado a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir: {e.Message}");
        }
    }

    /// <summary>
    /// Greedy word wrap by measured width. It keeps adding words while the measured line fits
    /// maxWidth and starts a new line with the word that overflows. A single word wider than
    /// maxWidth is never split, so it sits whole on its own line. An empty string produces an empty
    /// list.
    /// </summary>
    private List<string> WrapTextPorAncho(Graphics graphics, string text, Font font, float maxWidth)
    {
        List<string> lines = new List<string>();
        StringBuilder currentLine = new StringBuilder();
        
        string[] words = text.Split(' ');

        foreach (var word in words)
        {
            // Measures the line as it would look with the next word added, joined by exactly one
            // space, before deciding whether to commit it.
            string potentialLine = currentLine.Length == 0 ? word : $"{currentLine} {word}";
            float lineWidth = graphics.MeasureString(potentialLine, font).Width;

            // For example, with "Aceite 5W30 sintético" and a width that fits only the first two
            // words, the first line is "Aceite 5W30" and "sintético" starts the second.
            if (lineWidth > maxWidth)
            {
                lines.Add(currentLine.ToString());
                currentLine.Clear().Append(word);  // Comenzar nueva línea con la palabra actual
            }
            else
            {
                currentLine.Append((currentLine.Length == 0 ? "" : " ") + word);  // Añadir espacio entre palabras
            }
        }

        if (currentLine.Length > 0)
        {
            lines.Add(currentLine.ToString());
        }

        return lines;
    }

 /// <summary>
 /// Prints a pick slip for documentoConsultado on a 2.95-inch roll. Under a title and the branch
 /// data, each product appears in two half-width columns: code plus description on the left, and
 /// quantity plus stock location on the right.
 /// </summary>
 public void PrintRetiroDeBodega()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        PaperSize customPaperSize = new PaperSize("Custom75mm", 295, 1169); // alto de página: con 0 la hoja sale vacía
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

        printDocument.PrintPage += (sender, e) =>
        {
            float lineX = e.MarginBounds.Left;
            float yOffset = e.MarginBounds.Top;

            Font largeFont = new Font("Courier New", 14, FontStyle.Bold);
            Font boldFont = new Font("Courier New", 10, FontStyle.Bold);
            Font normalFont = new Font("Courier New", 8);

            // This is the 14pt title's height, used only to step past the title line.
            float normalLineHeight = largeFont.GetHeight(e.Graphics);
            float boldLineHeight = boldFont.GetHeight(e.Graphics);
            float smallLineHeight = normalFont.GetHeight(e.Graphics);

            Documento documento = DataManager.Instance.documentoConsultado;
            Sucursal sucursal = DataManager.Instance.sucursalActual;


            // Título del Documento
            string tituloDocumento = "Retiro de Bodega";
                
            float tipoX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tituloDocumento, largeFont).Width) / 2;
            e.Graphics.DrawString(tituloDocumento, largeFont, Brushes.Black, tipoX, yOffset);
            yOffset += normalLineHeight + 5;

            yOffset = PrintWrappedText(e, "SUCURSAL: " + sucursal.Nombre, boldFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, boldLineHeight);
            if (sucursal.Direccion != null)
            {
                yOffset = PrintWrappedText(e, sucursal.Direccion.direccion, normalFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, smallLineHeight);
                yOffset = PrintWrappedText(e, sucursal.Direccion.comuna + ", " + sucursal.Direccion.ciudad, normalFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, smallLineHeight);
            }

            // Detalle del documento
            yOffset += 5;
            // Línea de detalles de productos
            string linea = $"Código. Descrip. Cant. Ubicación";
            e.Graphics.DrawString(linea, boldFont, Brushes.Black, lineX, yOffset);
            yOffset += boldLineHeight;  // Ajustar el desplazamiento del siguiente contenido
            // Filtrar productos por IdTipoItem = 1 (Productos)
            var productos = documento.ListaItem?.Items?.FindAll(i => i.IdTipoItem == 1) ?? new List<Item>();

            if (productos.Count == 0)
            {
                // Mostrar mensaje si no hay productos disponibles
                yOffset = PrintWrappedText(e, "No hay productos disponibles.", normalFont, Brushes.Black, lineX, yOffset, 40, smallLineHeight);
            }
            else
            {
                // Imprimir los productos del documento
                foreach (var item in productos)
                {
                    // Dividir el área disponible de la página en dos secciones: 50% para el producto y 50% para la ubicación
                    float columnWidthProducto = e.MarginBounds.Width * 0.50f;
                    float columnWidthUbicacion = e.MarginBounds.Width * 0.50f;

                    // Preparar el texto de código y descripción del producto
                    string productoTexto = $"{item.CodigoInterno} {item.Descripcion}";
                    List<string> lineasProducto = WrapTextPorAncho(e.Graphics, productoTexto, normalFont, columnWidthProducto);

                    // Preparar el texto de cantidad y ubicación
                    string ubicacionTexto = $"x {item.Cantidad:N0} | {DataManager.Instance.ObtenerNombreUbicacionPorId(item.IdUbicacionStock ?? 0)}";
                    List<string> lineasUbicacion = WrapTextPorAncho(e.Graphics, ubicacionTexto, normalFont, columnWidthUbicacion);

                    // Encontrar el número máximo de líneas entre producto y ubicación
                    int maxLines = Math.Max(lineasProducto.Count, lineasUbicacion.Count);

                    // Iterar sobre las líneas de producto y ubicación
                    for (int i = 0; i < maxLines; i++)
                    {
                        // Dibujar la descripción del producto a la izquierda (si existe)
                        if (i < lineasProducto.Count)
                        {
                            e.Graphics.DrawString(lineasProducto[i], normalFont, Brushes.Black, lineX, yOffset);
                        }

                        // Dibujar la ubicación a la derecha (si existe) con un pequeño desplazamiento
                        if (i < lineasUbicacion.Count)
                        {
                            // The 1-unit offset keeps the location text from touching the end of
                            // the product column.
                            float ubicacionX = lineX + columnWidthProducto+1;  // Desplazar la ubicación cerca del producto
                            e.Graphics.DrawString(lineasUbicacion[i], normalFont, Brushes.Black, ubicacionX, yOffset);
                        }

                        // Incrementar el offset para la siguiente línea
                        yOffset += smallLineHeight;
                    }

                    // Añadir un espaciado entre productos
                    yOffset += smallLineHeight * 0.5f;
                }
            }

            // Incrementar espacio hacia la fecha de emisión
            yOffset += 10;

            // Fecha de Emisión
            string fechaEmision = $"Fecha de Emisión: {documento.FechaEmision:dd/MM/yyyy HH:mm}";
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(fechaEmision, boldFont).Width) / 2;
            e.Graphics.DrawString(fechaEmision, boldFont, Brushes.Black, fechaX, yOffset);
        };

        try
        {
            printDocument.Print();
            Debug.Log($"Guía de despacho enviada a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir: {e.Message}");
        }
    }

    /// <summary>
    /// Prints a cash-withdrawal slip with a title, date, amount, cashier, receiver, an optional
    /// comment, and a signature line. The retiro fields are read when the page is drawn.
    /// </summary>
    public void PrintRetiroDeEfectivo(RetiroResultViewModel retiro)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        PaperSize customPaperSize = new PaperSize("Custom75mm", 295, 1169); // alto de página: con 0 la hoja sale vacía
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

        printDocument.PrintPage += (sender, e) =>
        {
            float lineX = e.MarginBounds.Left;
            float yOffset = e.MarginBounds.Top;

            // Definir las fuentes
            Font boldFont = new Font("Courier New", 12, FontStyle.Bold); // Fuente más grande para el título
            Font normalFont = new Font("Courier New", 10); // Fuente del cuerpo

            // Título del comprobante de retiro
            string title = "COMPROBANTE RETIRO DE EFECTIVO";
            float titleX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(title, boldFont).Width) / 2;
            e.Graphics.DrawString(title, boldFont, Brushes.Black, titleX, yOffset);
            yOffset += boldFont.GetHeight(e.Graphics) + 5;

            e.Graphics.DrawString($"Fecha: {retiro.Fecha:dd/MM/yyyy HH:mm}", normalFont, Brushes.Black, lineX, yOffset);
            yOffset += normalFont.GetHeight(e.Graphics) + 3;

            e.Graphics.DrawString($"Monto: ${retiro.Monto:N0}", normalFont, Brushes.Black, lineX, yOffset);
            yOffset += normalFont.GetHeight(e.Graphics) + 3;

            e.Graphics.DrawString($"Cajero: {retiro.NombreCajero}", normalFont, Brushes.Black, lineX, yOffset);
            yOffset += normalFont.GetHeight(e.Graphics) + 3;

            e.Graphics.DrawString($"Receptor: {retiro.Receptor}", normalFont, Brushes.Black, lineX, yOffset);
            yOffset += normalFont.GetHeight(e.Graphics) + 3;

            // The comment line is drawn only when a comment exists. It is drawn as a single
            // unwrapped line.
            if (!string.IsNullOrEmpty(retiro.Comentario))
            {
                e.Graphics.DrawString($"Comentario: {retiro.Comentario}", normalFont, Brushes.Black, lineX, yOffset);
                yOffset += normalFont.GetHeight(e.Graphics) + 3;
            }

            // Línea de firma
            yOffset += 100;
            e.Graphics.DrawLine(Pens.Black, lineX, yOffset, e.MarginBounds.Right, yOffset);
            yOffset += 5;
            e.Graphics.DrawString("Firma:", normalFont, Brushes.Black, lineX, yOffset);
        };

        try
        {
            printDocument.Print();
            Debug.Log($"Comprobante Retiro de Efectivo enviado a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir comprobante: {e.Message}");
        }
    }

    // Clase personalizada para el renderizado del código de barras en Bitmap
    public class MyBitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            Bitmap bitmap = new Bitmap(width, height);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    bitmap.SetPixel(x, y, matrix[x, y] ? Color.Black : Color.White);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Forwards to the four-argument overload with null options.
        /// </summary>
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }
    }

    /// <summary>
    /// Sends one page with the logo and the head-office data, so the printer and layout can be
    /// checked. It does not set a paper size or margins, so the printer's default page is used and
    /// positions are fixed coordinates rather than MarginBounds.
    /// </summary>
    public void PrintTestPage()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        printDocument.PrintPage += (sender, e) =>
        {
            // Configuración del logo
            float logoX = 80; // Desplazar el logo hacia la derecha
            float logoY = 0;  // Posición inicial desde la parte superior
            float logoWidth = 120;
            float logoHeight = 120;

            // Logo de la empresa
            if (!string.IsNullOrEmpty(logoPath) && System.IO.File.Exists(logoPath))
            {
                Image logoImage = Image.FromFile(logoPath);
                e.Graphics.DrawImage(logoImage, logoX, logoY, logoWidth, logoHeight);
                logoY += logoHeight + 5;
            }

            // Definición de fuentes y posición inicial
            float lineX = 1;
            // Text starts 10 units below the logo's height whether or not the logo was drawn,
            // matching the reserved space in PrintDocument.
            float yOffset = logoHeight + 10;
            Empresa empresa = DataManager.Instance.CasaMatriz;
            Font boldFont = new Font("Courier New", 10, FontStyle.Bold);
            Font normalFont = new Font("Courier New", 8);
            float boldLineHeight = boldFont.GetHeight(e.Graphics);
            float normalLineHeight = normalFont.GetHeight(e.Graphics);

            // Información de la empresa
            yOffset = PrintWrappedText(e, $"RUT: {empresa.rut_empresa}", boldFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, boldLineHeight);
            yOffset = PrintWrappedText(e, empresa.razon_social, boldFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, boldLineHeight);
            // The extra 5 units separate the company block from the address block.
            yOffset = PrintWrappedText(e, empresa.giro, boldFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, boldLineHeight) + 5;

            // Casa Matriz
            yOffset = PrintWrappedText(e, empresa.direccion.direccion, normalFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, normalLineHeight);
            yOffset = PrintWrappedText(e, $"{empresa.direccion.comuna}, {empresa.direccion.ciudad}", normalFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, normalLineHeight);
            yOffset = PrintWrappedText(e, $"Teléfono: {empresa.contacto.telefono_principal}", normalFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, normalLineHeight);
            if (!string.IsNullOrEmpty(empresa.contacto.email))
            {
                yOffset = PrintWrappedText(e, $"Email: {empresa.contacto.email}", normalFont, Brushes.Black, lineX, yOffset, maxCharsPerLine, normalLineHeight);
            }
        };

        try
        {
            printDocument.Print();
            Debug.Log($"Se ha enviado una página de prueba a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir: {e.Message}");
        }
    }

    /// <summary>
    /// Prints the loaded work order. When OTActual is null it logs an error and prints nothing.
    /// </summary>
    public void PrintOT()
    {
        if (DataManager.Instance.OTActual == null)
        {
            Debug.LogError("Sin datos de OT.");
            return;
        }
        PrintAltaOrdenDeTrabajo(DataManager.Instance.OTActual);
    }

    /// <summary>
    /// Prints a work order on an 8.27 by 11.69-inch sheet with 0.2-inch margins. It draws a header
    /// with the number and the entry and exit dates, then two columns of status and client data, a
    /// grid of vehicle fields, and ruled areas for entry and exit comments. After that come
    /// product, service and operator tables and the totals.
    /// </summary>
    public void PrintAltaOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ot)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        // The number comes from ordenConsultada rather than from ot. It is read here, before the
        // printer is validated, and the handler uses it for both the title and the document name.
        int NumeroOT = DataManager.Instance.ordenConsultada.NumeroOrden;

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        PaperSize customPaperSize = new PaperSize("A4", 827, 1169);
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);

        // Establecer el nombre del documento
        if (ot != null)
        {
            string numeroOrden = NumeroOT.ToString() ?? "SinNumero";
            string fechaActual = DateTime.Now.ToString("dd-MM-yyyy");
            // The job name shown in the print queue, for example "OT_152_" followed by today's
            // date as dd-MM-yyyy.
            printDocument.DocumentName = $"OT_{numeroOrden}_{fechaActual}";
        }
        else
        {
            printDocument.DocumentName = "OT_SinDatos";
        }

        printDocument.PrintPage += (sender, e) =>
        {
            // Inicialización de lineX y yOffset
            float lineX = e.MarginBounds.Left;
            float yOffset = e.MarginBounds.Top;

            // Definición de fuentes
            Font titleFont = new Font("Arial", 14, FontStyle.Bold);
            Font normalFont = new Font("Arial", 10);
            Font boldFont = new Font("Arial", 10, FontStyle.Bold);
            float normalLineHeight = normalFont.GetHeight(e.Graphics);
            // Despite its name, this is the 14pt title height. It is used only to step past the
            // header.
            float boldLineHeight = titleFont.GetHeight(e.Graphics);

            // Encabezado de la Orden de Trabajo
             string tituloOT = $"Orden de Trabajo - N° {NumeroOT}";
            float titleX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tituloOT, titleFont).Width) / 2;
            e.Graphics.DrawString(tituloOT, titleFont, Brushes.Black, titleX, yOffset);
            yOffset += boldLineHeight + 5;

            // Datos básicos de entrada y salida
            e.Graphics.DrawString("Fecha Entrada:", boldFont, Brushes.Black, lineX, yOffset);
            // A missing entry or exit date prints as a blank line to be filled in by hand.
            e.Graphics.DrawString($"{ot.FechaEntrada?.ToString("dd/MM/yyyy HH:mm") ?? "_________"}", normalFont, Brushes.Black, lineX + 150, yOffset);

            // Fecha y Hora de Salida en la misma línea
            e.Graphics.DrawString("Fecha Salida:", boldFont, Brushes.Black, lineX + 400, yOffset);
            e.Graphics.DrawString($"{ot.FechaSalida?.ToString("dd/MM/yyyy HH:mm") ?? "_________"}", normalFont, Brushes.Black, lineX + 550, yOffset);
            yOffset += normalLineHeight + 5;

            // Definir la posición de las columnas izquierda y derecha
            float firstColumn = lineX;
            // The two columns keep separate y offsets, so wrapped client data on the right does
            // not push the left column down.
            float secondColumn = lineX + e.MarginBounds.Width / 2;
            float firstYOffset = yOffset;
            float secondYOffset = yOffset; // Iniciar la segunda columna en la misma posición

            // Columna izquierda: Estado, Solicitante, Supervisor
            e.Graphics.DrawString("Estado:", boldFont, Brushes.Black, firstColumn, firstYOffset);
            e.Graphics.DrawString($"{ConvertirEstadoOT(ot.IdEstadoOT)}", normalFont, Brushes.Black, firstColumn + 100, firstYOffset);
            firstYOffset += normalLineHeight + 5;

            e.Graphics.DrawString("Solicitante:", boldFont, Brushes.Black, firstColumn, firstYOffset);
            e.Graphics.DrawString($"{ot.Solicitante ?? "_________"}", normalFont, Brushes.Black, firstColumn + 100, firstYOffset);
            firstYOffset += normalLineHeight;

            e.Graphics.DrawString("Supervisor:", boldFont, Brushes.Black, firstColumn, firstYOffset);
            string nombreSupervisor = DataManager.Instance.ObtenerNombreColaboradorPorId(ot.IdSupervisor);
            e.Graphics.DrawString($"{nombreSupervisor}", normalFont, Brushes.Black, firstColumn + 100, firstYOffset);
            firstYOffset += normalLineHeight;

            // Columna derecha: Cliente, Dirección, Teléfono, Email
            e.Graphics.DrawString("Cliente:", boldFont, Brushes.Black, secondColumn, secondYOffset);
            // The client text wraps within half the width minus the 100-unit label indent, which
            // keeps it inside the right column.
            secondYOffset = PrintWrappedTextWithMaxWidth(e, $"{ot.NombreCliente} ({ot.RutCliente})", normalFont, Brushes.Black, secondColumn + 100, secondYOffset, e.MarginBounds.Width / 2 - 100, normalLineHeight);

            if (!string.IsNullOrEmpty(ot.DireccionCliente))
            {
                e.Graphics.DrawString("Dirección:", boldFont, Brushes.Black, secondColumn, secondYOffset);
                secondYOffset = PrintWrappedTextWithMaxWidth(e, ot.DireccionCliente, normalFont, Brushes.Black, secondColumn + 100, secondYOffset, e.MarginBounds.Width / 2 - 100, normalLineHeight);
            }

            if (!string.IsNullOrEmpty(ot.TelefonoCliente))
            {
                e.Graphics.DrawString("Teléfono:", boldFont, Brushes.Black, secondColumn, secondYOffset);
                e.Graphics.DrawString($"{ot.TelefonoCliente}", normalFont, Brushes.Black, secondColumn + 100, secondYOffset);
                secondYOffset += normalLineHeight;
            }

            if (!string.IsNullOrEmpty(ot.EmailCliente))
            {
                e.Graphics.DrawString("Email:", boldFont, Brushes.Black, secondColumn, secondYOffset);
                e.Graphics.DrawString($"{ot.EmailCliente}", normalFont, Brushes.Black, secondColumn + 100, secondYOffset);
                secondYOffset += normalLineHeight;
            }

            // Actualizar yOffset para la siguiente línea después de las columnas
            yOffset = Math.Max(firstYOffset, secondYOffset);
            yOffset += 5;
            // Sección de datos del vehículo
            e.Graphics.DrawString("Vehículo:", boldFont, Brushes.Black, lineX, yOffset);
            yOffset += normalLineHeight;
            
            // Each entry is a label and a value. Missing values print as underscores so they can
            // be filled in by hand.
            string[][] datosVehiculo = new string[][]
            {
                new string[] { "Patente:", !string.IsNullOrEmpty(ot.PatenteVehiculo) ? $"{ot.PatenteVehiculo}" : "__________" },
                new string[] { "Marca:", !string.IsNullOrEmpty(ot.Marca) ? $"{ot.Marca}" : "__________" },
                new string[] { "Modelo:", !string.IsNullOrEmpty(ot.Modelo) ? $"{ot.Modelo}" : "__________" },
                new string[] { "Año:",ot.Year.HasValue ? $"{ot.Year}" : "__________" },
                new string[] { "Kilometraje Entrada:", ot.Kilometraje.HasValue ? $"{ot.Kilometraje}" : "__________" },
                new string[] { "Kilometraje Salida:", ot.KilometrajeSalida.HasValue ? $"{ot.KilometrajeSalida}" : "__________" },
                new string[] { "Chasis:",!string.IsNullOrEmpty(ot.Chassis) ? $"{ot.Chassis}": "__________"  },
                new string[] { "Versión:", !string.IsNullOrEmpty(ot.Version) ? $"{ot.Version}" : "__________" },
                new string[] { "Motor:", !string.IsNullOrEmpty(ot.Motor) ? $"{ot.Motor}" : "__________" },
                new string[] { "Filt.Aire:",!string.IsNullOrEmpty(ot.Faire) ? $"{ot.Faire}" : "__________" },
                new string[] { "Filt.Aceite:",!string.IsNullOrEmpty(ot.Faceite) ? $"{ot.Faceite}" : "__________" },
                new string[] { "Filt.Comb:", !string.IsNullOrEmpty(ot.Fcomb) ? $"{ot.Fcomb}" :"__________" },
                new string[] { "Color:", !string.IsNullOrEmpty(ot.Color) ? $"{ot.Color}" : "__________" },
                new string[] { "Trasera:", !string.IsNullOrEmpty(ot.Trasera) ? $"{ot.Trasera}" : "__________" },
                new string[] { "Delantera:", !string.IsNullOrEmpty(ot.Delantera) ? $"{ot.Delantera}" : "__________" },
                new string[] { "Próximo Servicio:", ot.ProximoServicio.HasValue ? $"{ot.ProximoServicio} km" : "__________" }
            };
            // Distribuir en columnas
            float columnWidth =  e.MarginBounds.Width / 4;
            float currentX = lineX;
            float currentY = yOffset;
            foreach (var dato in datosVehiculo)
            {
                string etiqueta = dato[0];
                string valor = dato[1];
                e.Graphics.DrawString(etiqueta, normalFont, Brushes.Black, currentX, currentY);
                // Each value starts 5 units after its measured label, inside the label's grid
                // cell.
                e.Graphics.DrawString(valor, normalFont, Brushes.Black, currentX + e.Graphics.MeasureString(etiqueta, normalFont).Width + 5, currentY);
                currentX += columnWidth;
                if (currentX + columnWidth > e.MarginBounds.Right) // Si no cabe, empieza una nueva fila
                {
                    currentX = lineX;
                    currentY += normalLineHeight;
                }
            }
            yOffset = currentY + normalLineHeight;
            yOffset += 5;

            // Mostrar comentarios inicial
            e.Graphics.DrawString("Comentarios de Entrada:", boldFont, Brushes.Black, lineX, yOffset);
            yOffset += normalLineHeight;
            string comentario = !string.IsNullOrEmpty(ot.Comentario) ? ot.Comentario : "Sin comentarios de Entrada";
            yOffset = PrintWrappedTextWithMaxWidth(e, comentario, normalFont, Brushes.Black, lineX, yOffset, e.MarginBounds.Width, normalLineHeight);
            // Steps back one line, so the first ruled line is drawn over the last comment line and
            // underlines it.
            yOffset -= normalLineHeight;
            // 13 ruled lines give room for handwritten notes under the printed comment.
            for (int n = 0; n < 13; n++)
            {
                e.Graphics.DrawString(new string('_', 100), normalFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;
            }


            // Mostrar comentarios de salida
            yOffset += 5;
            e.Graphics.DrawString("Comentarios de Salida:", boldFont, Brushes.Black, lineX, yOffset);
            yOffset += normalLineHeight;
            string comentarioSalida = !string.IsNullOrEmpty(ot.ComentarioSalida) ? ot.ComentarioSalida : "Sin comentarios de salida";
            yOffset = PrintWrappedTextWithMaxWidth(e, comentarioSalida, normalFont, Brushes.Black, lineX, yOffset, e.MarginBounds.Width, normalLineHeight);
            yOffset -= normalLineHeight;
            for (int n = 0; n < 13; n++)
            {
                e.Graphics.DrawString(new string('_', 100), normalFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;
            }
            yOffset += normalLineHeight;




            // Anchos de las columnas de ítems
            float[] columnWidths = new float[] { 150, 400, 80, 150 };

            // Filtrar productos (IdTipoItem != 2)
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem != 2))
            {
                e.Graphics.DrawString("Ítems - Productos", boldFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;

                // Definir los encabezados de la tabla
                string[] headers = { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                DrawRow(e, headers, boldFont, Brushes.Black, lineX, yOffset, columnWidths);
                yOffset += normalLineHeight;
                // Dibujar los ítems de la lista que no son servicios (IdTipoItem != 2)
                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem != 2))
                {
                    // Code and description are truncated with "..." to fit their columns. Quantity
                    // uses the default ToString, and the value uses N0 in the current culture.
                    string[] values = {
                        TruncateText(item.CodigoInterno, e, columnWidths[0], normalFont),
                        TruncateText(item.Descripcion, e, columnWidths[1], normalFont),
                        item.Cantidad.ToString(),
                        "$" + item.ValorTotal.ToString("N0")
                    };

                    DrawRow(e, values, normalFont, Brushes.Black, lineX, yOffset, columnWidths);
                    yOffset += normalLineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay productos en esta OT.", normalFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;
            }

            yOffset += 5;

            // Filtrar servicios (IdTipoItem == 2)
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem == 2))
            {
                e.Graphics.DrawString("Ítems - Servicios", boldFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;

                // Definir los encabezados de la tabla
                string[] headers = { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                DrawRow(e, headers, boldFont, Brushes.Black, lineX, yOffset, columnWidths);
                yOffset += normalLineHeight;
                // Dibujar los ítems de tipo servicio (IdTipoItem == 2)
                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem == 2))
                {
                    string[] values = {
                        TruncateText(item.CodigoInterno, e, columnWidths[0], normalFont),
                        TruncateText(item.Descripcion, e, columnWidths[1], normalFont),
                        item.Cantidad.ToString(),
                        "$" + item.ValorTotal.ToString("N0")
                    };

                    DrawRow(e, values, normalFont, Brushes.Black, lineX, yOffset, columnWidths);
                    yOffset += normalLineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay servicios en esta OT.", normalFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;
            }

            yOffset += 5;

            // Each operator row looks up the service and the collaborator by id through
            // DataManager.
            if (ot.OperadoresServicios.Any())
            {
                e.Graphics.DrawString("Operadores", boldFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;

                // Definir los encabezados de la tabla
                string[] headers = { "Nombre Servicio", "Operador", "Precio" };
                float[] operadoresColumnWidths = { 300, 300, 150 };  // Ajustar anchos de columnas

                // Dibujar los encabezados
                DrawRow(e, headers, boldFont, Brushes.Black, lineX, yOffset, operadoresColumnWidths);
                yOffset += normalLineHeight;

                // Dibujar los operadores con sus servicios
                foreach (var operadorServicio in ot.OperadoresServicios)
                {
                    var servicio = DataManager.Instance.ObtenerServicioPorId(operadorServicio.IdServicio);
                    // IdOperador must have a value, because .Value is read directly.
                    var nombreOperador = DataManager.Instance.ObtenerNombreColaboradorPorId(operadorServicio.IdOperador.Value);
                    string[] values = {
                        TruncateText(servicio?.Nombre ?? "No disponible", e, operadoresColumnWidths[0], normalFont),
                        TruncateText(nombreOperador ?? "No disponible", e, operadoresColumnWidths[1], normalFont),
                        "$" + servicio?.Precio.ToString("N0")
                    };

                    DrawRow(e, values, normalFont, Brushes.Black, lineX, yOffset, operadoresColumnWidths);
                    yOffset += normalLineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay Operadores asignados en esta OT.", normalFont, Brushes.Black, lineX, yOffset);
                yOffset += normalLineHeight;
            }         
            yOffset += 5;

            // Imprimir los totales generales por separado para productos y servicios
            var productos = ot.ListaItem.Items.Where(item => item.IdTipoItem != 2).ToList();
            var servicios = ot.ListaItem.Items.Where(item => item.IdTipoItem == 2).ToList();

            decimal totalProductos = productos.Sum(item => item.ValorTotal);
            decimal totalServicios = servicios.Sum(item => item.ValorTotal);
            decimal totalGeneral = totalProductos + totalServicios;

            e.Graphics.DrawString($"Total Productos: ${totalProductos:N0}", boldFont, Brushes.Black, lineX, yOffset);
            yOffset += normalLineHeight;

            e.Graphics.DrawString($"Total Servicios: ${totalServicios:N0}", boldFont, Brushes.Black, lineX, yOffset);
            yOffset += normalLineHeight;

            e.Graphics.DrawString($"TOTAL GENERAL: ${totalGeneral:N0}", titleFont, Brushes.Black, lineX, yOffset);
            yOffset += normalLineHeight * 2;
            e.Graphics.DrawString("Esta OT no representa una boleta o voucher de pago, los valores señalados pueden variar.", normalFont, Brushes.Black, lineX, yOffset);

        };

        try
        {
            printDocument.Print();
            Debug.Log($"OT enviada a la impresora: {selectedPrinter}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error al imprimir OT: {e.Message}");
        }
    }

    /// <summary>
    /// Draws the values left-aligned on one line, moving right by each column width. columnWidths
    /// needs at least as many entries as values.
    /// </summary>
    private void DrawRow(PrintPageEventArgs e, string[] values, Font font, Brush brush, float x, float y, float[] columnWidths)
    {
        float currentX = x;
        for (int i = 0; i < values.Length; i++)
        {
            e.Graphics.DrawString(values[i], font, brush, currentX, y);
            currentX += columnWidths[i];
        }
    }

    /// <summary>
    /// Returns the text unchanged if it fits. Otherwise it drops characters from the end until the
    /// text plus "..." fits. For example, "Filtro de aceite sintético" in a narrow column might
    /// become "Filtro de ac...". If even "..." is too wide, the result is just "...".
    /// </summary>
    private string TruncateText(string text, PrintPageEventArgs e, float maxWidth, Font font)
    {
        if (e.Graphics.MeasureString(text, font).Width <= maxWidth)
        {
            return text;
        }
        while (e.Graphics.MeasureString(text + "...", font).Width > maxWidth && text.Length > 0)
        {
            text = text.Substring(0, text.Length - 1);
        }
        return text + "...";
    }

    /// <summary>
    /// Greedy word wrap by measured width that draws as it goes and returns the y just below the
    /// last line. Each drawn line keeps a trailing space. An empty string still draws one blank
    /// line and advances y by one lineHeight.
    /// </summary>
    private float PrintWrappedTextWithMaxWidth(PrintPageEventArgs e, string text, Font font, Brush brush, float x, float y, float maxWidth, float lineHeight)
    {
        string[] words = text.Split(' ');
        string currentLine = "";

        foreach (string word in words)
        {
            string testLine = currentLine + word + " ";
            // The trailing space is counted when measuring, so a line that would just fit without
            // it moves to the next line.
            if (e.Graphics.MeasureString(testLine, font).Width > maxWidth)
            {
                e.Graphics.DrawString(currentLine, font, brush, x, y);
                y += lineHeight;
                currentLine = word + " ";
            }
            else
            {
                currentLine = testLine;
            }
        }

        if (!string.IsNullOrEmpty(currentLine))
        {
            e.Graphics.DrawString(currentLine, font, brush, x, y);
            y += lineHeight;
        }

        return y;
    }
    /// <summary>
    /// Maps work-order state ids 1 to 4 to their names. Any other id prints as "Desconocido".
    /// </summary>
    private string ConvertirEstadoOT(int idEstado)
{
    switch (idEstado)
    {
        case 1:
            return "Sin Iniciar";
        case 2:
            return "Iniciado";
        case 3:
            return "Cerrado";
        case 4:
            return "Cancelado";
        default:
            return "Desconocido";
    }
}

    /// <summary>
    /// Wraps by character count through WrapText, draws each line at x, and returns the y below the
    /// last one. Callers chain the returned value to stack blocks.
    /// </summary>
    private float PrintWrappedText(PrintPageEventArgs e, string text, Font font, Brush brush, float x, float y, int maxCharsPerLine, float lineHeight)
    {
        var wrappedLines = WrapText(text, maxCharsPerLine);
        foreach (var line in wrappedLines)
        {
            e.Graphics.DrawString(line, font, brush, x, y);
            y += lineHeight;
        }
        return y;
    }

    /// <summary>
    /// Truncates toward zero before formatting, so 12345.99 becomes "12.345" and not 12.346. es-ES
    /// supplies the dot separator.
    /// </summary>
    private string FormatearDecimal(decimal value)
    {
        return Math.Truncate(value).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Greedy wrap by character count. For example, with a limit of 10, "Hola mundo grande" becomes
    /// "Hola mundo" and "grande". The space after each word is not counted in the limit check, and
    /// TrimEnd removes it from the stored line. An empty string gives one empty line.
    /// </summary>
    private List<string> WrapText(string text, int maxCharsPerLine)
    {
        List<string> lines = new List<string>();
        string[] words = text.Split(' ');
        string currentLine = "";

        foreach (var word in words)
        {
            if ((currentLine + word).Length > maxCharsPerLine)
            {
                lines.Add(currentLine.TrimEnd());
                currentLine = word + " ";
            }
            else
            {
                currentLine += word + " ";
            }
        }

        if (!string.IsNullOrEmpty(currentLine))
        {
            lines.Add(currentLine.TrimEnd());
        }

        return lines;
    }

    /// <summary>
    /// Draws a grid table. Headers sit on the first row, then each row, with a horizontal line
    /// under the header and under every row. Columns whose index is in centeredColumns are centered
    /// in their cell and the others are left-aligned. Vertical lines mark each column start, plus
    /// one at x + tableWidth.
    /// </summary>
    private void DrawTableWithCenteredColumns(PrintPageEventArgs e, string[] headers, List<string[]> rows, Font font, float x, float y, float tableWidth, float[] columnWidths, float rowHeight, int[] centeredColumns)
    {
        float currentY = y;
        float currentX = x;

        // Dibujar encabezados
        foreach (var header in headers)
        {
            e.Graphics.DrawString(header, font, Brushes.Black, currentX, currentY);
            currentX += columnWidths[Array.IndexOf(headers, header)];
        }
        currentY += rowHeight;

        // Dibujar línea inferior del encabezado
        e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);

        // Dibujar filas
        foreach (var row in rows)
        {
            currentX = x;
            for (int i = 0; i < row.Length; i++)
            {
                if (centeredColumns.Contains(i))
                {
                    // Calcular el ancho de la cadena para centrarla
                    SizeF stringSize = e.Graphics.MeasureString(row[i], font);
                    float centeredX = currentX + (columnWidths[i] - stringSize.Width) / 2;
                    e.Graphics.DrawString(row[i], font, Brushes.Black, centeredX, currentY);
                }
                else
                {
                    e.Graphics.DrawString(row[i], font, Brushes.Black, currentX, currentY);
                }
                currentX += columnWidths[i];
            }
            currentY += rowHeight;

            // Dibujar línea horizontal inferior de cada fila
            e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);
        }

        // Dibujar líneas verticales
        currentX = x;
        for (int i = 0; i < columnWidths.Length; i++)  // Dibujar una línea para cada columna
        {
            e.Graphics.DrawLine(Pens.Black, currentX, y, currentX, currentY);
            currentX += columnWidths[i];
        }
        e.Graphics.DrawLine(Pens.Black, x + tableWidth, y, x + tableWidth, currentY);  // Última línea al final de la tabla
    }

      /// <summary>
      /// Draws a bordered table whose header row has lines above and below it. It draws vertical
      /// lines once for the header and again for the full table height. Header and row text is
      /// left-aligned, and each row gets a line underneath.
      /// </summary>
      private void DrawTable(PrintPageEventArgs e, string[] headers, List<string[]> rows, Font font, float x, float y, float tableWidth, float[] columnWidths, float rowHeight)
    {
        float currentY = y;
        float currentX = x;

        // Dibujar encabezados
        for (int i = 0; i < headers.Length; i++)
        {
            e.Graphics.DrawString(headers[i], font, Brushes.Black, currentX, currentY);
            currentX += columnWidths[i];
        }
        currentY += rowHeight;

        // Dibujar línea superior de la fila de encabezados
        e.Graphics.DrawLine(Pens.Black, x, currentY - rowHeight, x + tableWidth, currentY - rowHeight);

        // Dibujar línea inferior de la fila de encabezados
        e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);

        // Dibujar líneas verticales de las columnas
        currentX = x;
        // The loop runs headers.Length + 1 times so that a line is drawn after the last column.
        // Once the index passes the available widths, it adds 0 instead of reading past the array.
        for (int i = 0; i <= headers.Length; i++)
        {
            e.Graphics.DrawLine(Pens.Black, currentX, y, currentX, currentY);
            currentX += (columnWidths.Length > i) ? columnWidths[i] : 0;
        }

        // Dibujar filas con bordes
        foreach (var row in rows)
        {
            currentX = x;
            for (int i = 0; i < row.Length; i++)
            {
                e.Graphics.DrawString(row[i], font, Brushes.Black, currentX, currentY);
                currentX += columnWidths[i];
            }
            currentY += rowHeight;

            // Línea horizontal inferior de cada fila
            e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);
        }

        // Dibujar líneas verticales al final de cada columna en las filas
        currentX = x;
        for (int i = 0; i <= headers.Length; i++)
        {
            e.Graphics.DrawLine(Pens.Black, currentX, y, currentX, currentY);
            currentX += (columnWidths.Length > i) ? columnWidths[i] : 0;
        }
    }

    #endregion
    #region  Parseos
    /// <summary>
    /// Maps a document type id to the title printed on receipts and labels. Ids outside the listed
    /// cases print as "Documento Desconocido".
    /// </summary>
    private string ParsearIdTipoDocumento(int idTipoDocumento)
    {
        switch (idTipoDocumento)
        {
            case 1: return "Factura";
            case 2: return "Boleta";
            case 3: return "Guía de despacho";
            case 4: return "Cotización";
            case 5: return "Voucher - Venta de Sala";
            case 6: return "Comprobante de pago";
            case 7: return "Factura de Compra";
            case 8: return "Factura de Compra Ingresada";
            case 13:return "Voucher - Orden de trabajo";
            case 14: return "Nota de Credito";
            case 15: return "Reserva de Stock";
            default: return "Documento Desconocido";
        }
    }
    /// <summary>
    /// Maps a payment type id to its name for the receipt. Ids outside 1 to 7 print as "Tipo de
    /// Pago Desconocido".
    /// </summary>
    private string ParsearTipoDePago(int idTipoPago)
    {
        switch (idTipoPago)
        {
            case 1: return "Efectivo";
            case 2: return "Tarjeta de Crédito";
            case 3: return "Tarjeta de Débito";
            case 4: return "Transferencia Bancaria";
            case 5: return "Cheque";
            case 6: return "Cuenta Corriente";
            case 7: return "Exenta";
            default: return "Tipo de Pago Desconocido";
        }
    }



    #endregion

}
