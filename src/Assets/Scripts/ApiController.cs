/*
 * Talks to a REST backend from Unity coroutines and turns its SimpleJSON replies into the app's
 * model objects. Each public entry point only starts a coroutine, so it returns at once. The
 * coroutine POSTs a small view model, waits for the reply, and checks the `success` flag. On
 * success it fills shared `DataManager.Instance` state and then raises an event. Every outcome,
 * including a parse or mapping exception, raises `OffCargaScreen`, and failures are reported
 * through `Modal`. Orders and documents are mapped field by field with the same item-list pattern.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System;
using System.Linq;
using System.Globalization;
using System.Diagnostics.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Builds an order, its nested cart and the cart's item list from one JSON node. The three
    /// required dates go through `DateTime.Parse`, which uses the current culture and throws on
    /// text it can't read. That exception leaves this method, and no partial order is returned.
    /// </summary>
    private OrdenDeTrabajo ConvertirJSONAOrden(JSONNode ordenNode)
    {
        var orden = new OrdenDeTrabajo
        {
            Id = ordenNode["id"].AsInt,
            IdCliente = ordenNode["idCliente"].AsInt,
            IdVehiculo = ordenNode["idVehiculo"].AsInt,
            IdEstadoOT = ordenNode["idEstadoOT"].AsInt,
            IdListaItem = ordenNode["idListaItem"].AsInt,
            IdSupervisor = ordenNode["idSupervisor"].AsInt,
            IdSucursal = ordenNode["idSucursal"].AsInt,
            Comentario = ordenNode["comentario"],
            ComentarioSalida = ordenNode["comentarioSalida"],
            FechaEntrada = DateTime.Parse(ordenNode["fechaEntrada"]),
            FechaSalida = ordenNode["fechaSalida"] != null ? DateTime.Parse(ordenNode["fechaSalida"]) : (DateTime?)null,
            FechaModificacion = DateTime.Parse(ordenNode["fechaModificacion"]),
            TiempoEstimado = ordenNode["tiempoEstimado"].AsInt,
            ValorServicios = (decimal)ordenNode["valorServicios"].AsDouble, // Conversión de double a decimal
            NumeroOrden = ordenNode["numeroOrden"].AsInt,
            RutCliente = ordenNode["rutCliente"],
            IdTipoCliente = ordenNode["idTipoCliente"].AsInt,
            NumeroDocumento = ordenNode["numeroDocumento"] != null && !ordenNode["numeroDocumento"].IsNull ? ordenNode["numeroDocumento"].AsInt : (int?)null,
            Patente = ordenNode["patente"],
            Kilometraje = ordenNode["kilometraje"].AsInt,
            KilometrajeSalida = ordenNode["kilometrajeSalida"].AsInt,
            Marca = ordenNode["marca"],
            Year = ordenNode["year"].AsShort,
            Version = ordenNode["version"],
            Modelo = ordenNode["modelo"],
            Motor = ordenNode["motor"],
            Chassis = ordenNode["chassis"],
            Color = ordenNode["color"],
            Faire = ordenNode["faire"],
            Faceite = ordenNode["faceite"],
            FCabina = ordenNode["fcabina"],
            FComb = ordenNode["fcomb"],
            Trasera = ordenNode["trasera"],
            Delantera = ordenNode["delantera"],
            ProximoServicio = ordenNode["proximoServicio"].AsInt,
            Solicitante = ordenNode["solicitante"],
            Carro = new ListaItem
            {
                IdListaItem = ordenNode["carro"]["idListaItem"].AsInt,
                Comentario = ordenNode["carro"]["comentario"],
                FechaModificacion = DateTime.Parse(ordenNode["carro"]["fechaModificacion"]),
                IdSucursal = ordenNode["carro"]["idSucursal"].AsInt,
                Estado = ordenNode["carro"]["estado"].AsBool,
                Items = new List<Item>()
            }
        };

        // Items are added after the object initializer because `Carro.Items` must already exist as
        // the empty list created above.
        foreach (JSONNode itemNode in ordenNode["carro"]["items"].AsArray)
        {
            Item item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal precioUnitario) ? precioUnitario : 0m,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentoUnitario) ? descuentoUnitario : 0m,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentoTotal) ? descuentoTotal : 0m,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal valorTotal) ? valorTotal : 0m,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
            };

            orden.Carro.Items.Add(item);
        }

        return orden;
    }

    public void ObtenerOperadoresPorOrdenDeTrabajo(int idOrdenTrabajo)
    {
        // Returns before the request finishes. Callers learn the result only through
        // `OperadoresRecibidos`, `Modal` and `OffCargaScreen`.
        StartCoroutine(ObtenerOperadoresPorOrdenDeTrabajoAPI(idOrdenTrabajo));
    }

    private IEnumerator ObtenerOperadoresPorOrdenDeTrabajoAPI(int idOrdenTrabajo)
    {
        string uri = DEFAULT_API + TRAER_OPERADORES;

        var idOrdenTrabajoViewModel = new IdOrdenTrabajoViewModel { IdOrdenTrabajo = idOrdenTrabajo };


        // Control returns to Unity at the `yield` below. The rest of the method runs on a later
        // frame, once the request has completed or failed.
        UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, idOrdenTrabajoViewModel);

        yield return ordenRequest.SendWebRequest();

        string response = ordenRequest.downloadHandler.text;

        try
        {
            // The cast throws if the reply is not a JSON object. The catch below turns that into
            // an error modal and still clears the loading screen.
            JSONObject obj = (JSONObject)JSON.Parse(response);

            if (!obj["success"].AsBool)
            {
                // On failure the list in `DataManager` is left untouched, so it still holds the
                // result of the previous query.
                Modal.Raise("Sin Operadores ingresado en esta OT");
            }
            else
            {
                // This list is shared with `ObtenerServiciosPorOperadorAPI`, so whichever query
                // finishes last owns its contents. It is cleared before filling, so an exception
                // partway through the loop leaves a partial list, and `OperadoresRecibidos` is not
                // raised.
                DataManager.Instance.operadoresConsultados.Clear();
                foreach (JSONNode operadorNode in obj["objetoGenerico"].AsArray)
                {
                    var operador = new OperadorServicio
                    {
                        Id = operadorNode["id"].AsInt,
                        IdOT = operadorNode["idOT"].AsInt,
                        IdServicio = operadorNode["idServicio"].AsInt,
                        IdOperador = operadorNode["idOperador"].AsInt,
                        IdEstadoServicio = operadorNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)operadorNode["valorServicio"].AsDouble,
                        Fecha = operadorNode["fecha"] != null && !string.IsNullOrEmpty(operadorNode["fecha"].Value) ? DateTime.Parse(operadorNode["fecha"].Value) : (DateTime?)null,
                        NombreServicio = operadorNode["nombreServicio"]
                    };

                    DataManager.Instance.operadoresConsultados.Add(operador);
                }
                OperadoresRecibidos.Raise();
            }

            // Raised after both the failure and the success branch, so the loading screen closes
            // once per request whatever the `success` flag says.
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        // Runs after the try/catch, so the request is disposed on both the success and the error
        // path.
        ordenRequest.Dispose();
    }


    public void ObtenerServiciosPorOperador(int idOperario)
    {
        StartCoroutine(ObtenerServiciosPorOperadorAPI(idOperario));
    }

    private IEnumerator ObtenerServiciosPorOperadorAPI(int idOperario)
    {
        string uri = DEFAULT_API + TRAER_SERVICIOS_OPERADOR;

        var idOperarioViewModel = new IdOperarioViewModel { IdOperario = idOperario };


        // Same request and parse flow as the operators-by-order query, but keyed by operator id
        // and reported through `ServiciosOperadorRecibidos`.
        UnityWebRequest serviciosRequest = CreateRequestData(uri, RequestType.POST, idOperarioViewModel);

        yield return serviciosRequest.SendWebRequest();

        // Called after the wait, so it sees the completed request before the body is parsed.
        PrintResult(serviciosRequest, uri);

        string response = serviciosRequest.downloadHandler.text;
        try
        {
            JSONObject obj = (JSONObject)JSON.Parse(response);

            // Unlike the operators-by-order query, a failure here shows the server's own `mensaje`
            // text instead of a fixed message.
            if (!obj["success"].AsBool)
            {
                //error modal
                Modal.Raise(obj["mensaje"]);
            }
            else
            {
                //mapeo de operadores en base
                DataManager.Instance.operadoresConsultados.Clear();
                // Fills the same `operadoresConsultados` list as
                // `ObtenerOperadoresPorOrdenDeTrabajoAPI`. Listeners tell the two apart only by
                // which event fires.
                foreach (JSONNode operadorNode in obj["objetoGenerico"].AsArray)
                {
                    var operador = new OperadorServicio
                    {
                        Id = operadorNode["id"].AsInt,
                        IdOT = operadorNode["idOT"].AsInt,
                        IdServicio = operadorNode["idServicio"].AsInt,
                        IdOperador = operadorNode["idOperador"].AsInt,
                        IdEstadoServicio = operadorNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)operadorNode["valorServicio"].AsDouble,
                        Fecha = operadorNode["fecha"] != null && !string.IsNullOrEmpty(operadorNode["fecha"].Value) ? DateTime.Parse(operadorNode["fecha"].Value) : (DateTime?)null,
                        NombreServicio = operadorNode["nombreServicio"]
                    };

                    DataManager.Instance.operadoresConsultados.Add(operador);
                }
                // Raised before `OffCargaScreen`, so listeners run while the loading screen is
                // still up.
                ServiciosOperadorRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerServiciosPorOperadorAPI: " + e.Message);
        }

        serviciosRequest.Dispose();
    }




    public void AltaVehiculo(Vehiculo vehiculo)
    {
        StartCoroutine(AltaVehiculoAPI(vehiculo));
    }

    /// <summary>
    /// Public, so another coroutine can `yield return` it and continue only after the vehicle has
    /// been sent. The vehicle object itself is the request body.
    /// </summary>
    public IEnumerator AltaVehiculoAPI(Vehiculo vehiculo)
    {
        string uri = DEFAULT_API + ALTA_VEHICULO;

        UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, vehiculo);

        yield return vehiculoRequest.SendWebRequest();

        string response = vehiculoRequest.downloadHandler.text;

        try
        {
            JSONObject obj = (JSONObject)JSON.Parse(response);

            // On failure the modal shows the server's `error` field, and on success its `mensaje`
            // field.
            if (!obj["success"].AsBool)
            {
                //error modal
                Modal.Raise(obj["error"]);

            }
            else
            {
                Modal.Raise(obj["mensaje"]);
                // Raised after the success modal and before the loading screen is cleared below.
                VehiculoModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            //error modal
            Modal.Raise(" Error : " + e.Message);
        }

        vehiculoRequest.Dispose();
    }




    public void ObtenerVehiculoPorPatente(string patente)
    {
        StartCoroutine(ObtenerVehiculoPorPatenteAPI(patente));
    }

    /// <summary>
    /// Shares `MapVehiculoFromNode` and `VehiculoRecibido` with the lookup by id. It also reports a
    /// short status string through `RespuestaConsultaPatente`.
    /// </summary>
    public IEnumerator ObtenerVehiculoPorPatenteAPI(string patente)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_PATENTE;

        var traerVehiculo = new TraerVehiculoViewModel
        {
            Patente = patente
        };

        UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, traerVehiculo);

        yield return vehiculoRequest.SendWebRequest();

        string response = vehiculoRequest.downloadHandler.text;

        try
        {
            // Not cast to `JSONObject` like the other queries, so a non-object reply reaches the
            // `success` check instead of failing on a cast.
            var obj = JSON.Parse(response);

            if (!obj["success"].AsBool)
            {
                // There is no shared call after the branches here, so each branch clears the
                // loading screen itself.
                OffCargaScreen.Raise();
                Modal.Raise("Patente no encontrada");
                // A failed query is reported to listeners as "Patente no registrada".
                RespuestaConsultaPatente.Raise("Patente no registrada");
            }
            else
            {
                var vehiculoNode = obj["objetoGenerico"];
                // Covers a reply that claims success but carries no vehicle. This path shows the
                // modal but raises neither `VehiculoRecibido` nor `RespuestaConsultaPatente`.
                if (vehiculoNode == null)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Patente no encontrada");
                }
                else
                {
                    // Stored before any event is raised, so `VehiculoRecibido` listeners can read
                    // `VehiculoConsultado` straight away.
                    DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(vehiculoNode);

                    // Raised before `VehiculoRecibido`, so the loading screen is already closed
                    // when listeners react.
                    OffCargaScreen.Raise();

                    VehiculoRecibido.Raise();
                    RespuestaConsultaPatente.Raise("Vehículo encontrado");
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            // Shows the whole exception text, stack trace included, not just `e.Message` as the
            // other catch blocks do.
            Modal.Raise("Error " + e);
        }

        vehiculoRequest.Dispose();
    }



    public void ObtenerVehiculoPorId(int idVehiculo)
    {
        StartCoroutine(ObtenerVehiculoPorIdAPI(idVehiculo));
    }

    /// <summary>
    /// Same flow as the plate lookup, minus the `RespuestaConsultaPatente` event. Both lookups
    /// overwrite the same `VehiculoConsultado`.
    /// </summary>
    public IEnumerator ObtenerVehiculoPorIdAPI(int idVehiculo)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_ID;

        var traerVehiculo = new IdVehiculoViewModel
        {
            IdVehiculo = idVehiculo
        };

        UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, traerVehiculo);

        yield return vehiculoRequest.SendWebRequest();

        string response = vehiculoRequest.downloadHandler.text;

        try
        {
            var obj = JSON.Parse(response);

            if (!obj["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Vehículo no encontrado por ID");
            }
            else
            {
                var vehiculoNode = obj["objetoGenerico"];
                if (vehiculoNode == null)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Vehículo no encontrado por ID");
                }
                else
                {
                    DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(vehiculoNode);

                    OffCargaScreen.Raise();

                    VehiculoRecibido.Raise();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        vehiculoRequest.Dispose();
    }

    // nuevo helper para mapear ambos endpoints
    private Vehiculo MapVehiculoFromNode(JSONNode node)
    {
        // Kilometraje, year and next service become null when their key is absent, so the consumer
        // can tell "not sent" from 0. All other ints and strings are taken as the node gives them.
        return new Vehiculo
        {
            Id = node["id"].AsInt,
            Patente = node["patente"],
            Kilometraje = node["kilometraje"] != null ? node["kilometraje"].AsInt : (int?)null,
            Marca = node["marca"],
            Year = node["year"] != null ? (short?)node["year"].AsShort : null,
            Version = node["version"],
            Modelo = node["modelo"],
            Motor = node["motor"],
            Chassis = node["chassis"],
            Color = node["color"],
            Faire = node["faire"],
            Faceite = node["faceite"],
            Fcabina = node["fcabina"],
            Fcomb = node["fcomb"],
            Trasera = node["trasera"],
            Delantera = node["delantera"],
            ProximoServicio = node["proximoServicio"] != null ? node["proximoServicio"].AsInt : (int?)null
        };
    }



    public void ActualizarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(ActualizarStockPorDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// Sends only the document id and reports success through `StockDocumentoActualizadoConExito`,
    /// after showing the server's `mensaje`.
    /// </summary>
    private IEnumerator ActualizarStockPorDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + UPDATE_STOCK;

        var idDocumentoViewModel = new IdDocumentoViewModel { IdDocumento = idDocumento };


        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, idDocumentoViewModel);

        yield return stockRequest.SendWebRequest();

        // Logs the completed request before its body is parsed.
        PrintResult(stockRequest, uri);

        string response = stockRequest.downloadHandler.text;

        try
        {
            JSONObject obj = (JSONObject)JSON.Parse(response);

            if (!obj["success"].AsBool)
            {
                //error modal
                Modal.Raise(obj["error"]);
            }
            else
            {
                Modal.Raise(obj["mensaje"]);
                StockDocumentoActualizadoConExito.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ActualizarStockPorDocumentoAPI: " + e.Message);
        }

        stockRequest.Dispose();
    }


    /// <summary>
    /// Obtiene todos los documentos de la sucursal en el día actual.
    /// </summary>
    public void ObtenerDocumentosDiaActual(int idSucursal)
    {
        // Results land in `DataManager.Instance.documentos` and are announced with
        // `DocumentosRecibidos`.
        StartCoroutine(ObtenerDocumentosDiaActualAPI(idSucursal));
    }

    /// <summary>
    /// Obtiene todos los documentos de la sucursal en el día actual.
    /// </summary>
    private IEnumerator ObtenerDocumentosDiaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_DIA;

        var idSucursalViewModel = new IdSucursalViewModel { IdSucursal = idSucursal };

        // The day and week queries differ only in the endpoint constant and in this one calling
        // `PrintResult`.
        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);

        yield return documentoRequest.SendWebRequest();

        PrintResult(documentoRequest, uri);

        string response = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject obj = (JSONObject)JSON.Parse(response);

            if (!obj["success"].AsBool)
            {
                //error modal
                Modal.Raise(obj["error"]);
            }
            else
            {
                // Shared with the week query, so the later reply replaces the earlier one.
                // Listeners of `DocumentosRecibidos` can't tell which period the list holds.
                DataManager.Instance.documentos.Clear();
                foreach (JSONNode documentoNode in obj["objetoGenerico"].AsArray)
                {
                    // A date or cast failure inside the converter jumps to the catch with the list
                    // partly filled, and `DocumentosRecibidos` is not raised.
                    var documento = ConvertirJSONADocumento(documentoNode);

                    DataManager.Instance.documentos.Add(documento);
                }
                DocumentosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerDocumentosDiaActualAPI: " + e.Message);
        }

        documentoRequest.Dispose();
    }



    /// <summary>
    /// Obtiene todos los documentos de la sucursal de la semana actual.
    /// </summary>
    public void ObtenerDocumentosSemanaActual(int idSucursal)
    {
        // Feeds the same list and event as the day query.
        StartCoroutine(ObtenerDocumentosSemanaActualAPI(idSucursal));
    }

    /// <summary>
    /// Obtiene todos los documentos de la sucursal de la semana actual.
    /// </summary>
    private IEnumerator ObtenerDocumentosSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_SEMANA;

        var idSucursalViewModel = new IdSucursalViewModel { IdSucursal = idSucursal };

        // Unlike the day query, the result is not passed to `PrintResult` before parsing.
        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);

        yield return documentoRequest.SendWebRequest();

        string response = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject obj = (JSONObject)JSON.Parse(response);

            if (!obj["success"].AsBool)
            {
                //error modal
                Modal.Raise(obj["error"]);
            }
            else
            {
                DataManager.Instance.documentos.Clear();
                foreach (JSONNode documentoNode in obj["objetoGenerico"].AsArray)
                {
                    var documento = ConvertirJSONADocumento(documentoNode);

                    DataManager.Instance.documentos.Add(documento);
                }
                DocumentosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerDocumentosSemanaActualAPI: " + e.Message);
        }

        documentoRequest.Dispose();
    }


    /// <summary>
    /// Mirrors `ConvertirJSONAOrden`: scalar fields, a nested `ListaItem`, then its items appended
    /// in a loop. The nested object comes from `listaItem` here instead of `carro`.
    /// </summary>
    private Documento ConvertirJSONADocumento(JSONNode documentoNode)
    {
        var documento = new Documento
        {
            Id = documentoNode["id"].AsInt,
            NumeroDocumento = documentoNode["numeroDocumento"].AsInt,
            RutEmisor = documentoNode["rutEmisor"],
            NombreEmisor = documentoNode["nombreEmisor"],
            RutReceptor = documentoNode["rutReceptor"],
            NombreReceptor = documentoNode["nombreReceptor"],
            GiroEmisor = documentoNode["giroEmisor"],
            GiroReceptor = documentoNode["giroReceptor"],
            ComunaEmisor = documentoNode["comunaEmisor"],
            ComunaReceptor = documentoNode["comunaReceptor"],
            CiudadEmisor = documentoNode["ciudadEmisor"],
            CiudadReceptor = documentoNode["ciudadReceptor"],
            DireccionEmisor = documentoNode["direccionEmisor"],
            DireccionReceptor = documentoNode["direccionReceptor"],
            EmailEmisor = documentoNode["emailEmisor"],
            EmailReceptor = documentoNode["emailReceptor"],
            TelefonoEmisor = documentoNode["telefonoEmisor"],
            TelefonoReceptor = documentoNode["telefonoReceptor"],
            IdVendedor = documentoNode["idVendedor"].AsInt,
            NombreVendedor = documentoNode["nombreVendedor"],
            Comentarios = documentoNode["comentarios"],
            TotalDescuentos = decimal.TryParse(documentoNode["totalDescuentos"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentos) ? descuentos : 0m,
            Neto = decimal.TryParse(documentoNode["neto"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal neto) ? neto : 0m,
            Iva = decimal.TryParse(documentoNode["iva"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal iva) ? iva : 0m,
            Total = decimal.TryParse(documentoNode["total"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal total) ? total : 0m,
            FechaEmision = DateTime.Parse(documentoNode["fechaEmision"]),
            FechaVencimiento = documentoNode["fechaVencimiento"] != null ? DateTime.Parse(documentoNode["fechaVencimiento"]) : (DateTime?)null,
            IdListaItem = documentoNode["idListaItem"].AsInt,
            IdTipoDocumento = documentoNode["idTipoDocumento"].AsInt,
            IdSucursal = documentoNode["idSucursal"].AsInt,
            IdTipoCliente = documentoNode["idTipoCliente"].AsInt,
            IdTipoAfecto = documentoNode["idTipoAfecto"].AsInt,
            IdTipoPago = documentoNode["idTipoPago"].AsInt,
            ListaItem = new ListaItem
            {
                IdListaItem = documentoNode["listaItem"]["idListaItem"].AsInt,
                Comentario = documentoNode["listaItem"]["comentario"],
                FechaModificacion = DateTime.Parse(documentoNode["listaItem"]["fechaModificacion"]),
                IdSucursal = documentoNode["listaItem"]["idSucursal"].AsInt,
                Estado = documentoNode["listaItem"]["estado"].AsBool,
                Items = new List<Item>()
            }
        };

        // Appends to the empty list created in the initializer, in the order the server sent the
        // items.
        foreach (JSONNode itemNode in documentoNode["listaItem"]["items"].AsArray)
        {
            Item item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal precioUnitario) ? precioUnitario : 0m,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentoUnitario) ? descuentoUnitario : 0m,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal valorTotal) ? valorTotal : 0m,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal descuentoTotal) ? descuentoTotal : 0m,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
            };

            documento.ListaItem.Items.Add(item);
        }

        return documento;
    }

    /// <summary>
    /// Unlike the other entry points, takes a ready-made view model from the caller and passes it
    /// straight to the coroutine.
    /// </summary>
    public void ObtenerDocumentosConListaItems(IdSucursalViewModel idSucursalViewModel)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsAPI(idSucursalViewModel));
    }
}
