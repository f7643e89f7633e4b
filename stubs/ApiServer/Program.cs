// Stands in for the real backend server the client calls (LOCAL_API https://localhost:32771): an ASP.NET Core
// host with a self-signed certificate made at start, answering every ApiController path from memory (see Api*.cs).
// Start: dotnet run --project stubs/ApiServer
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using ApiServer;

int port = 32771;
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(port, l => l.UseHttps(MakeCertificate())));
var app = builder.Build();

Api.Db.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
Api.Register();

app.Run(async ctx =>
{
    var path = ctx.Request.Path.Value?.TrimEnd('/') ?? "";
    Res res;
    if (!Api.Routes.TryGetValue(path, out var route))
    {
        ctx.Response.StatusCode = 404;
        res = Api.Fail("Ruta no encontrada: " + path);
    }
    else if (route.Get != HttpMethods.IsGet(ctx.Request.Method))
    {
        ctx.Response.StatusCode = 405;
        res = Api.Fail($"Método {ctx.Request.Method} no permitido en {path}");
    }
    else
    {
        string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        try
        {
            var body = string.IsNullOrWhiteSpace(text) ? null
                : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
            lock (Api.Db) res = route.Handler(body);
        }
        catch (Exception e)
        {
            res = Api.Fail("Error en el servidor: " + e.Message);
        }
    }
    if (res.File is { } file)
    {
        ctx.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        await ctx.Response.Body.WriteAsync(file);
        return;
    }
    ctx.Response.ContentType = "application/json; charset=utf-8";
    await ctx.Response.WriteAsync(res.ToJson());
});

Console.WriteLine($"ApiServer stand-in listening on https://localhost:{port}");
app.Run();

static X509Certificate2 MakeCertificate()
{
    using var rsa = RSA.Create(2048);
    var req = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var san = new SubjectAlternativeNameBuilder();
    san.AddDnsName("localhost");
    san.AddIpAddress(IPAddress.Loopback);
    san.AddIpAddress(IPAddress.IPv6Loopback);
    req.CertificateExtensions.Add(san.Build());
    req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new("1.3.6.1.5.5.7.3.1") }, false));
    using var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
}
