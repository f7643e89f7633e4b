using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class DropdownOption
{
    public string Text;
    public int Id;

    public DropdownOption(string text, int id)
    {
        Text = text;
        Id = id;
    }
}

public class DropdownController : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown _dropdown;

    private List<DropdownOption> _options;
    
    public UnityEvent<int?> OnValueChanged;
    public int? SelectedId { get; set; } = null;

    private const string EmptyOptionText = " Seleccione"; // Texto por defecto si no hay opciones
    private const string NoOptionsText = "Sin Opciones";
    private const int EmptyOptionId = -1; // Sin selección

    private void Awake()
    {
        if (_dropdown == null)
        {
            _dropdown = GetComponent<TMP_Dropdown>();
        }

        _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
    }

    public void InitializeWithNoOptions()
    {
        _options = new List<DropdownOption>();

        // Añadir el valor "Sin Opciones"
        _options.Add(new DropdownOption(NoOptionsText, EmptyOptionId));

        _dropdown.ClearOptions();
        var optionsList = new TMP_Dropdown.OptionDataList();

        foreach (var option in _options)
        {
            optionsList.options.Add(new TMP_Dropdown.OptionData(option.Text));
        }

        _dropdown.options = optionsList.options;
        _dropdown.RefreshShownValue();

        // Seleccionar por defecto el valor "Sin Opciones" (indice 0)
        SelectedId = null;
        _dropdown.value = 0;
    }

    public void SetOptions(List<DropdownOption> options)
    {
        _options = new List<DropdownOption>();

        // Añadir el valor por defecto " Seleccione"
        _options.Add(new DropdownOption(EmptyOptionText, EmptyOptionId));

        // Añadir las opciones recibidas
        _options.AddRange(options);

        _dropdown.ClearOptions();
        var optionsList = new TMP_Dropdown.OptionDataList();

        foreach (var option in _options)
        {
            optionsList.options.Add(new TMP_Dropdown.OptionData(option.Text));
        }

        _dropdown.options = optionsList.options;
        _dropdown.RefreshShownValue();

        // Seleccionar por defecto el valor " Seleccione" (indice 0)
        SelectedId = null;
        _dropdown.value = 0;
    }

    private void OnDropdownValueChanged(int index)
    {
        // Comprobar si la selección es " Seleccione" (índice 0 con texto específico)
        if (_options[index].Id == EmptyOptionId)
        {
            SelectedId = null;
        }
        else
        {
            SelectedId = _options[index].Id;
        }

        OnValueChanged?.Invoke(SelectedId);
    }

    public void SelectById(int? id)
    {
        if (id == null)
        {
            // Si el ID es nulo, selecciona " Seleccione"
            _dropdown.value = 0;
            SelectedId = null;
            return;
        }

        int index = _options.FindIndex(option => option.Id == id);

        if (index >= 0)
        {
            _dropdown.value = index;
            _dropdown.RefreshShownValue();
            SelectedId = id;
        }
        else
        {
            // Si el ID no existe, selecciona " Seleccione"
            _dropdown.value = 0;
            SelectedId = null;
        }
    }

    // Permite activar o desactivar la interacción con el Dropdown
    public void SetInteractable(bool state)
    {
        _dropdown.interactable = state;
    }
}
