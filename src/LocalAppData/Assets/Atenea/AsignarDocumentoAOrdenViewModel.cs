/// <summary>
/// Small id holders: a lone IdDocumento, and an order–document pair.
/// </summary>
public class IdDocumentoViewModel
{
    public int IdDocumento { get; set; }
}

public class AsignarDocumentoAOrdenViewModel
{
    public int IdOrdenTrabajo { get; set; }
    public int IdDocumento { get; set; }
}
