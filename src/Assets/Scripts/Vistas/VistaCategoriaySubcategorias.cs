/*
 * Drives the add and modify forms for categories and subcategories. Four searchable dropdowns are
 * filled from DataManager.Instance.categorias. Listeners attached in OnEnable copy the chosen
 * item's name into its edit field, and choosing a category rebuilds the subcategory dropdown from
 * that category's list. Each submit method first runs its Validar method, which builds a fresh
 * view model from the fields and dropdowns and collects warnings in the shared warning field. On
 * success the model goes to ApiController; otherwise the warnings are shown through the Modal
 * event.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VistaCategoriaySubcategorias : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    [Header("Campos")][Space]
    [SerializeField] Campo NombreCategoriaIngresado;
    [SerializeField] Campo NombreCategoriaModificado;
    [SerializeField] Campo NombreSubcategoriaIngresado;
    [SerializeField] Campo NombreSubcategoriaModificada;
    /// <summary>
    /// LimpiarFormulario clears every Campo in this array. The four named fields above are cleared
    /// only if they are also listed here.
    /// </summary>
    [SerializeField] Campo[] Campos;
    [Header("Dropdown")][Space]
    [SerializeField] private DropdownControllerWithSearch CategoriasDropdown;
    [SerializeField] private DropdownControllerWithSearch CategoriaAModificarDropdown;
    [SerializeField] private DropdownControllerWithSearch CategoriaAModificarSubcategoriaDropdown;
    [SerializeField] private DropdownControllerWithSearch SubcategoriaAModificarDropdown;

    public GameEventStringSO Modal;
    Categoria CategoriaSeleccionada = new Categoria();
    /// <summary>
    /// CategoriaIngresada and SubcategoriaIngresada are replaced by each Validar call and then sent
    /// by the matching submit method, so validation must run before the send.
    /// </summary>
    AltaOModificacionCategoriaViewModel CategoriaIngresada = new AltaOModificacionCategoriaViewModel();
    AltaOModificacionSubcategoriaViewModel SubcategoriaIngresada = new AltaOModificacionSubcategoriaViewModel(); 
    /// <summary>
    /// Each validator resets this and appends messages that each end in a comma, with no space
    /// between them. The submit methods later swap the last comma for a period.
    /// </summary>
    string warning;
    public GameObject PanelAgregarCategoriaYSubcategoria;
    public GameObject PanelModificarCategoriaYSubcategoria;
    /// <summary>
    /// The two panels are always toggled as a pair, so only one form is visible at a time.
    /// </summary>
    public void FormularioAgregarCategoriaYSubcategoria()
    {
        Titulo.text = "Agregar Categoria y Subcategoria";
        PanelModificarCategoriaYSubcategoria.SetActive(false);
        PanelAgregarCategoriaYSubcategoria.SetActive(true);

    }
    public void FormularioModificarCategoriaYSubcategoria()
    {
        Titulo.text = "Modificar Categoria y Subcategoria";
        PanelModificarCategoriaYSubcategoria.SetActive(true);
        PanelAgregarCategoriaYSubcategoria.SetActive(false);
    }
    /// <summary>
    /// Listeners are added here and removed in OnDisable, so enabling the object again does not
    /// attach duplicate handlers. The dropdowns are reloaded on each enable so they reflect the
    /// current category list.
    /// </summary>
    private void OnEnable()
    {
        CategoriaAModificarDropdown.OnValueChanged.AddListener(OnModificarCategoriaDropdownValueChanged);
        CategoriaAModificarSubcategoriaDropdown.OnValueChanged.AddListener(OnModificarCategoriaConSubcategoriasDropdownValueChanged);
        SubcategoriaAModificarDropdown.OnValueChanged.AddListener(OnModificarSubcategoriaDropdownValueChanged);
        RecargarDropdowns();
    }

    private void OnDisable()
    {
        CategoriaAModificarDropdown.OnValueChanged.RemoveListener(OnModificarCategoriaDropdownValueChanged);
        CategoriaAModificarSubcategoriaDropdown.OnValueChanged.RemoveListener(OnModificarCategoriaConSubcategoriasDropdownValueChanged);
        SubcategoriaAModificarDropdown.OnValueChanged.RemoveListener(OnModificarSubcategoriaDropdownValueChanged);
    }

    /// <summary>
    /// Only the three category dropdowns are filled here. The subcategory dropdown is filled when a
    /// category is picked in CategoriaAModificarSubcategoriaDropdown.
    /// </summary>
    public void RecargarDropdowns()
    {
        PopulateDropdownCategoria();
        PopulateDropdownModificarCategoria();
        PopulateDropdownCategoriasConSubcategorias();
    }
    /// <summary>
    /// A null selection and an id with no matching category both end with an empty name field.
    /// </summary>
    void OnModificarCategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null) { 
            Categoria categoria = DataManager.Instance.categorias.Find(m => m.Id == selectedId);
            if (categoria != null)
            {
                NombreCategoriaModificado.SetInput(categoria.Nombre);
                return;
            }
            NombreCategoriaModificado.SetInput(""); 
        }
        else
        {
            NombreCategoriaModificado.SetInput("");
        }
    }
    /// <summary>
    /// The passed id is not used. PopulateDropdownModificarSubcategoria reads the dropdown's
    /// SelectedId itself.
    /// </summary>
    void OnModificarCategoriaConSubcategoriasDropdownValueChanged(int? selectedId)
    {
        PopulateDropdownModificarSubcategoria();
    }
    /// <summary>
    /// The subcategory is found in two steps. First the parent category is taken from
    /// CategoriaAModificarSubcategoriaDropdown's current selection, then the subcategory is
    /// searched by the new id inside that category's Subcategorias list.
    /// </summary>
    void OnModificarSubcategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            var subcategoria = DataManager.Instance.categorias.Find(p=> p.Id == CategoriaAModificarSubcategoriaDropdown.SelectedId).Subcategorias.Find(c => c.Id == selectedId);
            if (subcategoria != null)
            {
                NombreSubcategoriaModificada.SetInput(subcategoria.Nombre);
                return;
            }
            NombreSubcategoriaModificada.SetInput("");
        }
        else
        {
            NombreSubcategoriaModificada.SetInput("");
        }
    }
    /// <summary>
    /// Builds one option per category, in DataManager order, with the name as the label and the Id
    /// as the value. The two methods below repeat this for their own dropdowns.
    /// </summary>
    public void PopulateDropdownCategoria()
    {
        // Convert the list of categories to dropdown options
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (var categoria in DataManager.Instance.categorias)
        {
            DropdownOption op = new DropdownOption(categoria.Nombre, categoria.Id);

            options.Add(op);
        }
        // Set the options in the dropdown
        CategoriasDropdown.SetOptions(options);
    }
    public void PopulateDropdownModificarCategoria()
    {
        // Convert the list of categories to dropdown options
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (var categoria in DataManager.Instance.categorias)
        {
            DropdownOption op = new DropdownOption(categoria.Nombre, categoria.Id);

            options.Add(op);
        }
        // Set the options in the dropdown
        CategoriaAModificarDropdown.SetOptions(options);
    }
    public void PopulateDropdownCategoriasConSubcategorias()
    {
        // Convert the list of categories to dropdown options
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (var categoria in DataManager.Instance.categorias)
        {
            DropdownOption op = new DropdownOption(categoria.Nombre, categoria.Id);

            options.Add(op);
        }
        // Set the options in the dropdown
        CategoriaAModificarSubcategoriaDropdown.SetOptions(options);
    }
    /// <summary>
    /// If no category is selected or the id matches none, the option list stays empty and the
    /// subcategory dropdown is cleared.
    /// </summary>
    public void PopulateDropdownModificarSubcategoria()
    {
        // Convert the list of subcategories to dropdown options
        List<DropdownOption> options = new List<DropdownOption>();
        var categoriaConSubcategorias = DataManager.Instance.categorias.Find(p => p.Id == CategoriaAModificarSubcategoriaDropdown.SelectedId);
        if (categoriaConSubcategorias != null)
        foreach (var subcategoria in categoriaConSubcategorias.Subcategorias)
        {
            DropdownOption op = new DropdownOption(subcategoria.Nombre, subcategoria.Id);

            options.Add(op);
        }
        // Set the options in the dropdown
        SubcategoriaAModificarDropdown.SetOptions(options);
    }

    public void LimpiarFormulario()
    {
        foreach (var item in Campos)
        {
            item.LimpiarInput();
        }
    }

    /// <summary>
    /// All three checks run even after one fails, so every problem is reported at once. For
    /// example, an empty name with no subcategory and no category selected gives "Debe ingresar un
    /// nombre para la nueva subcategoría,Debe seleccionar una subcategoría,Debe seleccionar una
    /// categoría,".
    /// </summary>
    public bool ValidarModificarSubcategoria()
    {
        bool isValid = true;
        warning = "";
        SubcategoriaIngresada = new AltaOModificacionSubcategoriaViewModel();

        // Obtener el nombre ingresado
        string nombreIngresado = NombreSubcategoriaModificada.GetInput();
        // Only an exactly empty string is rejected, so a name made only of spaces passes.
        if (nombreIngresado != "")
        {    
            SubcategoriaIngresada.Nombre = nombreIngresado;

        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva subcategoría,";
            isValid = false;
        }
        // Both -1 and null count as no selection. The cast to int runs only after both are ruled
        // out.
        if (SubcategoriaAModificarDropdown.SelectedId != -1 && SubcategoriaAModificarDropdown.SelectedId != null)
            SubcategoriaIngresada.Id = (int)SubcategoriaAModificarDropdown.SelectedId;
        else
        {
            warning += "Debe seleccionar una subcategoría,";
            isValid = false;
        }
        if (CategoriaAModificarSubcategoriaDropdown.SelectedId != -1 && CategoriaAModificarSubcategoriaDropdown.SelectedId != null)
            SubcategoriaIngresada.IdCategoria = (int)CategoriaAModificarSubcategoriaDropdown.SelectedId;
        else
        {
            warning += "Debe seleccionar una categoría,";
            isValid = false;
        }

        return isValid;
    }
    /// <summary>
    /// Needs a non-empty name and a selected category. The category's Id marks which record is
    /// modified.
    /// </summary>
    public bool ValidarModificarCategoria()
    {
        bool isValid = true;
        warning = "";
        CategoriaIngresada = new AltaOModificacionCategoriaViewModel();
        // Obtener el nombre ingresado
        string nombreIngresado = NombreCategoriaModificado.GetInput();
        if (nombreIngresado != "")
        {
            CategoriaIngresada.Nombre = nombreIngresado;

        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva categoría,";
            isValid = false;
        }

        if (CategoriaAModificarDropdown.SelectedId != -1 && CategoriaAModificarDropdown.SelectedId!=null )
            CategoriaIngresada.Id = (int)CategoriaAModificarDropdown.SelectedId;
        else
        {
            warning += "Debe seleccionar una categoría,";
            isValid = false;
        }

        return isValid;
    }
    /// <summary>
    /// Id is set to null here, while the modify path fills it. This is what tells the two requests
    /// apart, since both go through AltaOModificarCategoria.
    /// </summary>
    public bool ValidarAltaCategoria()
    {
        bool isValid = true;
        warning = "";
        CategoriaIngresada = new AltaOModificacionCategoriaViewModel();
        CategoriaIngresada.Id = null;
        // Obtener el nombre ingresado
        string nombreIngresado = NombreCategoriaIngresado.GetInput();
        if (nombreIngresado != "")
        {
            CategoriaIngresada.Nombre = nombreIngresado;
        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva categoría,";
            isValid = false;
        }

        return isValid;
    }
    /// <summary>
    /// The category is checked before the name, so its warning comes first. Id keeps its default
    /// because a new subcategory has none yet.
    /// </summary>
    public bool ValidarAltaSubcategoria()
    {
        bool isValid = true;
        warning = "";
        SubcategoriaIngresada = new AltaOModificacionSubcategoriaViewModel();
        // Obtener el nombre ingresado
        string nombreIngresado = NombreSubcategoriaIngresado.GetInput();
        if (CategoriasDropdown.SelectedId != -1 && CategoriasDropdown.SelectedId != null)
            SubcategoriaIngresada.IdCategoria = (int)CategoriasDropdown.SelectedId;
        else
        {
            warning += "Debe seleccionar una categoría,";
            isValid = false;
        }
        
        if (nombreIngresado != "")
        {
            SubcategoriaIngresada.Nombre = nombreIngresado;
        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva subcategoría,";
            isValid = false;
        }

        return isValid;
    }
    /// <summary>
    /// Every failing check appends a message, so warning is never empty when this branch runs.
    /// </summary>
    public void ModificarNombreCategoria()
    {
        if (ValidarModificarCategoria())
        {
            ApiController.Instance.AltaOModificarCategoria(CategoriaIngresada);
        }
        else
        {
            // Drops the trailing comma and adds a period. For example, "Debe seleccionar una
            // categoría," becomes "Debe seleccionar una categoría.".
            warning = warning.Substring(0,warning.Length-1)+".";
            Modal.Raise(warning);
        }
    }
    public void AgregarCategoria()
    {
        if (ValidarAltaCategoria())
        {
            ApiController.Instance.AltaOModificarCategoria(CategoriaIngresada);
        }
        else
        {
            // The same comma-to-period step as in ModificarNombreCategoria, applied to the
            // add-category warnings.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    public void AgregarSubcategoria()
    {
        if (ValidarAltaSubcategoria())
        {
            ApiController.Instance.AltaOModificarSubcategoria(SubcategoriaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    public void ModificarSubcategoria()
    {
        if (ValidarModificarSubcategoria())
        {
            ApiController.Instance.AltaOModificarSubcategoria(SubcategoriaIngresada);
        }
        else
        {
            warning = warning.Substring(0,warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
