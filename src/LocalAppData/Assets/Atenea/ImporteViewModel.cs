/// <summary>
/// Holds a decimal Monto, an IdTipoPago and a nullable NumeroComprobante.
/// </summary>
public class ImporteViewModel
{
    public decimal Monto { get; set; }
    public int IdTipoPago { get; set; }
    public string? NumeroComprobante { get; set; } //puede ser nulo
}
