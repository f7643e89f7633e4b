/*
 * Carries a document id, an operation type and one list item's id, branch, state and comment,
 * together with the Items list, which starts empty rather than null.
 */
using System.Collections.Generic;

public class ActualizarStockPorListaItemsViewModel
{
    public int IdDocumento { get; set; }
    public int Id_tipo_operacion { get; set; }
    public int ListaItemId { get; set; }
    public int ListaItemIdSucursal { get; set; }
    public bool ListaItemEstado { get; set; }
    public string ListaItemComentario { get; set; } = string.Empty;
    public List<Item> Items { get; set; } = new List<Item>();
}
