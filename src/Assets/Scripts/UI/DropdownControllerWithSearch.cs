using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DropdownControllerWithSearch : MonoBehaviour
{
    [SerializeField] TMP_InputField inputField; // Campo editable del dropdown
    [SerializeField] ScrollRect scrollRect;    // Lista desplegable (ScrollRect)
    [SerializeField] RectTransform content;    // El contenedor de la lista desplegable
    [SerializeField] Button itemTemplate;      // Botón base para las opciones del desplegable
    public List<DropdownOption> _options = new List<DropdownOption>();
    List<string>   filteredNames = new List<string>();// Lista filtrada según el texto
    public UnityEngine.Events.UnityEvent<int?> OnValueChanged; // Evento que se ejecuta al seleccionar un valor
    public int? SelectedId { get; private set; } // Propiedad para saber el ID seleccionado
    bool isSystemInput;

    void OnEnable()
    {
        inputField.onValueChanged.AddListener(OnInputFieldChanged);
        inputField.onSelect.AddListener(OnInputFieldSelected);
        CerrarDropdown();
    }

    void OnDisable()
    {
        CerrarDropdown();
        inputField.onValueChanged.RemoveListener(OnInputFieldChanged);
        inputField.onSelect.RemoveListener(OnInputFieldSelected);
    }

    public void CerrarDropdown()
    {
        scrollRect.gameObject.SetActive(false);
    }

    public void InitializeWithNoOptions()
    {
        // The placeholder uses Id -1, which SelectById treats as no selection.
        _options = new List<DropdownOption>{new DropdownOption("Sin Opciones", -1)};
        filteredNames.Clear();
        UpdateDropdownList();
    }

    public void SetOptions(List<DropdownOption> options)
    {
        _options = new List<DropdownOption>(options);
        // With no names, the list is emptied and hidden until the next input or focus.
        filteredNames.Clear();
        UpdateDropdownList();
    }

    // Filtro para el siguiente input
    void OnInputFieldChanged(string inputText)
    {
        if(!isSystemInput)
        {
            // Matches that start with the typed text come first, then shorter texts. For "ca",
            // "Casa" comes before "Barca". Empty input matches every option.
            filteredNames = _options.Where(option => option.Text.ToLower().Contains(inputText.ToLower()))
                          .OrderByDescending(option => option.Text.ToLower().StartsWith(inputText.ToLower()))
                          .ThenBy(option => option.Text.Length)
                          .Select(option => option.Text)
                          .ToList();

            UpdateDropdownList();
        }
    }

    void OnInputFieldSelected(string a)
    {
        // On focus, all options are shown unfiltered and in their given order.
        filteredNames = _options.Select(option => option.Text).ToList();
        UpdateDropdownList();
    }

    // Actualiza la lista desplegable
    void UpdateDropdownList()
    {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }

            if (filteredNames.Count == 0) // Si no hay resultados, deshabilita la lista desplegable
            {
                scrollRect.gameObject.SetActive(false);
                return;
            }

            scrollRect.gameObject.SetActive(true);

            // Instanciamos botones para cada opción filtrada
            foreach (var name in filteredNames)
            {
                // Buttons are matched by text, so options sharing a text all get the first one's
                // Id.
                DropdownOption option = _options.FirstOrDefault(opt => opt.Text == name); // Encontramos el ID correspondiente

                if (option != null)
                {
                    Button newButton = Instantiate(itemTemplate, content); // Instancia un nuevo botón
                    newButton.GetComponentInChildren<TMP_Text>().text = option.Text; // Asigna el texto
                    newButton.onClick.AddListener(() => OnItemClicked(option.Id)); // Agrega el ID como argumento al clic
                    // Clones keep the template's active state, so each one is switched on here.
                    newButton.gameObject.SetActive(true); // Habilita el botón
                }
            }

            // Ajustar el tamaño del Content basado en el número de elementos
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            // The height is the row count times the template height, so 5 rows of 30 px give 150.
            content.sizeDelta = new Vector2(content.sizeDelta.x, filteredNames.Count * itemTemplate.GetComponent<RectTransform>().sizeDelta.y);
            scrollRect.verticalNormalizedPosition = 1; // Mostrar parte superior de la lista
    }

    // Función que se ejecuta al seleccionar un elemento
    void OnItemClicked(int id)
    {
        DropdownOption option = _options.FirstOrDefault(opt => opt.Id == id);
        if (option != null)
        {
            inputField.text = option.Text;
            SelectedId = id;
            OnValueChanged?.Invoke(SelectedId); // Invoca el evento con el ID como parámetro
        }
        // This must come after setting the text: that change runs the filter and reopens the list,
        // and this hides it again.
        scrollRect.gameObject.SetActive(false); // Deshabilita la lista desplegable
    }

    public void SelectById(int? id)
    {
        // Returns without touching the text or SelectedId.
        if (_options == null || !_options.Any())
        {
            Debug.LogWarning("La lista de opciones es nula o está vacía.");
            return;
        }

        // Setting inputField.text raises onValueChanged, so this flag keeps the filter from
        // running and reopening the list while the text is set from code.
        isSystemInput = true;

        // Limpiar el texto si el ID es null o -1
        if (!id.HasValue || id == -1)
        {
            inputField.text = string.Empty; // Limpiar el texto del InputField
            SelectedId = null; // Restablece el ID seleccionado
        }
        else
        {
            // Encontrar la opción correspondiente al id proporcionado
            DropdownOption option = _options.FirstOrDefault(opt => opt.Id == id);

            if (option != null)
            {
                inputField.text = option.Text; // Asignar el texto de la opción
                SelectedId = id; // Actualizar el ID seleccionado
            }
            else
            {
                inputField.text = string.Empty; // Limpia el texto en caso de que no se encuentre la opción
                SelectedId = null;
            }
        }

        isSystemInput = false;
        CerrarDropdown();
    }
}
