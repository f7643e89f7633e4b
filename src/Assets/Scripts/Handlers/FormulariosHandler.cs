/*
 * Manages forms held as children of this object. BringToFront moves one to the last sibling place,
 * and CerrarFormulario hides a form, then hides this container too when no other child stays
 * active.
 */
using UnityEngine;

public class FormulariosHandler : MonoBehaviour
{
    public void BringToFront(GameObject objectToMove)
    {
        if (objectToMove != null)
        {
            // In uGUI the last sibling is drawn on top of the others.
            objectToMove.transform.SetAsLastSibling();
        }
    }

    public void CerrarFormulario(GameObject formularioToClose)
    {
        if (formularioToClose == null) return;
        formularioToClose.SetActive(false);

        // Verificar si TODOS los hijos están desactivados
        bool hayFormularioActivo = false;
        foreach (Transform child in transform)
        {
            // The closed form is skipped explicitly; only each child's own active flag is checked.
            if (child.gameObject != formularioToClose && child.gameObject.activeSelf)
            {
                hayFormularioActivo = true;
                break;
            }
        }

        if (!hayFormularioActivo)
        {
            gameObject.SetActive(false);
        }
    }
}
