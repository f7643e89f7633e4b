/*
 * Holds a loading-screen event and two row colors; its Start and Update bodies are empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarroHandler : MonoBehaviour
{    
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;
    private void Start()
    {
        
    }
    void Update()
    {

    }
}
