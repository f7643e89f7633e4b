/*
 * Tests for the work-order (OT) screens, written as scripted user command lists run through
 * Usuario, with the results checked both in the rendered text Usuario returns and in the
 * DataManager state. Each test first calls Preparar (or Entrar alone) because the script builders
 * and OTGuardada read the fields Preparar fills. Seed data goes in through ApiController calls,
 * each batch followed by Host.Wait before Datos is read. Every created name or code carries the
 * suffix U, so lookups by name with First pick this run's rows even when earlier runs left rows in
 * the same database. Stock starts at 10 units, and each test asserts the count after its cart
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class OrdenesTrabajoTests : Escena
{
    /// <summary>
    /// Five uppercase hex characters from a fresh GUID; xUnit builds a new class instance per test,
    /// so each test gets its own suffix.
    /// </summary>
    readonly string U = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();
    static ApiController Api => ApiController.Instance;
    static DataManager Datos => DataManager.Instance;
    string rut, mecanico, codigo;
    int idMecanico, idProducto, ubicacion, srv1, srv2;

    /// <summary>
    /// Flattens a mix of strings and string arrays into one script: L("a", new[] { "b", "c" })
    /// gives { "a", "b", "c" }. Any argument that is neither a string nor a string array throws
    /// InvalidCastException.
    /// </summary>
    static string[] L(params object[] partes) => partes.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

    static string NuevoRut(int desde)
    {
        // The remainder lies within ±999998, so Math.Abs cannot overflow and n falls in
        // desde..desde+999998; NuevoRut(20000000) gives a number from 20000000 to 20999998, then a
        // hyphen and the digit from Rut.Digito.
        int n = desde + Math.Abs(Guid.NewGuid().GetHashCode() % 999999);
        return n + "-" + Rut.Digito(n);
    }

    // Cliente, mecánico, dos servicios y un producto con precio y stock en una ubicación de la Casa Matriz, guardados con el código del proyecto
    void Preparar()
    {
        Entrar();
        rut = NuevoRut(20000000);
        mecanico = "MECANICO " + U;
        codigo = "P" + U;
        Api.AltaClienteParticular(new ClienteParticular { rut = rut, nombre_completo = "CLIENTE " + U, direccion = "CALLE 1", comuna = "NUNOA", ciudad = "SANTIAGO", telefono_principal = "+56912345678", telefono_secundario = "+56912345679", email = "c@x.cl", id_tipoCliente = 1003 });
        Api.DarAltaOModificarColaborador(new AltaColaboradorPersonaViewModel { RutPersona = NuevoRut(10000000), NombreCompleto = mecanico, IdCargo = 4, IdSucursal = 1, Password = "1" });
        Api.AltaServicio(new AltaModificarServicioViewModel { Nombre = "ALIN" + U, Descripcion = "ALINEACION " + U, Precio = 12000, IdSucursal = 1, Minutos = 90, IdTipoServicio = 1 });
        Api.AltaServicio(new AltaModificarServicioViewModel { Nombre = "BAL" + U, Descripcion = "BALANCEO " + U, Precio = 8000, IdSucursal = 1, Minutos = 30, IdTipoServicio = 1 });
        Api.AltaOModificarProducto(new AltaOModificacionProductoViewModel { CodigoInterno = codigo, DescripcionProducto = "PASTILLA " + U });
        Api.AltaOModificarUbicacionStock(new UbicacionStockViewModel { NombreUbicacion = "BODEGA " + U, IdSucursal = 1, Estado = true });
        // The wait lets the creations land before the listings below run, so the listings include
        // them.
        Host.Wait();
        Api.ListarUbicaciones();
        Api.ListarColaboradores();
        Api.ObtenerServicios(1);
        Api.ListarTodosLosProductos();
        Host.Wait();
        // First throws if the row is missing, which fails the test here rather than later inside a
        // script.
        idMecanico = Datos.colaboradores.First(c => c.Persona.nombre_completo == mecanico).id;
        srv1 = Datos.servicios.First(s => s.Nombre == "ALIN" + U).Id;
        srv2 = Datos.servicios.First(s => s.Nombre == "BAL" + U).Id;
        idProducto = Datos.productos.First(p => p.CodigoInterno == codigo).Id;
        ubicacion = Datos.ubicaciones.First(u => u.NombreUbicacion == "BODEGA " + U).Id;
        // Ten units in the new location is the stock baseline that later asserts of 8, 9 and 11
        // count from.
        Api.AgregarStock(new StockViewModel { IdProducto = idProducto, IdSucursal = 1, IdUbicacionStock = ubicacion, Cantidad = 10 });
        // The 5000 sale price is the unit price used in every cart total below.
        Api.AltaNegocio(new AltaNegocioViewModel { IdProducto = idProducto, IdSucursal = 1, PrecioFinal = 5000 });
        Host.Wait();
    }

    // Una OT ya guardada (cliente, patente, el producto y un servicio con su operador), como la deja OTHandler.GenerarOT
    int OTGuardada(int estado = 2)
    {
        // Saves an OT straight through the API with one product unit (IdTipoItem 1) and the
        // service srv1 (IdTipoItem 2) already assigned to the mechanic with service state 1. The
        // default estado 2 opens on screen as Iniciado, while estado 1 is listed as Sin Iniciar.
        Api.CrearOModificarOrdenDeTrabajo(new AltaOrdenDeTrabajoViewModel
        {
            IdSucursal = 1, TipoCliente = 1003, RutCliente = rut, NombreCliente = "CLIENTE " + U, TelefonoCliente = "+56912345678", PatenteVehiculo = "OT" + U,
            Kilometraje = 1000, IdEstadoOT = estado, IdSupervisor = 1, Solicitante = "SOL " + U, Comentario = "RUIDO",
            ListaItem = new ListaItem { IdSucursal = 1, Items = { new Item { IdTipoItem = 1, Codigo = idProducto, Descripcion = "PASTILLA " + U, Cantidad = 1, PrecioUnitario = 5000, ValorTotal = 5000, IdUbicacionStock = ubicacion }, new Item { IdTipoItem = 2, Codigo = srv1, Descripcion = "ALINEACION " + U, Cantidad = 1, PrecioUnitario = 12000, ValorTotal = 12000 } } },
            OperadoresServicios = { new OperadorServicio { IdServicio = srv1, IdOperador = idMecanico, IdEstadoServicio = 1, ValorServicio = 12000 } },
        });
        Host.Wait();
        // The OT number is read from Datos.ordenConsultada after the wait, so this relies on the
        // save call filling that field.
        return Datos.ordenConsultada.NumeroOrden;
    }

    string[] AbrirOT(int numero) => new[] { "open ListasOTHandler", "wait", $"set ListasOTHandler.NumeroOT_Input {numero}", "call ListasOTHandler.AplicarFiltros", "call FilaOrdenTrabajo(Clone).Editar", "wait" };

    // Lo que el usuario elige en el buscador de productos o de servicios, en el formulario de cargo extra y en el buscador de RUT
    static string[] Agregar(string pantalla, string filtro, string busca, string fila, string boton) =>
        new[] { $"open {pantalla}", "wait", $"set {pantalla}.searchCodigo {filtro}", $"call {pantalla}.{busca}", $"call {pantalla}/{fila}(Clone).{boton}", $"close {pantalla}" };
    string[] Producto => Agregar("POSProductosHandler", codigo, "AplicarFiltros", "FilaProductoVenta", "AgregarProducto");
    static string[] Servicio(int id) => Agregar("POSServiciosHandler", id.ToString(), "EjecutarBusqueda", "FilaServicioVenta", "AgregarServicio");
    /// <summary>
    /// Adds a 3000 extra charge named Lavado; it is saved as item type 3, upper-cased to LAVADO,
    /// and shown with Tipo "E".
    /// </summary>
    static readonly string[] CargoExtra = { "open VistaCargoExtra", "set VistaCargoExtra.descripccionInput Lavado", "set VistaCargoExtra.valorInput 3000", "call VistaCargoExtra.AgregarCargoExtra", "close VistaCargoExtra" };
    string[] Cliente => new[] { $"set ClienteOTHandler.consultarCliente.Contenido {rut}", "call ClienteOTHandler.consultarCliente.ConsultarRutIngresado", "wait" };

    /// <summary>
    /// Rows are numbered from 1 in the order the services appear. In an OT from OTGuardada, row 1
    /// is srv1, so services added afterwards are rows 2 and 3. The dropdown is set empty before the
    /// mechanic's name is typed.
    /// </summary>
    string[] Operador(int fila) => new[] { $"call Fila_ServicioOperador(Clone)#{fila}.Asignar", "set VistaOperadorServicio.OperadoresDropdown", $"set VistaOperadorServicio.OperadoresDropdown {mecanico}", "call VistaOperadorServicio/itemTemplate(Clone).onClick", "call VistaOperadorServicio.AsignarColaborador" };

    [Fact]
    public void UnaOTSeCreaConClienteVehiculoCarroSupervisorYOperadores()
    {
        Preparar();
        string ot = Usuario(L("open OTHandler", "wait", Cliente,
            $"set VehiculoHandler.Patente_field N{U}", "call VehiculoHandler.ConsultarPatenteIngresada", "wait", "show VehiculoHandler/OutText", "set VehiculoHandler.Kilometraje_field 52000", "set VehiculoHandler.Chassis_field CH-77", "set VehiculoHandler.Color_field Rojo",
            Producto, Producto, Servicio(srv1), Servicio(srv2), CargoExtra, Operador(1), Operador(2),
            "open VistaSupervisor", $"set VistaSupervisor.ColaboradoresDropdown {mecanico}", "call VistaSupervisor/itemTemplate(Clone).onClick", "call VistaSupervisor.AsignarColaborador",
            $"set OTHandler.Solicitante_field Sol {U}", "set OTHandler.Comentario_field Frenos con ruido", "call OTHandler.GenerarOT", "wait",
            "show OTHandler", "show ModalHandler"));
        Assert.Contains("Orden de trabajo Guardada.", ot);
        // The plate N+U was never registered, so the vehicle lookup reports it.
        Assert.Contains("OutText: \"Patente no registrada\"", ot);
        OrdenDeTrabajo o = Datos.ordenConsultada;
        Assert.Contains($"NumeroText: \"{o.NumeroOrden}\"", ot);
        Assert.Contains($"Supervisor_Text: \"{mecanico}\"", ot);
        Assert.Contains("TotalText: \"33.000\"", ot); // 2 x 5.000 + 12.000 + 8.000 + 3.000
        // ValorServicios is 12000 + 8000 from the two services. A new OT saves with state 1, and
        // the supervisor picked is the mechanic.
        Assert.Equal((rut, "N" + U, 52000, 1, idMecanico, 20000m), (o.RutCliente, o.Patente, o.Kilometraje, o.IdEstadoOT, o.IdSupervisor, o.ValorServicios));
        // The color typed as Rojo is stored upper-cased.
        Assert.Equal(("CH-77", "ROJO"), (o.Chassis, o.Color));
        // Sorted type:quantity pairs: one product line with 2 units, one line per service, and the
        // extra charge as type 3.
        Assert.Equal(new[] { "1:2", "2:1", "2:1", "3:1" }, o.Carro.Items.Select(i => i.IdTipoItem + ":" + i.Cantidad).OrderBy(x => x));
        Assert.Equal(new[] { srv1, srv2 }.OrderBy(x => x), Datos.operadoresConsultados.Where(x => x.IdOperador == idMecanico).Select(x => x.IdServicio).OrderBy(x => x));
        Api.ListarProductosNegocio(1);
        Host.Wait();
        // 10 seeded units minus the 2 in this cart.
        Assert.Equal(8, Datos.productosVenta.Where(p => p.Id == idProducto).Sum(p => p.TotalStock));
        Assert.Equal("SANTIAGO", Datos.PersonaConsultada.Direccion.ciudad); // guardar la OT no cambia la ciudad del cliente
    }

    [Fact]
    public void LasListasDelDiaSemanaYTodasMuestranLaOTQueSeAbreModificaYGuarda()
    {
        Preparar();
        int n = OTGuardada(1);
        // Each of the day, week and all-time lists must contain the OT once it is filtered by
        // number.
        foreach (string lista in new[] { "SolicitarOTsDia", "SolicitarOTsSemana", "SolicitarTodasOTs" })
        {
            string filas = Usuario("open ListasOTHandler", $"call ListasOTHandler.{lista}", "wait", $"set ListasOTHandler.NumeroOT_Input {n}", "call ListasOTHandler.AplicarFiltros", "show ListasOTHandler/ColumnTransform");
            Assert.Contains($"NumeroOT: \"{n}\"", filas);
            Assert.Contains($"Patente: \"OT{U}\"", filas);
            Assert.Contains("Estado: \"Sin Iniciar\"", filas);
        }
        string ot = Usuario(L("call FilaOrdenTrabajo(Clone).Editar", "wait", "show ListasOTHandler", "show OTHandler/NumeroText", "show ClienteOTHandler/NombreRazonSocial_field",
            "set OTHandler.EstadoOT Iniciado", Servicio(srv2), Operador(2), CargoExtra, "call OTHandler.GenerarOT", "wait", "show ModalHandler", "show CarroOTHandler/ItemsTransform"));
        // Editing from the list hides the list screen while OTHandler shows the OT.
        Assert.Contains("ListasOTHandler (inactive)", ot);
        Assert.Contains($"NumeroText: \"{n}\"", ot);
        Assert.Contains($"[CLIENTE {U}]", ot);
        Assert.Contains("Orden de trabajo Guardada.", ot);
        Assert.Contains("Descripcion: \"LAVADO\"", ot);
        // Choosing Iniciado saves state 2; 28000 = 5000 product + 12000 + 8000 services + 3000
        // charge.
        Assert.Equal((2, 28000m), (Datos.ordenConsultada.IdEstadoOT, Datos.ordenConsultada.Carro.Items.Sum(i => i.ValorTotal)));
        // Reopens the filtered list without editing, so the saved state shows in the row.
        string filas2 = Usuario(L("close OTHandler", AbrirOT(n).Take(4).ToArray(), "show ListasOTHandler/ColumnTransform"));
        Assert.Contains("Estado: \"Iniciado\"", filas2);
    }

    [Fact]
    public void CerrarUnaOTPideKilometrajeDeSalidaFinalizaSusServiciosYReabrirlaPideUnAdministrador()
    {
        Preparar();
        int n = OTGuardada();
        // The exit mileage of 900 is below the entry mileage of 1000 from OTGuardada, so the close
        // is refused and the state selector stays at Iniciado.
        string rechazo = Usuario(L(AbrirOT(n), "set VehiculoHandler.Kilometraje_Salida_field 900", "set OTHandler.EstadoOT Cerrado", "show ModalHandler", "show OTHandler/EstadoOT", "show ServicioOperadorHandler/ItemsTransform"));
        Assert.Contains("Revise el kilometraje de salida y luego Guarde OT.", rechazo);
        Assert.Contains("<Iniciado>", rechazo);
        Assert.Contains("EstadoServicio: <Sin Iniciar>", rechazo); // un cierre rechazado no da por realizados los servicios
        string cerrada = Usuario("set VehiculoHandler.Kilometraje_Salida_field 1200", "set OTHandler.EstadoOT Cerrado", "set OTHandler.Comentario_Salida_field Entregado",
            "call OTHandler.GenerarOT", "wait", "show OTHandler/BotonGuardarOT", "show ServicioOperadorHandler/ItemsTransform", "call CarroOTHandler.AgregarItemServicio " + srv2, "show ModalHandler");
        // A close saves state 3 with the exit mileage and the upper-cased exit comment.
        Assert.Equal((3, 1200, "ENTREGADO"), (Datos.ordenConsultada.IdEstadoOT, Datos.ordenConsultada.KilometrajeSalida, Datos.ordenConsultada.ComentarioSalida));
        Assert.NotNull(Datos.ordenConsultada.FechaSalida);
        Assert.Contains("BotonGuardarOT (inactive)", cerrada);
        Assert.Contains("EstadoServicio: <Realizado>", cerrada);
        Assert.Contains("No es posible modificar la los items de una OT Cerrada.", cerrada);
        // Asks an administrator to unlock the closed OT. With the first password the save button
        // stays inactive, and with the second it becomes active.
        string admin(string clave) => Usuario("call OTHandler.SolicitarAdminParaEditarOTBloqueda", "set ModalAdmin.Rut_field 11111111-1", $"set ModalAdmin.Password_field {clave}", "call ModalAdmin.Login", "wait", "show OTHandler/BotonGuardarOT");
        Assert.Contains("BotonGuardarOT (inactive)", admin("9999"));
        Assert.DoesNotContain("inactive", admin("1234"));
    }

    [Fact]
    public void LosOperadoresSeAsignanCambianDeEstadoSeQuitanYSusServiciosSeListanConTotales()
    {
        Preparar();
        int n = OTGuardada();
        // Adding srv2 twice makes rows 2 and 3. Row 1 (srv1) is marked Realizado and row 2 En
        // Progreso, then the second service cart line is decremented, leaving one srv2 row.
        Usuario(L(AbrirOT(n), Servicio(srv2), Servicio(srv2), Operador(2), Operador(3),
            "set Fila_ServicioOperador(Clone)#1.EstadoServicio Realizado", "set Fila_ServicioOperador(Clone)#2.EstadoServicio En Progreso",
            "call CarroOTHandler/ItemsTransformServicios/FilaItem(Clone)#2.DecrementarCantidad", "call OTHandler.GenerarOT", "wait"));
        // The saved state codes show Realizado as 4 and En Progreso as 2.
        Assert.Equal(new[] { (srv1, 4), (srv2, 2) }.OrderBy(x => x.Item1), Datos.operadoresConsultados.Select(o => (o.IdServicio, o.IdEstadoServicio)).OrderBy(x => x.Item1));
        // The collaborator list shows 10 rows a page: for index i = 23, two SiguientePagina calls,
        // then row 4.
        int i = Datos.colaboradores.FindIndex(c => c.id == idMecanico);
        string servicios = Usuario(L("close OTHandler", "open ColaboradoresHandler", "wait", Enumerable.Repeat("call ColaboradoresHandler.SiguientePagina", i / 10).ToArray(),
            $"call ColaboradoresHandler/FilaColaborador(Clone)#{i % 10 + 1}.VerServicos", "wait", "show ServiciosOperadorHandler"));
        Assert.Contains($"NombreColaborador_Text: \"{mecanico}\"", servicios);
        // Only the srv1 row is Realizado, giving one service worth 12000.
        Assert.Contains("Cantidad servicios realizados : 1", servicios);
        Assert.Contains("Monto total en servicios realizados : 12.000", servicios);
        Assert.Contains("Estado: \"En Progreso\"", servicios);
        Assert.Contains($"NumeroText: \"{n}\"", Usuario("call FilaServicoOperador(Clone).Ver", "wait", "show OTHandler/NumeroText"));
    }

    [Fact]
    public void ElEstadoDeUnServicioRepetidoQuedaEnSuPropiaFila()
    {
        Preparar();
        int n = OTGuardada();
        Usuario(L(AbrirOT(n), Servicio(srv2), Servicio(srv2), Operador(2), Operador(3),
            "set Fila_ServicioOperador(Clone)#2.EstadoServicio Realizado", "set Fila_ServicioOperador(Clone)#3.EstadoServicio En Progreso", "call OTHandler.GenerarOT", "wait"));
        // Row 1 keeps the state 1 set in OTGuardada, and the two srv2 rows keep their own states 4
        // and 2.
        Assert.Equal(new[] { (srv1, 1), (srv2, 2), (srv2, 4) }.OrderBy(x => x), Datos.operadoresConsultados.Select(o => (o.IdServicio, o.IdEstadoServicio)).OrderBy(x => x));
    }

    [Fact]
    public void ElCarroDeUnaOTSeGuardaSeListaYSeAbreEnUnaOTNuevaQueAlGuardarseDescuentaSuStock()
    {
        Preparar();
        // Saves the cart of the opened OT as a list tagged with Kit+U, then starts a new OT before
        // opening the saved lists.
        Usuario(L(AbrirOT(OTGuardada()), $"set CarroOTHandler.ComentarioLista Kit {U}", "call CarroOTHandler.ModalGuardarLista", "call CarroOTHandler.AltaLista", "wait", "call OTHandler.NuevaOTE",
            "open VistaListas", "call VistaListas.SolicitarListas", "wait"));
        int i = Datos.listas.FindIndex(l => l.Comentario == "Kit " + U);
        string fila = $"VistaListas/FillaCarro(Clone)#{i % 10 + 1}";
        string carro = Usuario(L(Enumerable.Repeat("call VistaListas.SiguientePagina", i / 10).ToArray(), "show " + fila, $"call {fila}.Editar", "close VistaListas", "show CarroOTHandler"));
        Assert.Contains($"Comentario: \"Kit {U}\"", carro);
        Assert.Contains("Items: \"2\"", carro);
        Assert.Contains($"Descripcion: \"PASTILLA {U}\"", carro);
        Assert.Contains($"Descripcion: \"ALINEACION {U}\"", carro);
        // 5000 product + 12000 service.
        Assert.Contains("TotalText: \"17.000\"", carro);
        Usuario(L(Cliente, $"set VehiculoHandler.Patente_field L{U}", "set OTHandler.Solicitante_field Ana", "set OTHandler.Comentario_field Kit", "call OTHandler.GenerarOT", "wait"));
        Assert.Equal(2, Datos.ordenConsultada.Carro.Items.Count);
        Api.ListarProductosNegocio(1);
        Host.Wait();
        // Only this new OT lowers the stock, by its one product unit: 10 - 1.
        Assert.Equal(9, Datos.productosVenta.Where(p => p.Id == idProducto).Sum(p => p.TotalStock));
    }

    [Fact]
    public void QuitarTodoElCarroDeUnaOTGuardadaDevuelveSuStock()
    {
        Preparar();
        // Removes the single product line and the single service line, leaving an empty cart.
        Usuario(L(AbrirOT(OTGuardada()), "call CarroOTHandler/ItemsTransform/FilaItem(Clone).RemoverItem", "call CarroOTHandler/ItemsTransformServicios/FilaItem(Clone).RemoverItem",
            "call OTHandler.GenerarOT", "wait"));
        Assert.Empty(Datos.ordenConsultada.Carro.Items);
        Api.ListarProductosNegocio(1);
        Host.Wait();
        Assert.Equal(11, Datos.productosVenta.Where(p => p.Id == idProducto).Sum(p => p.TotalStock)); // la OT de la API no bajó los 10: vuelve su unidad
    }

    [Fact]
    public void UnaEmpresaDesconocidaSeAvisaEnElClienteDeLaOT()
    {
        Entrar();
        // A RUT from the 60000000 range, created fresh and never registered, searched with the
        // Empresa client type.
        Assert.Contains("Empresa no registrada.", Usuario("open OTHandler", "wait", "set ClienteOTHandler.TipoCliente Empresa",
            $"set ClienteOTHandler.consultarCliente.Contenido {NuevoRut(60000000)}", "call ClienteOTHandler.consultarCliente.ConsultarRutIngresado", "wait", "show ClienteOTHandler"));
    }

    [Fact]
    public void SinClienteOSinPatenteLaOTNoSeGuarda()
    {
        Preparar();
        // No client is entered, so the save is refused even though a service, an operator and an
        // extra charge are present.
        string sinCliente = Usuario(L("open OTHandler", "wait", Servicio(srv1), Operador(1), CargoExtra, $"set OTHandler.Solicitante_field Sol {U}", "set OTHandler.Comentario_field Ruido", "call OTHandler.GenerarOT", "wait", "show ModalHandler", "show CarroOTHandler/ItemsTransform"));
        Assert.Contains("Debe ingresar datos del cliente, y Guardar OT.", sinCliente);
        Assert.Contains("Tipo: \"E\"", sinCliente); // el cargo extra se ve aunque el carro no tenga productos
        // With the client set but no plate, the save is refused again. Filtering the list by this
        // solicitante then finds nothing, because neither attempt saved an OT.
        string sinPatente = Usuario(L(Cliente, "call OTHandler.GenerarOT", "wait", "show ModalHandler", "close OTHandler", "open ListasOTHandler", "wait", $"set ListasOTHandler.Solicitante_Input Sol {U}", "call ListasOTHandler.AplicarFiltros", "show ListasOTHandler/OutText_OTs"));
        Assert.Contains("Debe ingresar datos del Vehiculo y Guardar OT.", sinPatente);
        Assert.Contains("No hay Ordenes registradas", sinPatente);
    }
}
