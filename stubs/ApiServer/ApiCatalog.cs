// Stands in for the real backend's Producto, Categoria, Marca, Medida, Origen, Proveedor and Servicio controllers,
// with their mass uploads and .xlsx templates.
using System.Text.Json.Nodes;
using static ApiServer.J;

namespace ApiServer;

public static partial class Api
{
    static void Catalog()
    {
        Get("/api/Producto/ListarTodosLosProductos", () => List(Db["productos"]));
        Post("/api/Producto/AltaOModificacionProducto", b =>
        {
            var c = CamelObj(b);
            if (string.IsNullOrWhiteSpace(c.S("descripcionProducto"))) return Fail("Debe ingresar la descripción del producto.");
            bool alta = c.I("id") <= 0;
            if (DuplicateCode(c.S("codigoInterno"), c.I("id")))
                return Ok(null, $"Advertencia: ya existe un producto con el código interno {c.S("codigoInterno")}. No se guardó.");
            var p = alta ? NewProduct(c) : Db.Get("productos", c.I("id"));
            if (p is null) return NotFound("Producto");
            foreach (var k in new[] { "id", "estado", "fechaAlta", "fechaModificacion" }) c.Remove(k);
            Merge(p, c);
            p["fechaModificacion"] = Now;
            return Ok(null, alta ? "Producto creado con éxito." : "Producto modificado con éxito.");
        });
        Post("/api/Producto/CargaMasivaProductos", b =>
        {
            int ok = 0, skipped = 0;
            foreach (var row in b as JsonArray ?? new JsonArray())
            {
                var c = CamelObj(row);
                if (string.IsNullOrWhiteSpace(c.S("descripcionProducto")) || DuplicateCode(c.S("codigoInterno"), 0)) { skipped++; continue; }
                foreach (var k in new[] { "id", "estado", "fechaAlta", "fechaModificacion" }) c.Remove(k);
                Merge(NewProduct(c), c);
                ok++;
            }
            return Ok(null, $"Carga masiva de productos: {ok} ingresados, {skipped} omitidos (sin descripción o código interno repetido).");
        });
        Get("/api/Producto/GenerarPlantillaCargaMasivaProductos", () => Xlsx.File(
            "CodigoInterno CodigoProveedor CodigoReferencia NombreCorto DescripcionProducto Origen Marca Categoria Subcategoria Medida OEM1 OEM2 OEM3 OEM4 OEM5 NumeroParte1 NumeroParte2 NumeroParte3 NumeroParte4 NumeroParte5"));

        Get("/api/Categoria/TraerCategoriasConSubcategorias", () => List(Db["categorias"], c =>
        {
            var o = Out(c);
            o["subcategorias"] = Arr(Db["subcategorias"].Where(s => s.I("idCategoria") == c.I("id")).Select(Out));
            return o;
        }));
        Post("/api/Categoria/AltaOModificacionCategoria", b => SaveNamed("categorias", b, "nombre", "Categoría"));
        Post("/api/categoria/AltaOModificacionSubcategoria", b =>
            Db.Get("categorias", b.I("IdCategoria")) is null ? NotFound("Categoría") : SaveNamed("subcategorias", b, "nombre", "Subcategoría"));
        SimpleCatalog("marcas", "nombre", "/api/Marca/TraerMarcas", "/api/Marca/AltaOModificacion", "Marca");
        SimpleCatalog("medidas", "unidadMedida", "/api/Medida/TraerMedidas", "/api/Medida/AltaOModificacion", "Medida");
        SimpleCatalog("origenes", "nombre", "/api/Origen/TraerOrigenes", "/api/Origen/AltaOModificacion", "Origen");

        Get("/api/Proveedor/TraerProveedores", () => List(Db["proveedores"], p =>
        {
            var o = Out(p);
            o.Remove("rut");
            var e = FindParty(true, p.S("rut"));
            o["empresa"] = e is null ? new JsonObject { ["rut_empresa"] = p.S("rut"), ["direccion"] = Addr(), ["contacto"] = Contact() } : Out(e);
            return o;
        }));
        Post("/api/Proveedor/TraerProveedoresPorProducto", b => Ok(Arr(Db["proveedores"]
            .Where(p => p.Arr("idProductosProveedor").Any(x => Str(x) == b.I("IdProducto").ToString()))
            .Select(p => (JsonNode)p.I("id")))));
        Post("/api/Proveedor/AgregarOModificarProveedor", b =>
        {
            string rut = Rut(b.S("RutProveedor"));
            int id = b.I("IdProveedor");
            if (rut == "") return Fail("Debe indicar el RUT del proveedor.");
            if (Db["proveedores"].Any(p => p.S("rut") == rut && p.I("id") != id)) return Fail($"Ya existe un proveedor con el RUT {rut}.");
            var prov = id > 0 ? Db.Get("proveedores", id) : Db.Add("proveedores", new JsonObject());
            if (prov is null) return NotFound("Proveedor");
            prov["rut"] = rut;
            prov["estado"] = !b.Has("Estado") || b.B("Estado");
            prov["idProductosProveedor"] = Arr(b.Arr("Productos").Select(x => (JsonNode?)x?.DeepClone()));
            return Ok(null, id > 0 ? "Proveedor modificado con éxito." : "Proveedor creado con éxito.");
        });

        Post("/api/Servicio/TraerServiciosPorSucursal", b => List(Db["servicios"].Where(s => Is(s, "idSucursal", Want(b, "IdSucursal")))));
        Post("/api/Servicio/AltaOModificarServicio", b =>
        {
            var c = CamelObj(b);
            if (string.IsNullOrWhiteSpace(c.S("nombre"))) return Fail("Debe ingresar el nombre del servicio.");
            bool alta = c.I("id") <= 0;
            return Db.Save("servicios", c) is null ? NotFound("Servicio") : Ok(null, alta ? "Servicio creado con éxito." : "Servicio modificado con éxito.");
        });
        SimpleCatalog("tiposServicio", "tipoServicioNombre", "/api/Servicio/TraerTodosLosTiposDeServicio", "/api/Servicio/AltaOModificarTipoServicio", "Tipo de servicio");
        Post("/api/Servicio/CargaMasivaServicios", b =>
        {
            int n = 0;
            foreach (var row in b as JsonArray ?? new JsonArray())
            {
                var c = CamelObj(row);
                c.Remove("id");
                if (string.IsNullOrWhiteSpace(c.S("nombre"))) continue;
                Db.Add("servicios", c);
                n++;
            }
            return Ok(null, $"Carga masiva de servicios: {n} ingresados.");
        });
        Get("/api/Servicio/GenerarPlantillaCargaMasivaServicios", () => Xlsx.File("Nombre Descripcion Precio Minutos TipoServicio Observacion"));
    }

    static bool DuplicateCode(string? code, int id) =>
        !string.IsNullOrWhiteSpace(code) && Db["productos"].Any(p => p.I("id") != id && Eq(p.S("codigoInterno"), code));

    static JsonObject NewProduct(JsonObject c) => Db.Add("productos", new JsonObject
    {
        ["fechaAlta"] = Now, ["fechaModificacion"] = Now, ["estado"] = true, ["oems"] = new JsonArray(), ["numerosParte"] = new JsonArray(),
    });

    static Res SaveNamed(string table, JsonNode? b, string field, string label)
    {
        var c = CamelObj(b);
        if (string.IsNullOrWhiteSpace(c.S(field))) return Fail($"Debe ingresar el nombre ({label}).");
        bool alta = c.I("id") <= 0;
        return Db.Save(table, c) is null ? NotFound(label) : Ok(null, $"{label} {(alta ? "creada" : "modificada")} con éxito.");
    }
}
