/*
 * A batch of stock entries held in a list that starts empty.
 */
using System.Collections.Generic;

public class ListaStockParaActualizarViewModel
{
    public List<ItemStockViewModel> ListaStock { get; set; } = new List<ItemStockViewModel>();
}

/// <summary>
/// One stock change: product code, quantity, location, branch and operation type, plus an optional
/// document id.
/// </summary>
public class ItemStockViewModel
{
    public int Codigo { get; set; }
    public int Cantidad { get; set; }
    public int IdUbicacionStock { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoOperacion { get; set; }
    public int? IdDocumento { get; set; }

    public ItemStockViewModel() { }
    /// <summary>
    /// Sets every property in parameter order. The parameterless constructor leaves them all at
    /// their defaults.
    /// </summary>
    public ItemStockViewModel(int codigo, int cantidad, int idUbicacionStock, int idSucursal, int idTipoOperacion, int? idDocumento)
    {
        Codigo = codigo;
        Cantidad = cantidad;
        IdUbicacionStock = idUbicacionStock;
        IdSucursal = idSucursal;
        IdTipoOperacion = idTipoOperacion;
        IdDocumento = idDocumento;
    }
}
