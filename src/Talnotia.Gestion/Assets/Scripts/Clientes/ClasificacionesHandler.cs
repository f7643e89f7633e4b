/*
 * Builds two UI lists from the data cached in DataManager whenever the object is enabled: one text
 * row per brand, and one panel per category with a text row for each of its subcategories. The
 * Recargar methods raise the loading-screen event and ask ApiController to fetch brands, measures
 * or categories again, but they do not rebuild the lists themselves. Both list methods remove the
 * old children with LimpiarLista before adding new ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClasificacionesHandler : MonoBehaviour
{
    [SerializeField] public GameEventSO OnCargaScreen;
    [SerializeField] public Transform MarcasTransform;
    [SerializeField] public Transform CategoriaTransform;
    [SerializeField] public RectTransform CategoriasContent;
    [SerializeField] private int itemWidth = 300;
    [SerializeField] private int minContentWidth = 1400;
    [SerializeField] public HorizontalLayoutGroup HorizontalLayoutGroup;
    [SerializeField] public ElementoDeTexto texto;

    public PanelCategoria pc;

    private void OnEnable()
    {
        ListarMarcas();
        ListarCategorias();
    }

    public void RecargarMarcas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarMarcas();
    }

    public void RecargarMedidas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarMedidas();
    }
    public void RecargarCategorias()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarCategorias();
    }

    public void ListarCategorias()
    {
        LimpiarLista(CategoriaTransform);

        if (DataManager.Instance.categorias.Count == 0)
        {
            return;
        }

        // The content width grows by itemWidth per category but never drops below minContentWidth:
        // 6 categories give 6*300+5 = 1805, while 3 give 905, which is raised to 1400.
        int calculoMinContent = DataManager.Instance.categorias.Count * itemWidth + 5;
        Debug.Log("TOTAL CATEGORIAS :" + DataManager.Instance.categorias.Count.ToString());

        if (calculoMinContent < minContentWidth)
        {
            calculoMinContent = minContentWidth;
        }
        CategoriasContent.sizeDelta = new Vector2(calculoMinContent, CategoriasContent.sizeDelta.y);


        foreach (Categoria c in DataManager.Instance.categorias)
        {
            var panel = Instantiate(pc, CategoriaTransform);
            panel.SetText(c.Nombre);
            foreach(Subcategoria sc in c.Subcategorias)
            {
                var texto = Instantiate(this.texto, panel.transform);
                texto.SetText(sc.Nombre);
            }
    
        }

        // Makes the layout group recompute and place its children now instead of waiting for the
        // next layout pass, so the new panels line up with the resized content.
        HorizontalLayoutGroup.CalculateLayoutInputHorizontal();
        HorizontalLayoutGroup.SetLayoutHorizontal();
    }
    public void ListarMarcas()
    {

        if (DataManager.Instance.marcas.Count == 0)
        {

            return;
        }
        LimpiarLista(MarcasTransform);
        Debug.Log("Listar");
        for (int i = 0; i < DataManager.Instance.marcas.Count; i++)
        {
            Marca m = DataManager.Instance.marcas[i];


            ElementoDeTexto fila = Instantiate(texto, MarcasTransform);
            fila.SetText(m.Nombre);
        }

    }

    public void LimpiarLista(Transform parent)
    {

       
        // Destroy takes effect at the end of the frame, so childCount stays the same during the
        // loop and indexing by i reaches every child.
        for (int i = 0; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
