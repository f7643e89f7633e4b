/*
 * Adds a text row under ColumnTransform by cloning the Text prefab and setting its TMP_Text to the
 * given string.
 */
using TMPro;
using UnityEngine;

public class Columna : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    public GameObject Text;


    public Transform ColumnTransform;

    public void AddField(string text)
    {
        GameObject g = Instantiate(Text, ColumnTransform);
        g.GetComponent<TMP_Text>().text = text;
    }
}
