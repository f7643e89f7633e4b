/*
 * Property bag joining a discount's id, name, percentage and optional dates with the id, name and
 * description of one service.
 */
using System;

public class DescuentoServicioViewModel
{
    public int IdDescuentoServicio { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public int IdServicio { get; set; }
    public string NombreServicio { get; set; }
    public string DescripcionServicio { get; set; }
}
