/*
 * Row for one plaza that shows its number, id and name, and whose ModificarPlaza raises an int
 * event carrying the id given to SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaPlaza : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdPlaza;
    public TMP_Text Nombre;
    [SerializeField] public Image Background;
    [SerializeField] private GameEventIntSO modificarPlaza;
    private int id;

    public void SetId(int _id)
    {
        id = _id;
    }

    public void ModificarPlaza()
    {
        modificarPlaza.Raise(id);
    }

}
