/*
 * Wraps POST endpoints for documents, item lists and cash withdrawals in Unity coroutines. Each
 * public method only starts a coroutine and returns at once. The coroutine builds its URL from
 * DEFAULT_API plus an endpoint constant, sends a view model through CreateRequestData, waits for
 * the reply and parses it with SimpleJSON. A reply whose success flag is false shows its error
 * text through Modal; a successful one becomes model objects stored on DataManager.Instance, and
 * then an event such as DocumentosRecibidos or ListaRecibida is raised, so callers must wait for
 * that event rather than read DataManager right after calling. Each coroutine raises
 * OffCargaScreen once the reply has been handled, whether it succeeded, was refused or threw
 * inside its try block, and exceptions are shown through Modal instead of being rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    
    #region DOCUMENTOS

    /// <summary>
    /// Requests every document of a branch together with its item list, and rebuilds
    /// DataManager.Instance.documentos from the reply; documents and their nested items are built
    /// inline here, field by field.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsAPI(IdSucursalViewModel idSucursalViewModel)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS;
        using UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);

        // Execution resumes here on a later frame once the request finishes; a failed transfer is
        // not checked separately, so whatever body arrived goes straight to the parser.
        yield return documentoRequest.SendWebRequest();
        var result = documentoRequest.downloadHandler.text;

        try
        {

            // A body that does not parse to a JSON object makes this cast throw, which lands in
            // the catch and is reported through Modal.
            JSONObject response = (JSONObject)JSON.Parse(result);

            // A refused reply does not leave the coroutine here, so it still falls through to the
            // OffCargaScreen call after the if/else.
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {

                // The list is emptied before any document is built, so if a later field throws,
                // documentos keeps only the documents parsed before the failure and
                // DocumentosRecibidos is not raised.
                DataManager.Instance.documentos.Clear();
                foreach (var item in response["objetoGenerico"].AsArray)
                {
                    // Enumerating a SimpleJSON array yields key/value pairs, so the element node
                    // itself is taken from Value.
                    JSONNode node = item.Value;

                    
                    // FechaEmision and the nested fechaModificacion are parsed unconditionally
                    // with the current culture, so a missing or malformed date throws and aborts
                    // the whole batch, while fechaVencimiento is parsed only when present and
                    // otherwise stays null. Absent numeric fields read as 0 and absent booleans as
                    // false.
                    Documento documento = new Documento
                    {
                       
                        Id = node["id"].AsInt,
                        NumeroDocumento = node["numeroDocumento"].AsInt,
                        RutEmisor = node["rutEmisor"], // Assuming null is a valid value
                        NombreEmisor = node["nombreEmisor"], // Assuming null is a valid value
                        RutReceptor = node["rutReceptor"], // Assuming null is a valid value
                        NombreReceptor = node["nombreReceptor"], // Assuming null is a valid value
                        GiroEmisor = node["giroEmisor"], // Assuming null is a valid value
                        GiroReceptor = node["giroReceptor"], // Assuming null is a valid value
                        ComunaEmisor = node["comunaEmisor"], // Assuming null is a valid value
                        ComunaReceptor = node["comunaReceptor"], // Assuming null is a valid value
                        CiudadEmisor = node["ciudadEmisor"], // Assuming null is a valid value
                        CiudadReceptor = node["ciudadReceptor"], // Assuming null is a valid value
                        DireccionEmisor = node["direccionEmisor"], // Assuming null is a valid value
                        DireccionReceptor = node["direccionReceptor"], // Assuming null is a valid value
                        EmailEmisor = node["emailEmisor"], // Assuming null is a valid value
                        EmailReceptor = node["emailReceptor"], // Assuming null is a valid value
                        TelefonoEmisor = node["telefonoEmisor"], // Assuming null is a valid value
                        TelefonoReceptor = node["telefonoReceptor"], // Assuming null is a valid value
                        IdVendedor = node["idVendedor"].AsInt,
                        NombreVendedor = node["nombreVendedor"], // Assuming null is a valid value
                        Comentarios = node["comentarios"] , // Assuming null is a valid value
                        TotalDescuentos = node["totalDescuentos"].AsDecimal,
                        Neto = node["neto"].AsDecimal,
                        Iva = node["iva"].AsDecimal,
                        Total = node["total"].AsDecimal,
                        FechaEmision = DateTime.Parse(node["fechaEmision"]), // Parse
                        FechaVencimiento = node["fechaVencimiento"] != null ? DateTime.Parse(node["fechaVencimiento"]) : (DateTime?)null,
                        IdListaItem = node["idListaItem"].AsInt,
                        IdTipoDocumento = node["idTipoDocumento"].AsInt,
                        IdSucursal = node["idSucursal"].AsInt,
                        IdTipoCliente = node["idTipoCliente"].AsInt,
                        ListaItem = new ListaItem
                        {
                            IdListaItem = node["listaItem"]["idListaItem"].AsInt, // Valor por defecto si no está presente
                            Comentario = node["listaItem"]["comentario"], // Valor por defecto si no está presente
                            FechaModificacion = DateTime.Parse(node["listaItem"]["fechaModificacion"]), // Parsear la fecha
                            IdSucursal = node["listaItem"]["idSucursal"].AsInt, // Valor por defecto si no está presente
                            Estado = node["listaItem"]["estado"].AsBool, // Valor por defecto si no está presente
                            Items = new List<Item>()
                        }
                    };

                    // Deserializar Items dentro de ListaItem
                    foreach (var i in node["listaItem"]["items"].AsArray)
                    {
                        JSONNode itemNode = i.Value;

                        // For the two discounts, a missing or JSON-null value gives null and any
                        // present value goes through AsDecimal; the list coroutines further down
                        // read the same fields as plain decimals instead.
                        Item item2 = new Item
                        {
                            Id = itemNode["id"].AsInt,
                            IdTipoItem = itemNode["idTipoItem"].AsInt,
                            Codigo = itemNode["codigo"].AsInt, // Valor por defecto si no está presente
                            CodigoInterno = itemNode["codigoInterno"], // Valor por defecto si no está presente
                            Descripcion = itemNode["descripcion"], // Valor por defecto si no está presente
                            Cantidad = itemNode["cantidad"].AsInt,
                            PrecioUnitario = itemNode["precioUnitario"].AsDecimal,
                            DescuentoUnitario = itemNode["descuentoUnitario"] != null ? itemNode["descuentoUnitario"].AsDecimal : (decimal?)null,
                            ValorTotal = itemNode["valorTotal"].AsDecimal,
                            Estado = itemNode["estado"].AsBool,
                            DescuentoTotal = itemNode["descuentoTotal"] != null ? itemNode["descuentoTotal"].AsDecimal : (decimal?)null
                        };
                        documento.ListaItem.Items.Add(item2);
                    }

                    DataManager.Instance.documentos.Add(documento);

                }

                // Raised only after the whole list has been rebuilt from a successful reply, so
                // listeners see the complete set from this request.
                DocumentosRecibidos.Raise();

            }

            // Reached on both the refused and the successful branch; the catch raises it as well,
            // so the loading screen is dismissed on each handled outcome.
            OffCargaScreen.Raise();
        }
        catch (System.Exception e)
        {

            OffCargaScreen.Raise();

            Modal.Raise( " ObtenerDocumentosConListaItemsAPI: " + e.Message);
        }
        documentoRequest.Dispose();
    }

    /// <summary>
    /// Returns immediately; the outcome is reported through Modal and through one of three events
    /// chosen by the saved document's type.
    /// </summary>
    public  void CrearOModificarDocumento(AltaOModificacionDocumentoViewModel documento)
    {
        StartCoroutine(CrearOModificarDocumentoAPI(documento));
    }

    /// <summary>
    /// Posts a new or edited document and, on success, stores the document built from the reply in
    /// DataManager.Instance.documentoConsultado before announcing it.
    /// </summary>
    private IEnumerator CrearOModificarDocumentoAPI(AltaOModificacionDocumentoViewModel documento)
    {
        string uri = DEFAULT_API + ALTA_DOCUMENTO;
        using UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, documento);

        yield return documentoRequest.SendWebRequest();

        PrintResult(documentoRequest, uri);
        var result = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                // The yield break exits the coroutine, but the finally block still runs, so the
                // loading screen is dismissed and the request disposed on this path too.
                yield break;
            }
            else
            {
                // The stored document is converted from the reply, not copied from the view model
                // that was sent, so DataManager holds the server's version.
                Documento documentoReceived = ConvertirJSONADocumento(response["objetoGenerico"]);
                
                DataManager.Instance.documentoConsultado = documentoReceived;
                
                // This success message is shown for every document type, before the type-specific
                // event fires.
                Modal.Raise("Documento registrado con éxito");
                
                // The type decides which listeners react: a reply whose IdTipoDocumento is 15
                // raises only ReservaDeStockRecibida, while a type such as 7 falls to the default
                // and raises DocumentoModificacionOAltaExitoso.
                switch (documentoReceived.IdTipoDocumento)
                {
                    case 4: //cotización
                        CotizacionRecibida.Raise();
                        yield break;
                    case 15: // reserva de stock
                        ReservaDeStockRecibida.Raise();
                        yield break;
                    default:
                        DocumentoModificacionOAltaExitoso.Raise(); // Evento general para otros tipos de documentos
                        yield break;
                }
            }
        }
        catch (Exception e)
        {
            // If the exception comes from parsing or from ConvertirJSONADocumento,
            // documentoConsultado keeps its previous value and no event is raised.
            Modal.Raise("Error en CrearOModificarDocumentoAPI: " + e.Message);
            yield break; // Asegúrate de que el método se detenga aquí si ocurre una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
        
    }

    public void CrearOModificarFacturaCompra(FacturaCompraViewModel facturaCompra)
    {
        StartCoroutine(CrearOModificarFacturaCompraAPI(facturaCompra));
    }

    /// <summary>
    /// Unlike CrearOModificarDocumentoAPI, the confirmation text comes from the server's mensaje
    /// field, and every successful reply raises the same FacturaCompraAltaExitosa event whatever
    /// the document type.
    /// </summary>
    private IEnumerator CrearOModificarFacturaCompraAPI(FacturaCompraViewModel facturaCompra)
    {

        string uri = DEFAULT_API + CARGARFACTURACOMPRA;
        using UnityWebRequest facturaRequest = CreateRequestData(uri, RequestType.POST, facturaCompra);

        yield return facturaRequest.SendWebRequest();
        var result = facturaRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }
            else
            {
                Documento documentoReceived = ConvertirJSONADocumento(response["objetoGenerico"]);

                DataManager.Instance.documentoConsultado = documentoReceived;
                Modal.Raise(response["mensaje"]);
                FacturaCompraAltaExitosa.Raise();

            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error en CrearOModificarFacturaCompraAPI: " + e.Message);
            yield break; // Asegúrate de que el método se detenga aquí si ocurre una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            facturaRequest.Dispose();
        }
    }

    public  void AumentarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(AumentarStockPorDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// Asks the server to increase stock for the items of one document; nothing is stored locally,
    /// so the Modal message and StockDocumentoActualizadoConExito are the only report of the
    /// result.
    /// </summary>
    private IEnumerator AumentarStockPorDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + CARGARSTOCKFACTURASCOMPRA;

        IdDocumentoViewModel idDocumentoViewModel = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };
        using UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, idDocumentoViewModel);

        yield return stockRequest.SendWebRequest();
        var result = stockRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }
            else
            {
                Modal.Raise(response["mensaje"]);
                StockDocumentoActualizadoConExito.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error en AumentarStockPorDocumentoAPI: " + e.Message);
            yield break; // Asegúrate de que el método se detenga aquí si ocurre una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            stockRequest.Dispose();
        }
    }

    public void ObtenerDocumentosConListaItemsTipo7(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsTipo7API(idSucursal));
    }




    /// <summary>
    /// Loads one category of documents for a branch into DataManager.Instance.factrurasIngresadas.
    /// The Tipo8 variant and ObtenerFacturasPorProductoYSucursalAPI write the same list, so
    /// whichever reply is handled last decides its contents, and the distinct event each raises
    /// tells listeners which query filled it.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsTipo7API(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_FACTURAS7;

        IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);

        yield return documentoRequest.SendWebRequest();
        var result = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;  // Asegúrate de que se detiene la ejecución si hay un error
            }
            else
            {
                // Cleared only once the reply is known to be successful, so a refused request
                // keeps the previous contents.
                DataManager.Instance.factrurasIngresadas.Clear();

                foreach (var item in response["objetoGenerico"].AsArray)
                {
                    JSONNode node = item.Value;
                    Documento documento = ConvertirJSONADocumento(node);

                    DataManager.Instance.factrurasIngresadas.Add(documento);
                }
                DocumentosFactura7Recibidos.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerDocumentosConListaItemsTipo7API: " + e.Message);
            yield break; // Asegúrate de que el método se detenga aquí si ocurre una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    

    public void ObtenerDocumentosConListaItemsTipo8(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsTipo8API(idSucursal));
    }

    /// <summary>
    /// Same flow as the Tipo7 coroutine, differing only in the TRAER_FACTURAS8 endpoint and in
    /// raising DocumentosFactura8Recibidos.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsTipo8API(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_FACTURAS8;

        IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        using UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);

        yield return documentoRequest.SendWebRequest();
        var result = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;  // Asegúrate de que se detiene la ejecución si hay un error
            }
            else
            {
                DataManager.Instance.factrurasIngresadas.Clear();

                foreach (var item in response["objetoGenerico"].AsArray)
                {
                    JSONNode node = item.Value;
                    Documento documento = ConvertirJSONADocumento(node);

                    DataManager.Instance.factrurasIngresadas.Add(documento);
                }
                DocumentosFactura8Recibidos.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerDocumentosConListaItemsTipo8API: " + e.Message);
            yield break; // Asegúrate de que el método se detenga aquí si ocurre una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void ObtenerFacturasPorProductoYSucursal(int idSucursal, int idProducto)
    {
        StartCoroutine(ObtenerFacturasPorProductoYSucursalAPI(idSucursal, idProducto));
    }
    
    /// <summary>
    /// Loads the documents for one product in one branch into the shared factrurasIngresadas list.
    /// </summary>
    private IEnumerator ObtenerFacturasPorProductoYSucursalAPI(int idSucursal, int idProducto)
    {

        string uri = DEFAULT_API + TRAER_FACTURAS_NEGOCIO;
        IdProductoSucursalViewModel viewModel = new IdProductoSucursalViewModel
        {
            IdSucursal = idSucursal,
            IdProducto = idProducto
        };

        using UnityWebRequest facturaRequest = CreateRequestData(uri, RequestType.POST, viewModel);

        yield return facturaRequest.SendWebRequest();
        PrintResult(facturaRequest, uri);
        var result = facturaRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                // The success path continues after this if rather than in an else; this yield
                // break is what keeps a refused reply from clearing the list.
                yield break; // Detener si hay un error

            }

            

            DataManager.Instance.factrurasIngresadas.Clear();

            foreach (var item in response["objetoGenerico"].AsArray)
            {
                JSONNode node = item.Value;
                Documento documento = ConvertirJSONADocumento(node);

                DataManager.Instance.factrurasIngresadas.Add(documento);

            }

            FacturasPorProductoYSucursalRecibidas.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerFacturasPorProductoYSucursalAPI: " + e.Message);
            yield break; // Detener si hay una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            facturaRequest.Dispose();
        }
    }

    public void ObtenerDocumentoConListaItems(int idDocumento)
    {
        StartCoroutine(ObtenerDocumentoConListaItemsAPI(idDocumento));
    }

    /// <summary>
    /// Fetches a single document with its items by id into documentoConsultado, the same slot that
    /// CrearOModificarDocumentoAPI and CrearOModificarFacturaCompraAPI write, so a later reply from
    /// any of them overwrites it.
    /// </summary>
    private IEnumerator ObtenerDocumentoConListaItemsAPI(int idDocumento)
    {

        string uri = DEFAULT_API + OBTENER_DOCUMENTO;

        IdDocumentoViewModel idDocumentoViewModel = new IdDocumentoViewModel { IdDocumento = idDocumento };
        using UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, idDocumentoViewModel);

        yield return documentoRequest.SendWebRequest();
        var result = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;  // Asegúrate de que se detiene la ejecución si hay un error
            }
            else
            {
                Documento documentoReceived = ConvertirJSONADocumento(response["objetoGenerico"]);


                DataManager.Instance.documentoConsultado = documentoReceived;

                DocumentoRecibido.Raise();

            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerDocumentoConListaItemsAPI: " + e.Message);
            yield break;  // Asegúrate de que se detiene la ejecución si hay una excepción
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public  void AsignarDocumentoAOrden(int idOrdenTrabajo, int idDocumento)
    {
        StartCoroutine(AsignarDocumentoAOrdenAPI(idOrdenTrabajo, idDocumento));
    }

    /// <summary>
    /// Links an existing document to a work order; on success the server's mensaje is shown through
    /// Modal, and no event is raised and no data stored.
    /// </summary>
    private IEnumerator AsignarDocumentoAOrdenAPI(int idOrdenTrabajo, int idDocumento)
    {

        string uri = DEFAULT_API + ASIGNAR_DOCUMENTO_A_ORDEN;

        AsignarDocumentoAOrdenViewModel asignarDocumentoAOrdenViewModel = new AsignarDocumentoAOrdenViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo,
            IdDocumento = idDocumento
        };

        using UnityWebRequest request = CreateRequestData(uri, RequestType.POST, asignarDocumentoAOrdenViewModel);

        yield return request.SendWebRequest();
        var result = request.downloadHandler.text;
        PrintResult(request, uri);

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            // Verificar el éxito de la operación
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break; // Esto detiene la ejecución si hay un error
            }

            // Operación exitosa
            Modal.Raise(response["mensaje"]);

        }
        catch (Exception e)
        {
            Modal.Raise("Error en AsignarDocumentoAOrdenAPI: " + e.Message);
            yield break; // Detener ejecución en caso de error
        }
        finally
        {
            OffCargaScreen.Raise();
            
            request.Dispose();

        }
    }
    
    public void ObtenerItemsVendidos(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        StartCoroutine(ObtenerItemsVendidosAPI(fechaInicio, fechaFin, idSucursal));
    }

    /// <summary>
    /// Requests the items sold in a branch between two dates and rebuilds
    /// DataManager.Instance.itemsVendidos from the reply.
    /// </summary>
    private IEnumerator ObtenerItemsVendidosAPI(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        ItemsVendidosRequestViewModel requestViewModel = new ItemsVendidosRequestViewModel
        {
            FechaInicio = fechaInicio,
            FechaFin = fechaFin,
            IdSucursal = idSucursal
        };
        
        string uri = DEFAULT_API + GET_ITEMS_VENDIDOS;
        using UnityWebRequest request = CreateRequestData(uri, RequestType.POST, requestViewModel);

        yield return request.SendWebRequest();
        PrintResult(request, uri);
        var result = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                
            }
            else
            {

                // Cleared inside the success branch only, so a refused request leaves the previous
                // results in place.
                DataManager.Instance.itemsVendidos.Clear();
                
                foreach (var item in response["objetoGenerico"].AsArray)
                {
                    JSONNode node = item.Value;
                    // A malformed fecha in any element throws from the converter, leaving
                    // itemsVendidos partly filled and ItemsVendidosRecibidos unraised.
                    ItemVendidoViewModel itemVendido = ConvertirJSONAItemVendido(node);
                    DataManager.Instance.itemsVendidos.Add(itemVendido);
                }
                ItemsVendidosRecibidos.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();

            Modal.Raise("Error en ObtenerItemsVendidosAPI: " + e.Message);

        }
        finally
        {
      
            // This finally only disposes; the loading screen is dismissed separately at the end of
            // the try and in the catch.
            request.Dispose();
        }
    }

    /// <summary>
    /// Codigo, DescuentoTotal and Categoria become null when the field is missing, JSON null or an
    /// empty string: a codigo of "" gives null, while 12 gives 12. Cantidad, ValorTotal and
    /// TipoItem have no such guard and read as 0 when absent, and Fecha is parsed unconditionally,
    /// so a missing date throws.
    /// </summary>
    private ItemVendidoViewModel ConvertirJSONAItemVendido(JSONNode itemNode)
    {
        return new ItemVendidoViewModel
        {
            Codigo = (itemNode["codigo"] != null && itemNode["codigo"] != "") ? itemNode["codigo"].AsInt : (int?)null,
            CodigoInterno = itemNode["codigoInterno"],
            CodigoProveedor = itemNode["codigoProveedor"],
            Cantidad = itemNode["cantidad"].AsInt,
            DescuentoTotal = (itemNode["descuentoTotal"] != null && itemNode["descuentoTotal"] != "") ? itemNode["descuentoTotal"].AsDecimal : (decimal?)null,
            ValorTotal = itemNode["valorTotal"].AsDecimal,
            TipoItem = itemNode["tipoItem"].AsInt,
            Categoria = (itemNode["categoria"] != null && itemNode["categoria"] != "") ? itemNode["categoria"].AsInt : (int?)null,
            Fecha = DateTime.Parse(itemNode["fecha"]),
            IdDocumento = itemNode["idDocumento"].AsInt
        };
    }
    

    #endregion

    #region LISTAS

    public  void ObtenerListasPorSucursal(int idSucursal)
    {
        // Asegúrate de primero cargar las listas antes de cargar los items
        StartCoroutine(ObtenerListasPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Loads every item list of a branch, each with its items, into DataManager.Instance.listas.
    /// </summary>
    private IEnumerator ObtenerListasPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API + LISTA_ITEMS_POR_SUCURSAL;
        ListaItemPorSucursalViewModel request = new ListaItemPorSucursalViewModel { IdSucursal = idSucursal };
        using UnityWebRequest listaRequest = CreateRequestData(uri, RequestType.POST, request);

        yield return listaRequest.SendWebRequest();
        var result = listaRequest.downloadHandler.text;

        try
        {

            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {

                // Emptied only after a successful reply; an exception while building a later list
                // leaves listas partly filled and ListasRecibidas unraised.
                DataManager.Instance.listas.Clear();

                foreach (var item in response["objetoGenerico"].AsArray)
                {
                    JSONNode node = item.Value;
                    ListaItem listaItem = new ListaItem
                    {
                        IdListaItem = node["idListaItem"].AsInt,
                        Comentario = node["comentario"], // Assuming null is a valid value
                        FechaModificacion = DateTime.Parse(node["fechaModificacion"]),
                        IdSucursal = node["idSucursal"].AsInt,
                        Estado = node["estado"].AsBool, // Assuming null is a valid value
                        Items = new List<Item>()
                    };

                    foreach (var i in node["items"].AsArray)
                    {
                        JSONNode itemNode = i.Value;

                        // Unlike the document items, both discounts are read as plain decimals, so
                        // an absent discount becomes 0 instead of null, and the stock location id
                        // is read as well.
                        Item item2 = new Item
                        {
                            Id = itemNode["id"].AsInt,
                            IdTipoItem = itemNode["idTipoItem"].AsInt,
                            Codigo = itemNode["codigo"].AsInt,
                            CodigoInterno = itemNode["codigoInterno"], // Assuming null is a valid value
                            Descripcion = itemNode["descripcion"], // Assuming null is a valid value
                            Cantidad = itemNode["cantidad"].AsInt,
                            PrecioUnitario = itemNode["precioUnitario"].AsDecimal,
                            DescuentoUnitario = itemNode["descuentoUnitario"].AsDecimal,
                            ValorTotal = itemNode["valorTotal"].AsDecimal,
                            Estado = itemNode["estado"].AsBool,
                            DescuentoTotal = itemNode["descuentoTotal"].AsDecimal,
                            IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
                        };
                        listaItem.Items.Add(item2);
                    }
                    
                    DataManager.Instance.listas.Add(listaItem);
                }
                ListasRecibidas.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        
        listaRequest.Dispose();
    }

    public  void CrearOModificarListaItem(ListaItem listaItem)
    {
        
        StartCoroutine(CrearOModificarListaItemAPI(listaItem));
    }
    
    /// <summary>
    /// Sends the whole ListaItem as the request body to create or update it; on success only a
    /// fixed message and ListaItemModificacionOAltaExitoso report the result, and nothing is stored
    /// locally.
    /// </summary>
    private IEnumerator CrearOModificarListaItemAPI(ListaItem listaItem)
    {
        string uri = DEFAULT_API + CREAR_MODIFICAR_LISTA_ITEM;
        using UnityWebRequest listaRequest = CreateRequestData(uri, RequestType.POST, listaItem);

        yield return listaRequest.SendWebRequest();
        var result = listaRequest.downloadHandler.text;

        try
        {

            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                Modal.Raise("Lista Actualizada de manera exitosa.");
                ListaItemModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        
        listaRequest.Dispose();
    }

    public  void ObtenerListaPorId(int idListaItem)
    {

        StartCoroutine(ObtenerListaPorIdAPI(idListaItem));
    }
    
    /// <summary>
    /// Loads one item list by id into DataManager.Instance.listaConsultada.
    /// </summary>
    private IEnumerator ObtenerListaPorIdAPI(int idListaItem)
    {
        string uri = DEFAULT_API + LISTA_ITEMS;

        IdListaItemViewModel request = new IdListaItemViewModel { IdListaItem = idListaItem };
        using UnityWebRequest listaRequest = CreateRequestData(uri, RequestType.POST, request);
        
        yield return listaRequest.SendWebRequest();
        var result = listaRequest.downloadHandler.text;
       // Items are cleared before the reply is examined and outside the try, so they are gone even
       // when the request is refused or the body fails to parse.
       DataManager.Instance.LimpiarItems();

        try
        {

            JSONObject response = (JSONObject)JSON.Parse(result);
            
            // Acceptance is judged by the shape of objetoGenerico rather than by the success flag:
            // any reply carrying an object there is treated as a result.
            if (response["objetoGenerico"] is JSONObject listaData)
            {
                ListaItem listaItem = new ListaItem
                {
                    IdListaItem = listaData["idListaItem"].AsInt,
                    Comentario = listaData["comentario"], // Assuming null is a valid value
                    FechaModificacion = DateTime.Parse(listaData["fechaModificacion"]),
                    IdSucursal = listaData["idSucursal"].AsInt,
                    Estado = listaData["estado"].AsBool, // Assuming null is a valid value
                    Items = new List<Item>()
                };
                
                foreach (var i in listaData["items"].AsArray)
                {
                    JSONNode itemNode = i.Value;

                    Item item = new Item
                    {
                        Id = itemNode["id"].AsInt,
                        IdTipoItem = itemNode["idTipoItem"].AsInt,
                        Codigo = itemNode["codigo"].AsInt,
                        CodigoInterno = itemNode["codigoInterno"], // Assuming null is a valid value
                        Descripcion = itemNode["descripcion"], // Assuming null is a valid value
                        Cantidad = itemNode["cantidad"].AsInt,
                        PrecioUnitario = itemNode["precioUnitario"].AsDecimal,
                        DescuentoUnitario = itemNode["descuentoUnitario"].AsDecimal, 
                        ValorTotal = itemNode["valorTotal"].AsDecimal,
                        Estado = itemNode["estado"].AsBool, 
                        DescuentoTotal = itemNode["descuentoTotal"].AsDecimal,
                        IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
                       };

                    listaItem.Items.Add(item);
                }

                DataManager.Instance.listaConsultada = listaItem;

                // The loading screen is dismissed before ListaRecibida fires, the reverse of the
                // order most coroutines here use.
                OffCargaScreen.Raise();
                ListaRecibida.Raise();
            }
            else
            {
                OffCargaScreen.Raise();
                // A true success flag with a non-object payload gets a fixed message; a refused
                // reply shows the server's error text instead.
                Modal.Raise(response["success"].AsBool ? "Error: El objetoGenerico no es un JSONObject." : (string)response["error"]);
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        listaRequest.Dispose();
    }

    #endregion
    
    #region RETIROS

    public void IngresarRetiro(RetiroViewModel retiroViewModel)
    {
        StartCoroutine(IngresarRetiroAPI(retiroViewModel));
    }
    
    /// <summary>
    /// Registers a cash withdrawal and stores the server's record of it in
    /// DataManager.Instance.retiroIngresado.
    /// </summary>
    private IEnumerator IngresarRetiroAPI(RetiroViewModel retiroViewModel)
    {
        string uri = DEFAULT_API + ALTA_RETIRO;
        using UnityWebRequest retiroRequest = CreateRequestData(uri, RequestType.POST, retiroViewModel);

        yield return retiroRequest.SendWebRequest();
        
        PrintResult(retiroRequest, uri);
        var result = retiroRequest.downloadHandler.text;

        try
        {

            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }


            var dataResult = response["objetoGenerico"].AsObject;



            // Key lookups are case-sensitive, and this payload mixes a capitalised Id, snake_case
            // ids and camelCase names, so each key here must match the server's spelling exactly;
            // a misspelt numeric key reads as 0 without any error.
            RetiroResultViewModel retiroResult = new RetiroResultViewModel
            {
                Id = dataResult["Id"].AsInt,
                IdCaja = dataResult["id_caja"].AsInt,
                IdCajero = dataResult["id_cajero"].AsInt,
                IdSucursal = dataResult["id_sucursal"].AsInt,
                IdAdministrador = dataResult["id_administrador"].AsInt,
                Comentario = dataResult["comentario"],
                Documento = dataResult["documento"].AsInt,
                Fecha = DateTime.Parse(dataResult["fecha"]),
                Monto = dataResult["monto"].AsDecimal,
                Receptor = dataResult["receptor"],
                NombreAdministrador = dataResult["nombreAdministrador"],
                NombreCajero = dataResult["nombreCajero"],
                NombreCaja = dataResult["nombreCaja"],
                NombreSucursal = dataResult["nombreSucursal"]
            };

            DataManager.Instance.retiroIngresado = retiroResult;
            Modal.Raise("Retiro ingresado exitosamente.");
            // Raised only after retiroIngresado is set, so listeners can read the new withdrawal
            // at once.
            RetiroExitoso.Raise();
        }
        catch (System.Exception e)
        {
            Modal.Raise("Error en IngresarRetiroAPI: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            retiroRequest.Dispose();
        }
    }
    
    
    

    /// <summary>
    /// Returns immediately; RetirosDiariosRecibidos signals that retirosDelDia holds the requested
    /// day's withdrawals.
    /// </summary>
    public void TraerRetirosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(TraerRetirosPorCajaYDiaAPI(idCaja,fecha));
    }

    /// <summary>
    /// Fetches the withdrawals of one cash register for one day into
    /// DataManager.Instance.retirosDelDia.
    /// </summary>
    private IEnumerator TraerRetirosPorCajaYDiaAPI(int idCaja, DateTime fecha)
    {
        string uri = DEFAULT_API + GET_RETIROS_DIA;

        PagosPorCajaYDiaRequest pagosPorCajaYDia = new PagosPorCajaYDiaRequest
        {
            IdCaja = idCaja,
            Fecha = fecha
        };

        using UnityWebRequest retirosRequest = CreateRequestData(uri, RequestType.POST, pagosPorCajaYDia);

        yield return retirosRequest.SendWebRequest();
        
        PrintResult(retirosRequest, uri);

        var result = retirosRequest.downloadHandler.text;

        // The existing list is emptied before the reply is checked and outside the try, so a
        // refused or unparsable reply leaves it empty rather than holding an earlier day.
        DataManager.Instance.retirosDelDia.Clear();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(result);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                List<RetiroResultViewModel> retiros = ConvertirJSONARetiros(response["objetoGenerico"]);

                // The field is pointed at the new list returned by ConvertirJSONARetiros rather
                // than refilled, so a reference to the old list taken earlier still sees the
                // emptied one.
                DataManager.Instance.retirosDelDia = retiros;

                RetirosDiariosRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en TraerRetirosPorCajaYDiaAPI: " + e.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            retirosRequest.Dispose();
        }
    }
    

    #endregion
}
