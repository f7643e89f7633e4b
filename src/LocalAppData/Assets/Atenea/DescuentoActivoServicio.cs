/*
 * Property bag for a discount linked to a service, with its percentage in ProcentajeDescuento,
 * optional dates, a SinTermino flag and a timestamp.
 */
using System;

public class DescuentoActivoServicioViewModel
{
    public int IdDescuentoServicio { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float ProcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}
