using UnityEngine;

public class UIManager : MonoBehaviour
{
    [Header("Ventanas")]
    [Space]

    [SerializeField] GameObject[] Ventanas;
    public GameObject LoginPanel;

    void OnEnable()
    {
        CerrarVentanas();
    }

    public void CerrarVentanas()
    {
        foreach (GameObject ventana in Ventanas)
        {
            ventana.SetActive(false);
        }
    }

    void Start()
    {
        LoginPanel.SetActive(true);
    }

    public void BringToFront(GameObject objectToMove)
    {
        // Check if the object is not null
        if (objectToMove != null)
        {
            // Set the sibling index of the object to the last to bring it to the front
            objectToMove.transform.SetAsLastSibling();
        }
    }

    public void CerrarAplicacion()
    {
        Application.Quit();
    }
}
