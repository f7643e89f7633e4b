/*
 * A withdrawal record with ids for the cash register, cashier, branch and administrator, plus
 * matching display names. Every string defaults to empty, so none is null unless it is set to
 * null.
 */
using System;

public class RetiroResultViewModel
{
    public int Id { get; set; }
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public int Documento { get; set; }
    public DateTime Fecha { get; set; }
    public decimal Monto { get; set; }
    public string Comentario { get; set; } = string.Empty;
    public string Receptor { get; set; } = string.Empty;
    public string NombreAdministrador { get; set; } = string.Empty;
    public string NombreCajero { get; set; } = string.Empty;
    public string NombreCaja { get; set; } = string.Empty;
    public string NombreSucursal { get; set; } = string.Empty;
}
