/*
 * Property bag for a discount linked to a product, with optional start and end dates, a SinTermino
 * flag and a FechaModificacion timestamp.
 */
using System;

public class DescuentoActivoProductoViewModel
{
    public int IdDescuentoProducto { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}
