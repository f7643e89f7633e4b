using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Arranque del programa: hace lo que hacía la escena principal (administradores, pantallas y escuchas)
public static class Arranque
{
    // Pantallas de los trabajos: cada una en su GameObject, inactiva hasta abrirla
    static readonly Type[] Pantallas =
    {
        typeof(SucursalesHandler), typeof(VistaSucursal), typeof(VistaPlaza), typeof(VistaCaja),
        typeof(ColaboradoresHandler), typeof(VistaColaborador), typeof(CambioDeSucursal), typeof(CambioDeCaja), typeof(ModalAdmin),
    };

    // Escuchas que tenía la escena: "Evento -> Clase.Metodo" o "Evento -> Clase.SetActive(true|false)"
    static readonly string[] Escuchas =
    {
        "Modal -> ModalHandler.SetActive(true)",
        "Modal -> ModalHandler.UpdateOutText",
        "OnCargaScreen -> TextUpdater.SetActive(true)",
        "OffCargaScreen -> TextUpdater.SetActive(false)",
        "CargaText -> TextUpdater.ChangeText",
        "LoginSuccessful -> LoginHandler.SetActive(false)",
        "LoginSuccessful -> HomeHandler.SetActive(true)",
        "LoginSuccessful -> HomeHandler.Landing",
        "LoginSuccessful -> Desabiltiadora.VerificarCredenciales",
    };

    static readonly Dictionary<string, Component> escena = new Dictionary<string, Component>();

    public static void Main()
    {
        CrearEscena();
        Host.Run();
    }

    public static void CrearEscena()
    {
        escena.Clear();
        // Administradores, en el orden que pide su Awake
        ApiController api = Cargar<ApiController>(false);
        typeof(ApiController).GetField("useLocalAPI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(api, true);
        api.gameObject.SetActive(true);
        TextUpdater carga = Cargar<TextUpdater>(false);
        DataManager datos = Cargar<DataManager>(false);
        datos.CargaArranquePanel = carga.gameObject;
        api.DataManager = datos;
        datos.gameObject.SetActive(true);

        // Lo que siempre está en pantalla
        Cargar<ModalHandler>(false);
        LoginHandler login = Cargar<LoginHandler>(false);
        Cargar<HomeHandler>(false);
        Cargar<Desabiltiadora>(true);
        Cargar<PrinterSelector>(true);
        UIManager ui = Cargar<UIManager>(false);
        ui.LoginPanel = login.gameObject;
        ui.gameObject.SetActive(true);

        foreach (Type pantalla in Pantallas)
        {
            Cargar(pantalla, false);
        }

        HashSet<string> mostradas = new HashSet<string>(Escuchas.Where(e => e.Contains(".SetActive(true)")).Select(e => Partes(e)[1]));
        foreach (string escucha in Escuchas)
        {
            string[] p = Partes(escucha);
            Component destino = escena[p[1]];
            GameObject go = new GameObject(escucha);
            go.SetActive(false);
            if (!mostradas.Contains(p[1])) go.transform.SetParent(destino.transform);
            FieldInfo evento = escena.Values.Select(c => c.GetType().GetField(p[0])).First(f => f != null && typeof(ScriptableObject).IsAssignableFrom(f.FieldType));
            Type tipoEscucha = typeof(GameEventListener).Assembly.GetTypes().First(t => t.GetField("Event")?.FieldType == evento.FieldType);
            Component escuchador = go.AddComponent(tipoEscucha);
            tipoEscucha.GetField("Event").SetValue(escuchador, Host.Asset(evento.FieldType, p[0]));
            UnityEngine.Events.UnityEventBase respuesta = (UnityEngine.Events.UnityEventBase)Activator.CreateInstance(tipoEscucha.GetField("Response").FieldType);
            if (p[2].StartsWith("SetActive("))
                respuesta.AddPersistentListener(destino.gameObject, "SetActive", p[2] == "SetActive(true)");
            else
                respuesta.AddPersistentListener(destino, p[2]);
            tipoEscucha.GetField("Response").SetValue(escuchador, respuesta);
            go.SetActive(true);
        }
    }

    static string[] Partes(string escucha)
    {
        string[] lados = escucha.Split(new[] { " -> " }, StringSplitOptions.None);
        int punto = lados[1].IndexOf('.');
        return new[] { lados[0], lados[1].Substring(0, punto), lados[1].Substring(punto + 1) };
    }

    static T Cargar<T>(bool activo) where T : Component
    {
        return (T)Cargar(typeof(T), activo);
    }

    static Component Cargar(Type tipo, bool activo)
    {
        Component c = Host.Load(tipo, activo);
        escena[tipo.Name] = c;
        return c;
    }
}
