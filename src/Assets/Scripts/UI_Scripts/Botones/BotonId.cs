/*
 * Labeled button that raises SendId with the id given through SetId when pressed; until SetId
 * runs, the id is 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class BotonId : MonoBehaviour
{
    public TMP_Text Nombre;
    private int id;
    public GameEventIntSO SendId;

    public void SetText(string _text)
    {
        Nombre.text = _text;
    }

    public void SetId(int _id)
    {
        id = _id;
    }

    public void OnButtonPressed()
    {
        SendId.Raise(id);
    }
}
