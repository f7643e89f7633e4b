using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Clase para que el vendedor pueda dar hacer modificaciones menores a una lista
/// </summary>
/// 
public class VistaCarro : MonoBehaviour
{
    public TMP_InputField ComentarioLista;

    /// <summary>
    /// Metodo que para limpiar los campos relacionados a una lista
    /// </summary>
    /// <remarks>
    /// 
    /// - ComentarioLista.text
    /// </remarks>
    public void LimpiarCampo()
    {
        ComentarioLista.text = "";
    }
}
