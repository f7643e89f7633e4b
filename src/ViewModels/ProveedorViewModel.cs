/*
 * Provider create-or-modify data. Estado defaults to true and Productos to an empty list, although
 * both IdProveedor and the list are nullable.
 */
using System.Collections.Generic;

public class AgregarOModificarProveedorViewModel
{
    public int? IdProveedor { get; set; }
    public string RutProveedor { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
    public List<int>? Productos { get; set; } = new List<int>();

}
