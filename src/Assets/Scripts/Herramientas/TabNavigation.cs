using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TabNavigation : MonoBehaviour
{
    [SerializeField] private TMP_InputField[] inputFields;

    private void Start()
    {
        // Si no se han asignado los InputFields en el Inspector, los busca automáticamente
        if (inputFields == null || inputFields.Length == 0)
        {
            inputFields = GetComponentsInChildren<TMP_InputField>();
        }
    }

    private void Update()
    {
        // Si se presiona la tecla Tab
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            NavigateToNextField(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        }
    }

    private void NavigateToNextField(bool isShiftPressed)
    {
        // Obtiene el objeto actualmente seleccionado
        GameObject currentSelectedObject = EventSystem.current.currentSelectedGameObject;

        // Verifica si el objeto tiene un componente TMP_InputField
        if (currentSelectedObject != null && currentSelectedObject.GetComponent<TMP_InputField>() != null)
        {
            TMP_InputField currentInputField = currentSelectedObject.GetComponent<TMP_InputField>();
            int index = System.Array.IndexOf(inputFields, currentInputField);

            if (index != -1)
            {
                // Calcula el índice del siguiente campo en función de si se presiona Shift o Tab
                int nextIndex = isShiftPressed ? index - 1 : index + 1;

                // Circular el índice para que vuelva al principio o al final cuando corresponda
                if (nextIndex < 0)
                {
                    nextIndex = inputFields.Length - 1;  // Vuelve al final de la lista si estamos al principio
                }
                else if (nextIndex >= inputFields.Length)
                {
                    nextIndex = 0;  // Vuelve al inicio de la lista si estamos al final
                }

                // Selecciona el siguiente o anterior TMP_InputField
                EventSystem.current.SetSelectedGameObject(inputFields[nextIndex].gameObject);
                inputFields[nextIndex].ActivateInputField();  // Opcional: Activa el campo de texto
            }
        }
    }

    // Nuevo método para agregar un InputField
    public void AgregarInputField(TMP_InputField inputField)
    {
        if (inputField != null && System.Array.IndexOf(inputFields, inputField) == -1)
        {
            TMP_InputField[] nuevos = new TMP_InputField[inputFields.Length + 1];
            inputFields.CopyTo(nuevos, 0);
            nuevos[inputFields.Length] = inputField;
            inputFields = nuevos;
        }
    }

    // Nuevo método para quitar un InputField
    public void QuitarInputField(TMP_InputField inputField)
    {
        if (inputField != null && System.Array.IndexOf(inputFields, inputField) != -1)
        {
            TMP_InputField[] nuevos = new TMP_InputField[inputFields.Length - 1];
            int index = 0;
            foreach (TMP_InputField campo in inputFields)
            {
                if (campo != inputField)
                {
                    nuevos[index++] = campo;
                }
            }
            inputFields = nuevos;
        }
    }

    // Agregar múltiples InputFields
    public void AgregarInputFields(TMP_InputField[] nuevosInputFields)
    {
        foreach (TMP_InputField campo in nuevosInputFields)
        {
            AgregarInputField(campo);
        }
    }

    // Quitar múltiples InputFields
    public void QuitarInputFields(TMP_InputField[] inputFieldsAQuitar)
    {
        foreach (TMP_InputField campo in inputFieldsAQuitar)
        {
            QuitarInputField(campo);
        }
    }
}
