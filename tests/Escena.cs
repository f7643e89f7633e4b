/*
 * Gives each test a fresh folder for saved data and a reset Host whose output is captured, then
 * builds the scene and waits for it. An ApiServer process on port 32771 is started once and shared
 * by all tests. Usuario feeds command lines to Host.Execute and returns what they printed, and
 * Dispose resets Host again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Lo que todas las pruebas comparten: el servidor de reemplazo levantado y una escena nueva por prueba
public class Escena : IDisposable
{
    static Process servidor;
    readonly StringWriter pantalla = new StringWriter();

    public Escena()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N")));
        LevantarServidor();
        Host.Reset();
        // Output is set before the scene is built, so its first messages are captured too.
        Host.Output = pantalla;
        Arranque.CrearEscena();
        Host.Wait();
    }

    // Escribe los comandos como un usuario y devuelve lo que la pantalla mostró con ellos
    public string Usuario(params string[] comandos)
    {
        // Cleared first so the result holds only this call's output.
        pantalla.GetStringBuilder().Clear();
        Host.Input = new StringReader(string.Join("\n", comandos));
        string linea;
        while ((linea = Host.ReadLine()) != null) Host.Execute(linea);
        return pantalla.ToString();
    }

    public string Entrar() => Usuario("set LoginHandler.Rut_field 11111111-1", "set LoginHandler.Password_field 1234", "call LoginHandler.Login", "wait");

    static void LevantarServidor()
    {
        // Starting is also skipped if something already answers on the port, such as a server left
        // from an earlier run.
        if (servidor != null || Escucha()) return;
        string raiz = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(raiz, "Program.sln"))) raiz = Path.GetDirectoryName(raiz);
        string dll = Path.Combine(raiz, "stubs", "ApiServer", "bin", "Debug", "net10.0", "ApiServer.dll");
        servidor = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        // The empty handlers keep the redirected streams read, so the server never blocks on a
        // full pipe.
        servidor.OutputDataReceived += (s, e) => { };
        servidor.ErrorDataReceived += (s, e) => { };
        servidor.BeginOutputReadLine();
        servidor.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (!servidor.HasExited) servidor.Kill(); };
        AppDomain.CurrentDomain.DomainUnload += (s, e) => { if (!servidor.HasExited) servidor.Kill(); };
        // Polls up to 120 × 0.5 s = 60 s and goes on even if the port never opens.
        for (int i = 0; i < 120 && !Escucha(); i++) Thread.Sleep(500);
    }

    static bool Escucha()
    {
        try { using (new TcpClient("127.0.0.1", 32771)) return true; } catch (SocketException) { return false; }
    }

    public void Dispose() => Host.Reset();
}
