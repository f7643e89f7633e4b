/*
 * Holds TMP_Text labels and a background Image; ModificarServicio hands the id stored by SetId to
 * a GameEventIntSO's Raise, passing 0 if SetId was never called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaServicio : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdServicio;
    public TMP_Text Categoria;
    public TMP_Text Nombre;
    public TMP_Text HH;
    public TMP_Text Descripcion;
    public TMP_Text Precio;

    [SerializeField] public Image Background;

    [SerializeField] GameEventIntSO modificarServicio;

    private int id;

    public void SetId(int _id)
    {
        this.id = _id;
    }

    public void ModificarServicio()
    {
        modificarServicio.Raise(this.id);
    }
}
