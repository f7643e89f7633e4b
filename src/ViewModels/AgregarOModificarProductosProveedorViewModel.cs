/*
 * Pairs a RutProveedor with a list of product ids. Both default to empty rather than null.
 */
using System.Collections.Generic;

public class AgregarOModificarProductosProveedorViewModel
{
    public string RutProveedor { get; set; } = string.Empty;
    public List<int> Productos { get; set; } = new List<int>();
}
