/*
 * Property bag joining a discount's id, name, percentage and optional dates with the id, name and
 * description of one product.
 */
using System;

public class DescuentoProductoViewModel
{
    public int IdDescuentoProducto { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public int IdProducto { get; set; }
    public string NombreProducto { get; set; }
    public string DescripcionProducto { get; set; }
}
