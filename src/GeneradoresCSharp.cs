using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class Cliente
{
    public int id { get; set; }
    public string id_rut { get; set; } = string.Empty;
    public string nombre { get; set; } = string.Empty;
    public string fecha_alta { get; set; } = string.Empty;
    public string fecha_baja { get; set; } = string.Empty;
    public bool estado { get; set; }
    public bool posee_credito { get; set; }
    public int id_credito { get; set; }
    public string email { get; set; } = string.Empty;
    public string telefono_principal { get; set; } = string.Empty;
    public int id_tipoCliente { get; set; }
    public int id_direccion { get; set; }
    public int id_contacto { get; set; }

}
[Serializable]
public class DatosParticular
{
    public string id_rut { get; set; } = string.Empty;
    public string nombre { get; set; } = string.Empty;
    public string fecha_nacimiento { get; set; } = string.Empty;
    public string direccion { get; set; } = string.Empty;
    public string comuna { get; set; } = string.Empty;
    public string ciudad { get; set; } = string.Empty;
    public string telefono_principal { get; set; } = string.Empty;
    public string telefono_secundario { get; set; } = string.Empty;
    public string email { get; set; } = string.Empty;

}
public class Empresa
{
    public string rut_empresa { get; set; }
    public string razon_social { get; set; }
    public string giro { get; set; }
    public Direccion direccion { get; set; } // Propiedad de tipo clase
    public Contacto contacto { get; set; }    // Propiedad de tipo clase
}
[Serializable]
public class Sucursal
{
    public int id { get; set; }
    public string Nombre { get; set; } = string.Empty;
    // Relaciones 
    public Direccion Direccion { get; set; } // Propiedad de tipo clase
    public Contacto Contacto { get; set; }    // Propiedad de tipo clase
    public Plaza Plaza { get; set; } // Propiedad de tipo clase

}
[Serializable]
public class Colaborador
{
    public int id { get; set; }
    public string rut_persona { get; set; } = string.Empty;
    public DateTime fecha_alta { get; set; }
    public DateTime? fecha_baja { get; set; }
    public string password { get; set; }
    public int id_cargo { get; set; }
    public int id_permisos { get; set; }
    public bool estado { get; set; }
    public int id_sucursal { get; set; }
    public Persona Persona { get; set; } = new Persona(); // Propiedad de tipo clase
    public Permisos Permisos { get; set; } = new Permisos();    // Propiedad de tipo clase
    public Cargo Cargo { get; set; } = new Cargo(); // Propiedad de tipo clase
    public Sucursal Sucursal { get; set; } = new Sucursal(); // Propiedad de tipo clase
}
[Serializable]
public class Persona
{
    public string rut_persona { get; set; } = string.Empty;
    public string nombre_completo { get; set; } = string.Empty;
    public int id_direccion { get; set; }
    public int id_contacto { get; set; }
    public string fecha_nacimiento { get; set; } = string.Empty;
    public Contacto Contacto { get; set; } = new Contacto(); // Propiedad de tipo clase
    public Direccion Direccion { get; set; } = new Direccion(); // Propiedad de tipo clase
}
[Serializable]
public class Contacto
{
    public string telefono_principal { get; set; } = string.Empty;
    public string telefono_secundario { get; set; } = string.Empty;
    public string email { get; set; } = string.Empty;
}
[Serializable]
public struct GenericType
{
    private int id { get; set; }
    private string name { get; set; }
}
[Serializable]
public class Cargo
{
    public int id { get; set; }
    public string cargo { get; set; } = string.Empty;

}
[Serializable]
public class Permisos
{
    public int id { get; set; }
    public bool permiso_1 { get; set; }
    public bool permiso_2 { get; set; }
    public bool permiso_3 { get; set; }
    public bool permiso_4 { get; set; }
    public bool permiso_5 { get; set; }

}
[Serializable]
public class Direccion
{
    public string direccion { get; set; }
    public string comuna { get; set; }
    public string ciudad { get; set; }
}
[Serializable]
public class CredencialesColaborador
{
    public string Token { get; set; }
    public int id { get; set; }
    public string nombre { get; set; }
    public string cargo { get; set; }
    public string sucursal { get; set; }
    public int id_sucursal { get; set; }

}
[Serializable]
public class Categoria
{
    // Propiedades
    public int Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public virtual List<Subcategoria> Subcategorias { get; set; } = new List<Subcategoria>();
}
[Serializable]
public class Subcategoria
{
    // Propiedades
    public int Id { get; set; }
    public int IdCategoria { get; set; }
    public string Nombre { get; set; } = string.Empty;
}
[Serializable]
public class Marca
{
    // Propiedades
    public int Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
}

[Serializable]
public class Medida
{
    // Propiedades
    public int Id { get; set; }
    public string UnidadMedida { get; set; } = string.Empty;
}
[Serializable]
public class Negocio
{
    public int Id { get; set; }               // Auto-incremental in the database
    public int IdProducto { get; set; }              // Relacionado con el id del producto
    public int IdSucursal { get; set; }              // Relacionado con el id de la sucursal
    public decimal Flete { get; set; }               // Costo de transporte
    public float? FletePorcentaje { get; set; }       // Porcentaje asociado al flete
    public decimal LeyRep { get; set; }              // Impuesto o ley
    public float? LeyRepPorcentaje { get; set; }      // Porcentaje de ley
    public float? VariacionPorcentaje { get; set; }   // Variaciones en porcentaje
    public decimal OtrosCostos { get; set; }            // Otros costos adicionales
    public decimal CostoFacturaNeto { get; set; }       // Costo neto de la factura
    public decimal CostoTotal { get; set; }             // Costo total, calculado generalmente
    public float? Margen { get; set; }                 // Margen en porcentaje
    public decimal Neto { get; set; }                          // Precio neto calculado
    public decimal Iva { get; set; }                    // IVA aplicado al producto
    public decimal PrecioFinal { get; set; }          // Precio final incluyendo IVA
    public float? CreditoPorcentaje { get; set; } = 0f;                 // Crédito
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
    public bool PermiteDescuentos { get; set; } = true;
}
[Serializable]
public class Producto
{
    public int Id { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public string CodigoReferencia { get; set; }
    public int? IdMarca { get; set; }
    public int? IdOrigen { get; set; }
    public int? IdCategoria { get; set; }
    public int? IdSubcategoria { get; set; } // Puede ser null si no aplica
    public string Medida { get; set; }
    public string NombreCorto { get; set; } = string.Empty;
    public string DescripcionProducto { get; set; } = string.Empty;
    public DateTime FechaAlta { get; set; }
    public DateTime FechaModificacion { get; set; }
    public bool Estado { get; set; }
    public List<string> Oems { get; set; }
    public List<string> NumerosParte { get; set; }
}

[Serializable]
public class Stock
{
    public int Id { get; set; }
    public int IdUbicacionStock { get; set; }              // FK para UbicacionStock
    public int IdProducto { get; set; }                    // FK para Producto
    public int IdSucursal { get; set; }                    // FK para Sucursal
    public int Cantidad { get; set; }                      // Cantidad disponible
    public int CantidadModificada { get; set; }            // Cantidad modificada en la operación
    public int IdTipoOperacion { get; set; }               // FK para TipoOperacion
    public int CantidadAnterior { get; set; }            // Cantidad antes de la operación
    public int StockCritico { get; set; }                // Nivel mínimo antes de generar alertas
    public DateTime FechaModificacion { get; set; }       // Fecha de modificación
    public int? IdDocumento { get; set; }                  // FK para Documento
}
[Serializable]
public class UbicacionStock
{
    public int Id { get; set; }                          // Identificador único
    public string NombreUbicacion { get; set; } = string.Empty;          // Nombre o descripción de la ubicación
    public int IdSucursal { get; set; }                  // FK para Sucursal
    public bool Estado { get; set; }                     // Estado activo/inactivo
}
[Serializable]
public class ProductoResultado
{
    public int Id { get; set; }          // Identificador único
    public string CodigoInterno { get; set; }    // Código interno
    public string CodigoProveedor { get; set; }  // Código de proveedor
    public string CodigoReferencia { get; set; }  // Código de referencia
    public string NombreCorto { get; set; }    // Nombre del producto
    public string DescripcionProducto { get; set; } = string.Empty;
    public int? IdMarca { get; set; }            // ID de la marca (nullable)
    public int? IdOrigen { get; set; }           // ID del origen (nullable)
    public int? IdCategoria { get; set; }        // ID de la categoría (nullable)
    public int? IdSubcategoria { get; set; }     // ID de la subcategoría (nullable)
    public DateTime? FechaAlta { get; set; }      // Fecha de creación
    public DateTime? FechaModificacion { get; set; } // Fecha de última modificación
    public bool Estado { get; set; }             // Estado activo/inactivo
    public decimal Precio { get; set; }
    public int? TotalStock { get; set; }         // Cantidad total disponible
    public string NombreUbicacion { get; set; }  // Nombre de la ubicación
    public int? IdUbicacionStock { get; set; }   // ID de ubicación de stock
    public string NombreSucursal { get; set; }   // Nombre de la sucursal
    public string Medida { get; set; }   // Medida de unidad
    public List<string> Oems { get; set; }   // Oems
    public List<string> NumerosParte { get; set; }   // Numeros de Parte
    public bool PermiteDescuentos { get; set; }   // Permite decuento

}
[Serializable]
public class ListaItem
{
    public int? IdListaItem { get; set; }                       // Identificador único del carro
    public string? Comentario { get; set; }   // Descripción del carro
    public DateTime FechaModificacion { get; set; }     // Fecha de modificación
    public List<Item> Items { get; set; } = new(); // Lista de ítems en el carro
    public int IdSucursal { get; set; }                 // Relación con la sucursal
    public bool Estado { get; set; } = true;            // Estado del carro (activo/inactivo)
}

[Serializable]
public class Item
{
    public int? Id { get; set; }                        // Identificador único del ítem
    public int IdTipoItem { get; set; }                 // Tipo de ítem (producto, servicio, promoción)
    public int? Codigo { get; set; }                    // Código del ítem
    public string CodigoInterno { get; set; } = string.Empty; // Código interno del ítem
    public string Descripcion { get; set; } = string.Empty; // Descripción del ítem // Descripcion actualizable en visualizacion
    public int Cantidad { get; set; }                   // Cantidad del ítem
    public decimal PrecioUnitario { get; set; }         // Precio unitario del ítem sin descuentos
    public decimal? DescuentoUnitario { get; set; }     // Descuento aplicado por unidad
    public decimal ValorTotal { get; set; }             // Valor total del ítem  (Cantidad * (Precio Unitario - Descuento por Unidad))
    public bool Estado { get; set; } = true;            // Activo o cancelado
    public decimal? DescuentoTotal { get; set; }        // Descuento total del ítem
    public int? IdUbicacionStock { get; set; }         // Relación con la ubicación de stock // Para clasificar los productos por ubicacion y sacarlo del Stock
    public Item Clone()
    {
        return new Item
        {
            Id = Id,
            IdTipoItem = IdTipoItem,
            Codigo = Codigo,
            CodigoInterno = CodigoInterno,
            Descripcion = Descripcion,
            Cantidad = Cantidad,
            PrecioUnitario = PrecioUnitario,
            DescuentoUnitario = DescuentoUnitario,
            ValorTotal = ValorTotal,
            Estado = Estado,
            DescuentoTotal = DescuentoTotal,
            IdUbicacionStock = IdUbicacionStock
        };
    }
}
[Serializable]
public class Pago
{
    public int Id { get; set; }                       // Identificador único del pago
    public int IdDocumento { get; set; }              // ID del documento asociado
    public int IdColaborador { get; set; }            // ID del colaborador
    public int IdSucursal { get; set; }               // ID de la sucursal
    public int IdCaja { get; set; }                           // ID de la caja registradora
    public int IdListaItem { get; set; }              // ID del carro asociado
    public int IdEstadoPago { get; set; }             // ID del estado del pago // 0 = Rechazado, 1 = Aprobado, 2 = Pendiente
    public DateTime FechaModificacion { get; set; }   // Fecha de modificación
    public decimal TotalPagado { get; set; }          // Monto total pagado // Apunta al costo del documento
}
[Serializable]
public class Origen
{
    public int Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public Origen() { }
    public Origen(int id, string nombre)
    {
        Id = id;
        Nombre = nombre;
    }
}
[Serializable]
public class Plaza
{
    public int Id { get; set; }
    public string NombrePlaza { get; set; } = string.Empty;

}
[Serializable]
public class Proveedor
{
    public int Id { get; set; }
    public Empresa Empresa { get; set; }
    public List<int> IdProductosProveedor { get; set; }
    public bool Estado { get; set; } // True == Activo, False == Inactivo

}
[Serializable]
public class TipoServicio
{
    public int Id { get; set; }
    public string TipoServicioNombre { get; set; } = string.Empty;
}
[Serializable]
public class Servicio
{
    public int Id { get; set; }                        // Identificador único del servicio
    public string Nombre { get; set; } = string.Empty;                     // Nombre del servicio
    public string Descripcion { get; set; } = string.Empty;                // Descripción del servicio
    public decimal Precio { get; set; }                // Precio del servicio
    public int IdSucursal { get; set; }                // ID de la sucursal
    public int? Minutos { get; set; }                   // Duración del servicio en minutos //Opcional
    public int IdTipoServicio { get; set; }            // Relación con la tabla TipoServicio
}
[Serializable]
public class Documento
{
    public int? Id { get; set; }                        // Identificador único del documento
    public int NumeroDocumento { get; set; }           // Número único del documento
    // Datos del emisor
    public string RutEmisor { get; set; }              // RUT del emisor
    public string NombreEmisor { get; set; }           // Nombre del emisor
    // Datos del receptor
    public string RutReceptor { get; set; }            // RUT del receptor
    public string NombreReceptor { get; set; }         // Nombre del receptor
    // Dirección y datos adicionales
    public string GiroEmisor { get; set; }             // Giro del emisor
    public string GiroReceptor { get; set; }           // Giro del receptor
    public string ComunaEmisor { get; set; }            // Comuna del emisor
    public string ComunaReceptor { get; set; }         // Comuna del receptor
    public string CiudadEmisor { get; set; }           // Ciudad del emisor
    public string CiudadReceptor { get; set; }         // Ciudad del receptor
    public string DireccionEmisor { get; set; }        // Dirección del emisor
    public string DireccionReceptor { get; set; }      // Dirección del receptor
    public string EmailEmisor { get; set; }          // Correo del emisor
    public string EmailReceptor { get; set; }        // Correo del receptor
    public string TelefonoEmisor { get; set; }         // Teléfono del emisor
    public string TelefonoReceptor { get; set; }       // Teléfono del receptor
    public int? IdVendedor { get; set; }                // ID del vendedor
    public string NombreVendedor { get; set; }           // Nombre del vendedor
    public string Comentarios { get; set; }           // Comentario del documento
    public decimal? TotalDescuentos { get; set; }       // Total de descuentos aplicados
    public decimal Neto { get; set; }                   // Neto del documento
    public decimal Iva { get; set; }                    // Iva del documento
    public decimal Total { get; set; }                  // Total del documento
    public DateTime? FechaEmision { get; set; }       // Fecha de emisión
    public DateTime? FechaVencimiento { get; set; }   // Fecha de vencimiento
    public int IdListaItem { get; set; }                // Id del carro
    public int IdTipoDocumento { get; set; }           // ID del tipo de documento
    public int IdSucursal { get; set; }                // ID de la sucursal
    public int IdTipoCliente { get; set; }             // ID del tipo de cliente
    public int? IdTipoAfecto { get; set; }              // ID del tipo de afecto
    public int? IdTipoPago { get; set; }                // ID del tipo de pago
    public ListaItem ListaItem { get; set; }            // Información del carro asociado
}
[Serializable]
public class Descuento
{
    public int? Id { get; set; }                        // Identificador único del descuento
    public int IdSucursal { get; set; }                // ID de la sucursal asociada
    public DateTime? FechaInicio { get; set; }        // Fecha de inicio del descuento /// Opcional ///
    public DateTime? FechaTermino { get; set; }       // Fecha de término del descuento /// Opcional ///
    public DateTime FechaModificacion { get; set; }   // Fecha de modificación del registro
    public bool SinTermino { get; set; }               // Indica si el descuento no tiene fecha de término
    public bool Estado { get; set; }                   // Estado activo/inactivo del descuento
    public float PorcentajeDescuento { get; set; }     // Porcentaje de descuento
    public string NombreDescuento { get; set; } = string.Empty;          // Nombre descriptivo del descuento
}
[Serializable]
public class Vehiculo
{
    //Opcionales, se pueden poner despues
    public int? Id { get; set; }
    public string Patente { get; set; } = string.Empty;
    public int? Kilometraje { get; set; }
    public int? KilometrajeSalida { get; set; } //Opcional
    // Identificadores
    // Parámetros de identificacion
    public string? Marca { get; set; }
    public short? Year { get; set; } // Mezcla de modelo y año
    public string? Version { get; set; }
    public string? Modelo { get; set; }
    public string? Motor { get; set; }
    public string? Chassis { get; set; }
    // Descripcionales // Opcionales
    public string? Color { get; set; }
    public string? Faire { get; set; }
    public string? Faceite { get; set; }
    public string? Fcabina { get; set; }
    public string? Fcomb { get; set; }
    public string? Trasera { get; set; }
    public string? Delantera { get; set; }
    public int? ProximoServicio { get; set; }  //Opcional
}
// Orden de trabajo es logica en el backEnd, aqui solo es para recibir los datos requeridos
public class OrdenDeTrabajo
{
    public int Id { get; set; }                        // Identificador único de la orden de trabajo
    public int IdCliente { get; set; }                // ID del cliente
    public string RutCliente { get; set; } = string.Empty;
    //Vehiculo
    // Opcionales, se pueden poner despues
    public int IdVehiculo { get; set; }                // ID del vehículo
    public string Patente { get; set; } = string.Empty;
    public int? Kilometraje { get; set; }
    public int? KilometrajeSalida { get; set; }// Identificadores
    #region Parámetros de identificación
    public string? Marca { get; set; }
    public short? Year { get; set; } // Mezcla de modelo y año
    public string? Version { get; set; }
    public string? Modelo { get; set; }
    public string? Motor { get; set; }
    public string? Chassis { get; set; }
    #endregion
    #region Descripcionales  // Opcionales
    public string? Color { get; set; }
    public string? Faire { get; set; }
    public string? Faceite { get; set; }
    public string? FCabina { get; set; }
    public string? FComb { get; set; }
    public string? Trasera { get; set; }
    public string? Delantera { get; set; }
    public int? ProximoServicio { get; set; }  //Opcional
    #endregion
    //Fin Vehiculo
    public int IdEstadoOT { get; set; }               // ID del estado de la orden de trabajo // Null,Abierta,TRABAJANDO,TRABAJANDO_EN_ESPERA,CERRADA,CANCELADA
    public int IdListaItem { get; set; }               // ID del carro relacionado // Asociado a los servicios de la OT
    public int IdSupervisor { get; set; }             // ID del supervisor que abrió la OT
    public int IdSucursal { get; set; }               // ID de la sucursal
    public string? Comentario { get; set; }               // Comentario principal
    public string? ComentarioSalida { get; set; }         // Comentario de la salida // Opcional
    public DateTime FechaEntrada { get; set; }         // Fecha de entrada
    public DateTime? FechaSalida { get; set; }          // Fecha de salida
    public DateTime FechaModificacion { get; set; }    // Fecha de modificación
    public int TiempoEstimado { get; set; }            // Tiempo estimado en horas
    public decimal ValorServicios { get; set; }        // Valor total de los servicios // Es el neto de los total del carro
    public int NumeroOrden { get; set; }               // Número de orden único
    public int IdTipoCliente { get; set; }             // ID del tipo de cliente
    public string? Solicitante { get; set; }              // Persona que solicita el servicio
    public List<OperadorServicio> OperadoresServicios { get; set; } = new List<OperadorServicio>(); // Detalle de los servicios realizados
    public int? NumeroDocumento { get; set; }         // Asociado cuando se paga o se notifica // Opcional
    public ListaItem Carro { get; set; }              // Descripción relacional con el carro
}
[Serializable]
public class OperadorServicio
{
    public int? Id { get; set; }                      // Identificador único
    public int IdOT { get; set; }                     // ID de la orden de trabajo
    public int IdServicio { get; set; }               // ID del servicio asociado
    public string NombreServicio { get; set; } = string.Empty;          // Nombre del servicio
    public int? IdOperador { get; set; }              // ID del operador (Anulable si no fue realizado)
    public int IdEstadoServicio { get; set; }         // ID del estado del servicio //Cancelado, En cursto, En espera, Realizado
    public decimal ValorServicio { get; set; }        // Valor del servicio
    public DateTime? Fecha { get; set; }               // Fecha en que se realizó el servicio (Anulable si no fue realizado)
}
[Serializable]
public class RetiroViewModel
{
    public string Comentario { get; set; } = string.Empty;
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public string Receptor { get; set; } = string.Empty;
    public int Documento { get; set; }
    public decimal Monto { get; set; }
}
[Serializable]
public class Caja
{
    public int Id { get; set; }                        // Identificador único de la caja registradora
    public int IdSucursal { get; set; }               // Relación con la sucursal a la que pertenece la caja
    public string NombreCaja { get; set; } = string.Empty;            // Nombre de la caja
}
