using UnityEngine;
using UnityEngine.UI;

public class ProveedoresHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    [SerializeField] public Proveedor proveedorSeleccionado;

    public Color oddColor;
    public Color evenColor;

    public FilaProveedor proveedorPrefab;
    public Transform ColumnTransform;
    #region Pantalla activa
    /// <summary>
    /// Each time this object is enabled, a fresh provider list is requested instead of reusing rows
    /// built earlier.
    /// </summary>
    private void OnEnable()
    {
        SolicitarListaProveedores();
    }
    #endregion
    #region Proveedores

    public void ConsultarMasDatosProveedor(int id)
    {
    }
    #endregion
    #region Populares
    public void SolicitarListaProveedores()
    {
        ApiController.Instance.ListarProveedores();
    }

    public void ListarProveedores()
    {
        LimpiarLista();
        // With no providers, the list is still cleared, so the column keeps only its first child.
        if (DataManager.Instance.proveedores.Count == 0) return;
        {

            for (int i = 0; i < DataManager.Instance.proveedores.Count; i++)
            {
                Proveedor producto = DataManager.Instance.proveedores[i];
                var instantiateQ = Instantiate(proveedorPrefab, ColumnTransform);
                // The displayed number is 1-based and separate from the provider's Id, so provider
                // index 0 shows as row 1.
                int pos = i + 1;
                PopularDatosProveedor(pos, instantiateQ, producto);
                // Colour follows the zero-based index: row 1 (i = 0) gets evenColor and row 2 gets
                // oddColor.
                if (i % 2 == 0)
                {
                    instantiateQ.Background.color = evenColor;
                }
                else
                {
                    instantiateQ.Background.color = oddColor;
                }
            }
        }
    }

    private void PopularDatosProveedor(int pos, FilaProveedor f, Proveedor p)
    {
        f.Numero.text = pos.ToString();
        f.IdProveedor.text = p.Id.ToString();
        f.Rut.text = p.Empresa.rut_empresa;
        f.Nombre.text = p.Empresa.razon_social;
        f.CantidadProductos.text = p.IdProductosProveedor.Count.ToString();
        // Only an exact true shows "Activo"; anything else shows "Inactivo".
        f.Estado.text = p.Estado == true ? "Activo" : "Inactivo";
        f.SetId(p.Id);
    }
    #endregion
    #region Acciones Complementarias
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during
            // this loop and every child from index 1 on is removed.
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }
    #endregion
}
