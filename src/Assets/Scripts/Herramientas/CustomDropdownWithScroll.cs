using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ExcelDataReader;  // Asegúrate de tener esta DLL
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomDropdownWithScroll : MonoBehaviour
{
    public TMP_InputField inputField;  // Campo de entrada
    public ScrollRect scrollRect;      // El ScrollRect que contiene los resultados
    public RectTransform content;      // El Content del ScrollRect
    public Button itemTemplate;        // El prefab o template del ítem a listar

    public List<string> allNames;  // Lista de todos los nombres
    private List<string> filteredNames = new List<string>(); // Lista de nombres filtrados

    private string excelFilePath = "Assets/Data/DataSet.xlsx";  // Ruta por defecto del archivo Excel
    public string columnName = "Comuna";  // Nombre de la columna a cargar

    // Método que se llama cuando se activa el input
    void OnEnable()
    {
        // Cargar el archivo Excel en este punto
        LoadExcelData();
        // Loading happens before listeners are added, so the first keystroke already filters the
        // loaded names.
        CerrarDropdown();
        // Suscribirse al evento de cambio de texto del InputField
        inputField.onValueChanged.AddListener(OnInputFieldChanged);

        // Listeners are added here and removed in OnDisable, so repeated enables don't stack
        // duplicate handlers.
        inputField.onSelect.AddListener(OnInputFieldSelected);
    }

    // Método que se llama cuando se desactiva el input
    void OnDisable()
    {
        CerrarDropdown();
        // Desuscribirse del evento para evitar errores
        inputField.onValueChanged.RemoveListener(OnInputFieldChanged);

        inputField.onSelect.RemoveListener(OnInputFieldSelected);
    }

    // Método para cerrar el dropdown con el HARDCODE
    public void CerrarDropdown()
    {
        scrollRect.gameObject.SetActive(false);
    }

    // Método que se llama cuando el texto del input cambia
    private void OnInputFieldChanged(string inputText)
    {
        // Filtrar la lista y ordenarla por prioridad y luego por longitud
        filteredNames = allNames
            .Where(name => name.ToLower().Contains(inputText.ToLower()))   // Filtra por coincidencias
            .OrderByDescending(name => name.ToLower().StartsWith(inputText.ToLower()))  // Prioriza las que empiezan con el texto
            .ThenBy(name => name.Length)  // Luego ordena por longitud (más corta primero)
            .ToList();

        UpdateDropdownList();  // Actualizar la lista visual
    }

    // Metodo que se llama cuando se tappea el Input
    private void OnInputFieldSelected(string _string)
    {
        // Selecting the field shows every name unfiltered, as a copy of the list.
        filteredNames = allNames
            .ToList();
        UpdateDropdownList();
    }

    // Actualizar la lista visual de ítems
    private void UpdateDropdownList()
    {
        // Limpiar la lista existente (destruir todos los botones)
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        // Si no hay resultados, no mostrar nada
        if (filteredNames.Count == 0)
        {
            scrollRect.gameObject.SetActive(false);  // Oculta el ScrollRect si no hay resultados
            return;
        }

        // Si hay resultados, activa el ScrollRect y actualiza los resultados
        scrollRect.gameObject.SetActive(true);

        // Crear un botón por cada nombre filtrado
        foreach (var name in filteredNames)
        {
            Button itemButton = Instantiate(itemTemplate, content);
            itemButton.GetComponentInChildren<TMP_Text>().text = name;
            // The foreach variable is fresh on each iteration, so each button captures its own
            // name.
            itemButton.onClick.AddListener(() => OnItemClicked(name));
            itemButton.gameObject.SetActive(true);
        }

        // Actualizar el layout de la lista
        Canvas.ForceUpdateCanvases();
        // Sets the height to rows times template height, for example 12 items × 30 = 360, so the
        // ScrollRect can scroll the whole list.
        content.sizeDelta = new Vector2(content.sizeDelta.x, filteredNames.Count * itemTemplate.GetComponent<RectTransform>().sizeDelta.y);
        scrollRect.verticalNormalizedPosition = 1f;  // Asegura que el scroll esté arriba
    }

    // Método que se ejecuta cuando se selecciona un ítem
    private void OnItemClicked(string name)
    {
        // Setting text fires onValueChanged, which refilters and reactivates the list. Hiding it
        // afterwards is what leaves it closed.
        inputField.text = name;  // Colocar el texto seleccionado en el input
        scrollRect.gameObject.SetActive(false);  // Ocultar la lista de resultados
    }

    // Método para cargar el archivo Excel y leer los datos
    private void LoadExcelData()
    {
        // Verificar si el archivo Excel existe (en la build se busca en StreamingAssets)
        string path = File.Exists(excelFilePath) ? excelFilePath : Path.Combine(Application.streamingAssetsPath, Path.GetFileName(excelFilePath));
        if (!File.Exists(path))
        {
            Debug.LogError($"El archivo Excel no se encuentra en la ruta especificada: {path}");
            return;
        }

        using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
        {
            var reader = ExcelReaderFactory.CreateReader(stream);

            // Configurar para que lea los encabezados de la fila 1 automáticamente
            var result = reader.AsDataSet(new ExcelDataSetConfiguration()
            {
                ConfigureDataTable = (_) => new ExcelDataTableConfiguration()
                {
                    UseHeaderRow = true  // Usa la primera fila como encabezados
                }
            });

            var table = result.Tables[0];  // Primera hoja

            // Verificar si la columna especificada existe
            int columnIndex = -1;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                // The match is case-insensitive and the first one wins.
                if (table.Columns[i].ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    columnIndex = i;
                    break;
                }
            }

            if (columnIndex == -1)
            {
                Debug.LogError($"La columna '{columnName}' no se encontró en el archivo Excel.");
                // Returning before Clear leaves allNames with whatever it held before.
                return;
            }

            // Leer los datos de la columna especificada y agregarlos a la lista
            allNames.Clear(); // Limpiar la lista antes de agregar nuevos elementos
            foreach (DataRow row in table.Rows)
            {
                // Empty cells turn into empty strings and are skipped below. Duplicates are kept.
                string value = row[columnIndex].ToString();
                if (!string.IsNullOrWhiteSpace(value)) // Evitar valores vacíos o nulos
                {
                    allNames.Add(value);
                }
            }
        }
    }
}
