/*
 * Message modal: enabling it raises OffCargaScreen, UpdateOutText sets the shown text, and
 * pressing Return on any frame while it is active deactivates its GameObject.
 */
using TMPro;
using UnityEngine;

public class ModalHandler : MonoBehaviour {

    public GameEventSO OffCargaScreen;

    /*** Componentes ***/
    [SerializeField]
    private TMP_Text OutText;


    private void OnEnable() {
    OffCargaScreen.Raise();

        Debug.Log("Modal Activada");
    }

    public void UpdateOutText(string mesanje) {
        this.OutText.text = mesanje;
    }

   

    // Update is called once per frame
    void Update() {

        if (Input.GetKeyDown(KeyCode.Return))
        {    
             gameObject.SetActive(false);
        }
        

    }
}
