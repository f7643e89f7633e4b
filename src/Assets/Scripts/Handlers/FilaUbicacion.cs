/*
 * Row showing a stock location's code, plaza, branch and name; SetId only stores the id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaUbicacion : MonoBehaviour
{
    public TMP_Text Numero, Codigo, Plaza, Sucursal, NombreUbicacion;
    [SerializeField] public Image Background;
    private int idStock;

    public void SetId(int _id)
    {
        idStock = _id;
    }
}
