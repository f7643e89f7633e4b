/*
 * Property bag for a branch discount; Estado starts true, while SinTermino starts false and both
 * dates start null.
 */
using System;

public class ViewModelDescuentoSucursal
{
    public int IdSucursal { get; set; }
    public string NombreDescuento { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public float PorcentajeDescuento { get; set; }
}
