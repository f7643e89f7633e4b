/*
 * Restores the saved resolution choice from PlayerPrefs on start, using index 2 when none is
 * saved, and applies it in windowed mode. It saves and applies again each time the dropdown
 * changes. GetResolucionSeleccionada maps dropdown indexes to fixed sizes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Configuracion : MonoBehaviour
{
    public TMP_Dropdown resolucionDropdown;


    void Start()
    {
        Screen.fullScreen = false;
        int index = PlayerPrefs.GetInt("ResolucionIndex", 2);
        // The saved index is clamped to the dropdown's options, and it is set before the listener
        // is added, so restoring it does not write PlayerPrefs again.
        resolucionDropdown.value = Mathf.Clamp(index, 0, resolucionDropdown.options.Count - 1);
        resolucionDropdown.onValueChanged.AddListener(CambiarResolucion);
        AplicarConfiguracion();
    }

    void CambiarResolucion(int index)
    {
        PlayerPrefs.SetInt("ResolucionIndex", index);
        AplicarConfiguracion();
    }

    void AplicarConfiguracion()
    {
        Resolution seleccionada = GetResolucionSeleccionada(resolucionDropdown.value);
        Screen.SetResolution(seleccionada.width, seleccionada.height, false);

    }



    /// <summary>
    /// Any index outside 0 to 3 falls back to 1920x1080, the same as index 2.
    /// </summary>
    Resolution GetResolucionSeleccionada(int index)
    {
        switch (index)
        {
            case 0: return new Resolution { width = 1280, height = 720 };    // 16:9
            case 1: return new Resolution { width = 1366, height = 768 };    // 16:9
            case 2: return new Resolution { width = 1920, height = 1080 };    // 16:9
            case 3: return new Resolution { width = 3840, height = 2160 };    // 16:9
            default: return new Resolution { width = 1920, height = 1080 };
        }
    }
}
