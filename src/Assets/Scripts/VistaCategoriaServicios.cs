/*
 * Manages a panel for creating and renaming service categories. On enable it fills a searchable
 * dropdown from DataManager's category list and clears the input fields. It then subscribes to
 * selection changes, which copy the chosen category's name into the rename field. Two validators
 * rebuild a shared view model and warning string from the inputs. The create and modify actions
 * then either send that model through ApiController.AltaTipoServicio, or trim the warning and
 * raise it to the modal; create sends a null Id and modify sends the selected category's Id.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using System;

public class VistaCategoriaServicios : MonoBehaviour
{
    [SerializeField] private DropdownControllerWithSearch CategoriaDropdown;
    [SerializeField] private Campo NombreModificaCategoria_field;
    [SerializeField] private Campo NombreCategoriaNueva_field;
    [SerializeField] private Campo[] Campos;
    [SerializeField] private TMP_Text OutConsultaText;
    public GameEventStringSO Modal;
    /// <summary>
    /// Built by the validators as a comma-terminated list of problems and read by the calling
    /// action right after validation returns.
    /// </summary>
    string warning;
    public GameObject ModificarCategoriaServicoPanel;
    public GameObject CrearCategoriaServicioPanel;
    /// <summary>
    /// Replaced by each validation call, so values from a previous attempt never carry into the
    /// next request.
    /// </summary>
    AltaModificarTipoServicioViewModel AltaCatServicio = new AltaModificarTipoServicioViewModel();

    void OnEnable()
    {
        // Cargar datos al activar el panel
        PopulateDropdownTipoServico();
        LimpiarFormulario();
        // Paired with the RemoveListener in OnDisable so repeated enable cycles keep a single
        // subscription.
        CategoriaDropdown.OnValueChanged.AddListener(OnCategoriaDropdownValueChanged);
    }

    void OnDisable()
    {
        // Remover el listener al desactivar para evitar múltiples suscripciones
        CategoriaDropdown.OnValueChanged.RemoveListener(OnCategoriaDropdownValueChanged);
    }

    public void LimpiarFormulario()
    {
        //Limpiar Campos
        foreach (var c in Campos)
        {
            c.LimpiarInput();
        }
    }
    private void PopulateDropdownTipoServico()
    {
        var TiposServicios = DataManager.Instance.tiposServicios;
        List<DropdownOption> options = new List<DropdownOption>();

        // A null or empty list shows the notice; SetOptions still runs afterwards with an empty
        // list, so stale options are replaced.
        if (TiposServicios == null || TiposServicios.Count <= 0)
        {
            OutConsultaText.text = "No hay Categorias disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        if (TiposServicios != null)
        {
            foreach (var t in TiposServicios)
            {
                DropdownOption o = new DropdownOption(t.TipoServicioNombre, t.Id);
                options.Add(o);
            }
        }

        CategoriaDropdown.SetOptions(options);
    }

    private void OnCategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            // Compares against the nullable id; an id with no match falls through to clearing the
            // rename field.
            TipoServicio Cat = DataManager.Instance.tiposServicios.Find(m => m.Id == selectedId);

            if (Cat != null)
            {
                NombreModificaCategoria_field.SetInput(Cat.TipoServicioNombre);
            }
            else
            {
                NombreModificaCategoria_field.SetInput("");
            }
        }
        else
        {
            NombreModificaCategoria_field.SetInput("");
        }
    }

    public void FormularioAltaCategoriaServicio()
    {
        // The dropdown is closed before the panels swap, and only the newly shown form's name
        // field is cleared.
        CategoriaDropdown.CerrarDropdown();
        NombreCategoriaNueva_field.LimpiarInput();
        ModificarCategoriaServicoPanel.SetActive(false);
        CrearCategoriaServicioPanel.SetActive(true);
    }

    public void FormularioModificarCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreModificaCategoria_field.LimpiarInput();
        CrearCategoriaServicioPanel.SetActive(false);
        ModificarCategoriaServicoPanel.SetActive(true);
    }

    public void AgregarCatServicio()
    {
        // Validation fills AltaCatServicio and warning; a failure always leaves a trailing comma,
        // so the else branch turns "Revisar los siguientes valores :  Nombre Categoria," into "...
        // Nombre Categoria." before raising it.
        if (ValidarAltaCategoriaServicio())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            // Ajusta el string para eliminar la última coma y añadir un punto
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    private bool ValidarAltaCategoriaServicio()
    {
        bool output = true;
        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string NuevaCategoria = NombreCategoriaNueva_field.GetInput();

        // A null Id marks a new category, unlike the modify path, which sets the selected id.
        AltaCatServicio.Id = null;

        // Only the exact empty string is rejected; a whitespace-only name passes.
        if (NuevaCategoria != "")
        {
            AltaCatServicio.TipoServicioNombre = NuevaCategoria;
        }
        else
        {
            warning += " Nombre Categoria,";
            output = false;
        }

        return output;
    }

    private bool ValidarModificarCategoria()
    {
        bool output = true;
        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";
        string NombreCategoria = NombreModificaCategoria_field.GetInput();

        AltaCatServicio.Id = null;

        // Both null and -1 count as no selection; the name check below still runs, so a missing
        // selection and an empty name are reported together.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar la Categoria a modificar,";
            output = false;
        }
        else
        {
            // The check above guarantees SelectedId has a value here, so the cast unwraps it.
            AltaCatServicio.Id = (int)CategoriaDropdown.SelectedId;
        }

        if (NombreCategoria != "")
        {
            AltaCatServicio.TipoServicioNombre = NombreCategoria;
        }
        else
        {
            warning += " Nombre Categoria,";
            output = false;
        }

        return output;
    }

    public void ModificarCatServicio()
    {
        if (ValidarModificarCategoria())
        {
            // Same API call as creation; the non-null Id set during validation is what
            // distinguishes a rename.
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            // Ajusta el string para eliminar la última coma y añadir un punto
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

}
