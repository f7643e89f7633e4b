// Valores de id_tipoCliente (VistaClienteParticular envía 1003, VistaClienteEmpresa 1004)
public enum tipo_cliente
{
    Colaborador = 1002,
    Particular = 1003,
    Empresa = 1004
}

// Valores de IdEstadoOT (ListasOTHandler.ConvertirEstadoOT)
public enum EstadoOT
{
    Asignada = 1,
    Enproceso = 2
}
