// Stands in for the real backend's Login, Sucursal (branches, tills), Plaza, Cargo, Colaborador, Persona and
// Cliente controllers.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using static ApiServer.J;

namespace ApiServer;

public static partial class Api
{
    static void People()
    {
        Post("/api/Login/ColaboradorLogin", b => Login(b, false));
        Post("/api/Login/ValidarAdministrador", b => Login(b, true));

        Get("/api/Sucursal/TraerSucursales", () => List(Db["sucursales"], SucursalOut));
        Post("/api/Sucursal/ActualizarSucursal", b =>
        {
            if (string.IsNullOrWhiteSpace(b.S("Nombre"))) return Fail("Debe ingresar el nombre de la sucursal.");
            if (b.I("IdPlaza") > 0 && Db.Get("plazas", b.I("IdPlaza")) is null) return NotFound("Plaza");
            var s = b.I("Id") > 0 ? Db.Get("sucursales", b.I("Id"))
                : Db.Add("sucursales", new JsonObject { ["nombre"] = "", ["idPlaza"] = null, ["direccion"] = Addr(), ["contacto"] = Contact() });
            if (s is null) return NotFound("Sucursal");
            Map(s, b, "nombre=Nombre", "idPlaza=IdPlaza", "direccion.direccion=Direccion", "direccion.comuna=Comuna", "direccion.ciudad=Ciudad",
                "contacto.telefono_principal=TelefonoPrincipal", "contacto.telefono_secundario=TelefonoSecundario", "contacto.email=Email");
            return Ok(null, b.I("Id") > 0 ? "Sucursal modificada con éxito." : "Sucursal creada con éxito.");
        });
        Post("/api/Sucursal/TraerCajasPorSucursal", b => List(Db["cajas"].Where(c => Is(c, "idSucursal", Want(b, "IdSucursal")))));
        Post("/api/Sucursal/ActualizarCaja", b =>
        {
            if (string.IsNullOrWhiteSpace(b.S("NombreCaja"))) return Fail("Debe ingresar el nombre de la caja.");
            if (Db.Get("sucursales", b.I("IdSucursal")) is null) return NotFound("Sucursal");
            return Db.Save("cajas", CamelObj(b)) is null ? NotFound("Caja") : Ok(null, "Caja guardada con éxito.");
        });

        SimpleCatalog("plazas", "nombrePlaza", "/api/Plaza/ListarPlazas", "/api/Plaza/AltaOModificacionPlaza", "Plaza");
        Get("/api/Cargo/TraerCargos", () => List(Db["cargos"]));

        Get("/api/Colaborador/TraerColaboradores", () => List(Db["colaboradores"], ColaboradorOut));
        Post("/api/Colaborador/AltaOModificarColaborador", b =>
        {
            string rut = Rut(b.S("RutPersona"));
            if (rut == "") return Fail("Debe ingresar el RUT del colaborador.");
            int id = b.I("IdColaborador");
            var other = Db["colaboradores"].FirstOrDefault(c => Rut(c.S("rut_persona")) == rut);
            if (other != null && other.I("id") != id) return Fail($"Ya existe un colaborador con el RUT {rut}.");
            var col = id > 0 ? Db.Get("colaboradores", id) : Db.Add("colaboradores", new JsonObject
            {
                ["fecha_alta"] = Now, ["fecha_baja"] = null, ["password"] = "", ["estado"] = true,
            });
            if (col is null) return NotFound("Colaborador");
            col["rut_persona"] = rut;
            Map(col, b, "id_cargo=IdCargo", "id_permisos=IdCargo", "id_sucursal=IdSucursal", "estado=Estado");
            if (!string.IsNullOrEmpty(b.S("Password"))) col["password"] = b.S("Password");
            if (!col.B("estado")) col["fecha_baja"] ??= Now; else col["fecha_baja"] = null;
            Map(Party(false, rut), b, "nombre_completo=NombreCompleto", "fecha_nacimiento=FechaNacimiento", "direccion.direccion=Direccion",
                "direccion.comuna=Comuna", "direccion.ciudad=Ciudad", "contacto.telefono_principal=TelefonoPrincipal",
                "contacto.telefono_secundario=TelefonoSecundario", "contacto.email=Email");
            return Ok(null, id > 0 ? "Colaborador modificado con éxito." : "Colaborador creado con éxito.");
        });

        Post("/api/Persona/ConsultaPersona", b => FindParty(false, b.S("rut")) is { } p ? Ok(PartyOut(p)) : NotFound("Persona"));
        Post("/api/Cliente/ObtenerDatosPersona", b => FindParty(false, b.S("rut")) is { } p ? Ok(Flat(p, false)) : NotFound("Persona"));
        Post("/api/Cliente/ObtenerDatosEmpresa", b => FindParty(true, b.S("rut")) is { } p ? Ok(Flat(p, true)) : Fail("Empresa no registrada."));
        Get("/api/Cliente/TraerClientes", () => List(Db["clientes"], ClienteOut));
        Post("/api/Cliente/ConsultaCliente", b =>
            Db["clientes"].FirstOrDefault(c => c.S("id_rut") == Rut(b.S("rut"))) is { } c ? Ok(ClienteOut(c), "Cliente encontrado.") : NotFound("Cliente"));
        Post("/api/Cliente/ActualizaClientePersona", b => SaveCliente(b, false));
        Post("/api/Cliente/ActualizaClienteEmpresa", b => SaveCliente(b, true));
    }

    static Res Login(JsonNode? b, bool admin)
    {
        static Res No(string m) => new(false, m, null, null);
        var col = Db["colaboradores"].FirstOrDefault(c => Rut(c.S("rut_persona")) == Rut(b.S("rut")));
        if (col is null) return No("RUT no registrado.");
        if (!col.B("estado")) return No("El colaborador está dado de baja.");
        if (string.IsNullOrEmpty(col.S("password")) || col.S("password") != b.S("password")) return No("Contraseña incorrecta.");
        var cargo = Db.Get("cargos", col.I("id_cargo"))?.S("cargo");
        if (admin && cargo?.Contains("admin", StringComparison.OrdinalIgnoreCase) != true)
            return No("El usuario no tiene permisos de administrador.");
        var o = new JsonObject();
        if (!admin) o["Token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        o["id"] = col.I("id");
        o["nombre"] = NombreColaborador(col.I("id"));
        o["cargo"] = cargo;
        o["sucursal"] = Db.Get("sucursales", col.I("id_sucursal"))?.S("nombre");
        o["id_sucursal"] = col.I("id_sucursal");
        return Ok(o, admin ? "Autorización exitosa." : "Login exitoso.");
    }

    /// <summary>A simple catalog (id + one name field): GET list and POST save.</summary>
    static void SimpleCatalog(string table, string field, string listPath, string savePath, string label)
    {
        Get(listPath, () => List(Db[table]));
        Post(savePath, b =>
        {
            var c = CamelObj(b);
            if (string.IsNullOrWhiteSpace(c.S(field))) return Fail($"Debe ingresar el nombre ({label}).");
            if (Db[table].Any(r => Eq(r.S(field), c.S(field)) && r.I("id") != c.I("id"))) return Fail($"{label} '{c.S(field)}' ya existe.");
            bool alta = c.I("id") <= 0;
            return Db.Save(table, c) is null ? NotFound(label) : Ok(null, $"{label} {(alta ? "creado(a)" : "modificado(a)")} con éxito.");
        });
    }

    static JsonObject Addr() => new() { ["direccion"] = null, ["comuna"] = null, ["ciudad"] = null };
    static JsonObject Contact() => new() { ["telefono_principal"] = null, ["telefono_secundario"] = null, ["email"] = null };

    static JsonObject SucursalOut(JsonObject s)
    {
        var o = Out(s);
        o["plaza"] = Db.Get("plazas", s.I("idPlaza")) is { } p ? Out(p) : new JsonObject { ["id"] = 0, ["nombrePlaza"] = "" };
        return o;
    }

    // ---- personas / empresas (parties) ----

    static JsonObject? FindParty(bool empresa, string? rut) =>
        Db[empresa ? "empresas" : "personas"].FirstOrDefault(p => Rut(p.S(empresa ? "rut_empresa" : "rut_persona")) == Rut(rut));

    static JsonObject Party(bool empresa, string rut) => FindParty(empresa, rut) ?? Db.Add(empresa ? "empresas" : "personas", empresa
        ? new JsonObject { ["rut_empresa"] = Rut(rut), ["razon_social"] = "", ["giro"] = null, ["direccion"] = Addr(), ["contacto"] = Contact() }
        : new JsonObject { ["rut_persona"] = Rut(rut), ["nombre_completo"] = "", ["fecha_nacimiento"] = null, ["direccion"] = Addr(), ["contacto"] = Contact() });

    static JsonObject PartyOut(JsonObject p)
    {
        var o = Out(p);
        o["id_direccion"] = p.I("id"); o["id_contacto"] = p.I("id");
        return o;
    }

    /// <summary>The flat form of ObtenerDatosPersona / ObtenerDatosEmpresa.</summary>
    static JsonObject Flat(JsonObject p, bool empresa)
    {
        var o = new JsonObject { ["id_rut"] = p.S(empresa ? "rut_empresa" : "rut_persona") };
        if (empresa) { o["razon_social"] = p.S("razon_social"); o["giro"] = p.S("giro"); }
        else { o["nombre"] = p.S("nombre_completo"); o["fecha_nacimiento"] = p.S("fecha_nacimiento"); }
        foreach (var k in new[] { "direccion", "comuna", "ciudad" }) o[k] = p["direccion"].S(k);
        foreach (var k in new[] { "telefono_principal", "telefono_secundario", "email" }) o[k] = p["contacto"].S(k);
        return o;
    }

    static JsonObject ColaboradorOut(JsonObject c)
    {
        var o = Out(c);
        o["persona"] = FindParty(false, c.S("rut_persona")) is { } p ? PartyOut(p) : null;
        o["cargo"] = Db.Get("cargos", c.I("id_cargo")) is { } cg ? Out(cg) : null;
        o["sucursal"] = Db.Get("sucursales", c.I("id_sucursal")) is { } s ? SucursalOut(s) : null;
        return o;
    }

    // ---- clientes ----

    /// <summary>The customer row of a RUT (1003 persona, 1004 empresa), made when missing.</summary>
    static JsonObject Cliente(string rut, int tipo)
    {
        var c = Db["clientes"].FirstOrDefault(x => x.S("id_rut") == Rut(rut)) ?? Db.Add("clientes", new JsonObject
        {
            ["id_rut"] = Rut(rut), ["fecha_alta"] = Now, ["fecha_baja"] = null, ["estado"] = true, ["posee_credito"] = false, ["id_credito"] = 0,
        });
        c["id_tipoCliente"] = tipo == 1004 ? 1004 : 1003;
        return c;
    }

    static Res SaveCliente(JsonNode? b, bool empresa)
    {
        string rut = Rut(b.S("rut"));
        if (rut == "") return Fail("Debe ingresar el RUT.");
        bool nuevo = Db["clientes"].All(x => x.S("id_rut") != rut);
        var p = Party(empresa, rut);
        Map(p, b, "razon_social=razon_social", "giro=giro", "nombre_completo=nombre_completo", "fecha_nacimiento=fecha_nacimiento",
            "direccion.direccion=direccion", "direccion.comuna=comuna", "direccion.ciudad=ciudad", "contacto.telefono_principal=telefono_principal",
            "contacto.telefono_secundario=telefono_secundario", "contacto.email=email");
        var c = Cliente(rut, empresa ? 1004 : 1003);
        Map(c, b, "password=password");
        return Ok(null, nuevo ? "Cliente registrado con éxito." : "Cliente actualizado con éxito.");
    }

    static JsonObject ClienteOut(JsonObject c)
    {
        bool empresa = c.I("id_tipoCliente") == 1004;
        var p = FindParty(empresa, c.S("id_rut"));
        var o = Out(c);
        o.Remove("password");
        o["nombre"] = (empresa ? p.S("razon_social") : p.S("nombre_completo")) ?? "";
        o["email"] = p?["contacto"].S("email") ?? "";
        o["telefono_principal"] = p?["contacto"].S("telefono_principal") ?? "";
        o["id_direccion"] = p?.I("id") ?? 0; o["id_contacto"] = p?.I("id") ?? 0;
        return o;
    }
}
