/*
 * Property bag for a new discount tied to one branch and one product; Estado and SinTermino start
 * true, and both dates start null.
 */
using System;

public class CrearDescuentoYRelacionarProductoViewModel
{
    public int IdSucursal { get; set; }
    public string NombreDescuento { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public float PorcentajeDescuento { get; set; }
    public bool SinTermino { get; set; } = true;
    public int IdProducto { get; set; }
}
