using System;

public class ItemVendidoViewModel
{
    public int? Codigo { get; set; } //puede ser null
    public string? CodigoInterno { get; set; } //puede ser null
    public string? CodigoProveedor { get; set; } //puede ser null
    public int Cantidad { get; set; }
    public decimal? DescuentoTotal { get; set; } //puede ser null
    public decimal ValorTotal { get; set; }
    public int TipoItem { get; set; }
    public int? Categoria { get; set; } //puede ser null
    public DateTime Fecha { get; set; }
    public int IdDocumento { get; set; }
}
