public static class GameEvent
{
    // Valores de IdEstadoPago
    public enum EEstadoDePago
    {
        PAGADO = 1
    }

    // Valores de IdTipoDocumento (PrinterSelector.ParsearIdTipoDocumento)
    public enum EEstadoDeDocumento
    {
        FACTURA_EMITIDA = 1
    }
}
