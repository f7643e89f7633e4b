/*
 * Shows a message with confirm and cancel buttons. ShowModal stores the two callbacks, and a
 * button press runs the matching callback if there is one, then hides the panel and clears both
 * callbacks so neither can run again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationModal : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private GameObject modalPanel;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;

    private System.Action onConfirm;
    private System.Action onCancel;

    private void Start()
    {
        modalPanel.SetActive(false);
        confirmButton.onClick.AddListener(HandleConfirm);
        cancelButton.onClick.AddListener(HandleCancel);
    }

    public void ShowModal(string message, System.Action confirmAction, System.Action cancelAction = null)
    {
        messageText.text = message;
        onConfirm = confirmAction;
        onCancel = cancelAction;
        modalPanel.SetActive(true);
    }

    private void HandleConfirm()
    {
        // The callback runs before CloseModal, so if it calls ShowModal again, the new callbacks
        // are cleared and the panel is hidden right away.
        onConfirm?.Invoke();
        CloseModal();
    }

    private void HandleCancel()
    {
        onCancel?.Invoke();
        CloseModal();
    }

    private void CloseModal()
    {
        modalPanel.SetActive(false);
        onConfirm = null;
        onCancel = null;
    }
}
