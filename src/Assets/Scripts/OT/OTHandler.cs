/*
 * Drives a work-order form: it loads an existing order into the form, turns the form back into a
 * request model for saving, and builds voucher or quotation documents from it. Loading resets the
 * form with NuevaOTE, then fills vehicle, client, operators and item list through the sibling
 * handlers. Those four loads are counted in tareasPendientes, and a coroutine waits for the count
 * to return to zero before it validates the form and stores a copy for printing. Saving, voucher
 * and quotation paths all go through ValidarFormularioOT first, because that method fills
 * OTActual, which the other validators and the document builders read. Failures put text in the
 * shared warning string, which is shown through the Modal event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
    /// <summary>
    /// Both editing modes, new order and loaded order, share one OTActual and one ordenConsultada,
    /// so NuevaOTE must run before any reload to clear what the previous order left behind.
    /// </summary>
    public class OTHandler : MonoBehaviour {
        [SerializeField] private TMP_Text SucursalActual;
        [SerializeField] private TMP_Text PlazaActual;


        [SerializeField] private Campo Comentario_field;
        [SerializeField] private Campo Comentario_Salida_field;
        [SerializeField] private Campo Solicitante_field;
        /// <summary>
        /// Fields toggled together by HabilitarCampos and DesabilitarCampos.
        /// </summary>
        [SerializeField] private Campo[] Campos;
        [SerializeField] private TMP_Text TituloText;
        [SerializeField] private TMP_Text NumeroText;
        [SerializeField] private TMP_Text FechaText;
        [SerializeField] private TMP_Text Supervisor_Text;
        /// <summary>
        /// NuevaOTE paints the empty date text with AtentionColor.
        /// </summary>
        public Color NormalColor;
        public Color AtentionColor;

        public ServicioOperadorHandler ServicioOperador;
        public VehiculoHandler Vehiculo;
        public CarroOTHandler POS;
        public ClienteOTHandler ClienteOTH;

        [Header("Botones")]
        [Space]
        [SerializeField] GameObject[] Botones;
        [SerializeField] GameObject BotonGuardarOT;
        [SerializeField] GameObject BotonEditarOT;
        [SerializeField] GameObject BotonCrearVoucher;
        [SerializeField] GameObject BotonImprimirOT;
        [SerializeField] GameObject BotonNuevaOT;
        [SerializeField] GameObject BotonAgregarCargoExtraOT;
        [Header("Eventos")]
        [Space]
        public GameEventStringSO Modal;
        /// <summary>
        /// Shared message buffer: each validator resets it to a header and appends comma-terminated
        /// reasons; callers replace the last comma with a period before raising Modal.
        /// </summary>
        private string warning;
        public TMP_Dropdown EstadoOT;
        public GameEventSO OffCargaScreen;
        /// <summary>
        /// Request model filled by ValidarFormularioOT and sent by GenerarOT; the voucher and
        /// quotation builders read it, so it must be filled before they run.
        /// </summary>
        private AltaOrdenDeTrabajoViewModel OTActual = new AltaOrdenDeTrabajoViewModel();
        /// <summary>
        /// Last loaded order; its IdEstadoOT decides whether the form is locked and is the baseline
        /// for detecting a change into the closed state.
        /// </summary>
        public OrdenDeTrabajo ordenConsultada = new OrdenDeTrabajo();
        private ClienteGenerico ClienteActual = new ClienteGenerico();
        private Vehiculo VehiculoActual = new Vehiculo();
        /// <summary>
        /// Cart totals written by CalcularTotalesCarro and copied onto documento.
        /// </summary>
        private decimal IVA;
        private decimal TOTAL;
        private decimal TOTAL_DESCUENTOS;
        private decimal NETO;
        /// <summary>
        /// Replaced with a fresh instance at the start of each voucher or quotation validation, so
        /// nothing carries over between documents.
        /// </summary>
        private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();
        private ListaStockParaActualizarViewModel stockActualizado = new ListaStockParaActualizarViewModel();
        public TabNavigation NavigationTabs;
        /// <summary>
        /// When true, ValidarFormularioOT does not require operators and GenerarOT skips the stock
        /// update; NuevaOTE sets it back to false.
        /// </summary>
        private bool cotizacion;

        public UnityEvent ModalAdmin;

        //Cantidad de tareas que se deben completar antes de generar la OT
        private int tareasPendientes = 0;
    /// <summary>
    /// Refreshes the branch and plaza labels each time the object is enabled, so a branch change
    /// made elsewhere shows on return.
    /// </summary>
    private void OnEnable(){
        UpdateSucursalText();
    }

    /// <summary>
    /// Raises the ModalAdmin event; what happens next depends on its listeners.
    /// </summary>
    public void SolicitarAdminParaEditarOTBloqueda()
    {
        ModalAdmin.Invoke();
    }
    public void UpdateSucursalText(){
        SucursalActual.text = "SUCURSAL : " + DataManager.Instance.NombreSucursalActual();
        PlazaActual.text = "PLAZA : " + DataManager.Instance.NombrePlazaActual();
    }
    /// <summary>
    /// Requests the service list for the current branch, hooks the state dropdown, and registers
    /// the comment fields and the client and vehicle input fields with the TabNavigation on this
    /// GameObject.
    /// </summary>
    void Awake()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
        EstadoOT.onValueChanged.AddListener(OnEstadoOTChanged);
        NavigationTabs = gameObject.GetComponent<TabNavigation>();
        NavigationTabs.AgregarInputField(Solicitante_field.Contenido);
        NavigationTabs.AgregarInputField(Comentario_field.Contenido);
        NavigationTabs.AgregarInputField(Comentario_Salida_field.Contenido);
        NavigationTabs.AgregarInputFields(ClienteOTH.inputFields);
        NavigationTabs.AgregarInputFields(Vehiculo.inputFields);
    }

    public void EsCotizacion()
    {
        cotizacion = true;
        BotonGuardarOT.SetActive(false);

    }

        /// <summary>
        /// Any state change marks the form unsaved. Choosing dropdown index 2 (state id 3) from an
        /// order not already in that state runs ValidarCambioACerrada; on failure the message is
        /// shown and the dropdown is forced back to index 1, and on success the operators' services
        /// are finalized. For a new order IdEstadoOT is 0, so 0-1 = -1 differs from 2 and the check
        /// always runs.
        /// </summary>
        public void OnEstadoOTChanged(int value)
        {
            CambiosSinGuardar();

            if(value == 2 && ordenConsultada.IdEstadoOT-1 != 2)
            {
                if (!ValidarCambioACerrada())
                {
                    warning = warning.TrimEnd(',') + ".";
                    Modal.Raise(warning);
                    // If setting the value raises the change event again, that call gets 1, skips
                    // this branch and only marks the form unsaved.
                    EstadoOT.value = 1;
                    EstadoOT.RefreshShownValue();
                    return;
                }

                ServicioOperador.FinalizarServicios();
            }
            
        }

        /// <summary>
        /// Opens with a blank order whose supervisor is the logged-in user.
        /// </summary>
        void Start()
        {
            NuevaOTE();
        }

        public void SolicitarOTPorIdActual()
        {
            ApiController.Instance.ObtenerOTPorId(ordenConsultada.Id);
        }
        public void SolicitarOTPorId(int id)
        {
            ApiController.Instance.ObtenerOTPorId(id);
        }
        /// <summary>
        /// Takes the order DataManager already holds; PopulateOTbyId instead looks it up by id and
        /// also stores it back as DataManager's current order.
        /// </summary>
        public void PopulateOT()
        {
            NuevaOTE();
            ordenConsultada = DataManager.Instance.ordenConsultada;
            PopulateOTData();

        }

        public void PopulateOTbyId(int id)
        {
            NuevaOTE();
            ordenConsultada = DataManager.Instance.ObtenerOrdenPorId(id);
            DataManager.Instance.ordenConsultada = ordenConsultada;
            PopulateOTData();

        }

        /// <summary>
        /// Fills the form from ordenConsultada. The four sub-loads are counted so EsperarTareas can
        /// wait for them; NuevaOTE already reset the counter to zero, so only these four count.
        /// After starting the wait, the dropdown is set and the form is locked for state ids 3 and
        /// 4 or unlocked otherwise.
        /// </summary>
        private void PopulateOTData()
        {

            // Hidden until EsperarTareas has validated the loaded data and stored a print copy.
            BotonImprimirOT.SetActive(false);

            OTActual.Id = ordenConsultada.Id;
            Comentario_field.SetInput(ordenConsultada.Comentario);
            Comentario_Salida_field.SetInput(ordenConsultada.ComentarioSalida);
            Solicitante_field.SetInput(ordenConsultada.Solicitante);
            NumeroText.text = ordenConsultada.NumeroOrden.ToString();
            TituloText.text = "";

            // Sets the culture for the whole current thread, so later culture-sensitive formatting
            // on this thread also uses es-ES.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");

            FechaText.text = ordenConsultada.FechaEntrada.ToString("dd-MM-yyyy");

            AsignarSupervisor(ordenConsultada.IdSupervisor);

            Vehiculo.PopulateVehiculoConOT(ordenConsultada);
            AgregarTarea();

            PopulateCliente(ordenConsultada.IdTipoCliente, ordenConsultada.RutCliente);
            AgregarTarea();

            ServicioOperador.SolicitarListaDeOperadores(ordenConsultada.Id);
            AgregarTarea();

            POS.SolicitarLista(ordenConsultada.IdListaItem);
            AgregarTarea();

            // The coroutine checks the counter once per frame, so the sub-handlers must call
            // CompletarTarea once for each AgregarTarea or the print copy is never made.
            StartCoroutine(EsperarTareas());


            // Dropdown indices are state id minus one: id 1 is index 0, id 4 is index 3, matching
            // ConsultarEstadoOT in reverse.
            EstadoOT.value = ordenConsultada.IdEstadoOT-1;
            EstadoOT.RefreshShownValue();
            

            if(ordenConsultada.IdEstadoOT == 3 || ordenConsultada.IdEstadoOT == 4)
            {
                DeshabilitarOT();

                return;
            }

            HabilitarOT();
        }
        /// <summary>
        /// Unlocks the form for editing: state dropdown, own fields, vehicle, client and item list;
        /// only Guardar and cargo-extra buttons are shown.
        /// </summary>
        public void HabilitarOT()
        {
            EstadoOT.interactable = true;

            BotonEditarOT.SetActive(false);
            BotonCrearVoucher.SetActive(false);
            BotonGuardarOT.SetActive(true);

            HabilitarCampos();
            Vehiculo.HabilitarCampos();
            ClienteOTH.HabilitarCampos();
            POS.HabilitarEdicion();
    
            BotonAgregarCargoExtraOT.SetActive(true);


        }

        /// <summary>
        /// Locks the form for closed-type orders and offers Editar and Crear Voucher instead of
        /// Guardar.
        /// </summary>
        public void DeshabilitarOT()
        {
            EstadoOT.interactable = false;
            

            BotonAgregarCargoExtraOT.SetActive(false);
            BotonEditarOT.SetActive(true);
            BotonCrearVoucher.SetActive(true);
            BotonGuardarOT.SetActive(false);
            Vehiculo.DesabilitarCampos();
            ClienteOTH.DesabilitarCampos();
            DesabilitarCampos();
            POS.BloquearEdicion();
        }

        void AgregarTarea()
        {
            tareasPendientes++;
        }

        public void CompletarTarea()
        {
            tareasPendientes--;
        }
    /// <summary>
    /// Runs after the four loads finish; if the loaded data passes validation it is copied to
    /// DataManager for printing and the print button appears.
    /// </summary>
    private System.Collections.IEnumerator EsperarTareas()
    {
        yield return new WaitUntil(() => tareasPendientes == 0);

        if (ValidarFormularioOT())
        {
            GuardarOTParaImpresion();
        }
    }

    /// <summary>
    /// Returns -1 only when ordenConsultada has been set to null; NuevaOTE otherwise leaves it at
    /// 0.
    /// </summary>
    public int IdEstadoOT()
    { 
        if(ordenConsultada != null)
        {
            return ordenConsultada.IdEstadoOT;
        }

        return -1;
    }
   
        /// <summary>
        /// The id is kept on OTActual because PopulateVendedor later uses it as the document's
        /// seller.
        /// </summary>
        public void AsignarSupervisor(int idColaborador)
        {
            Supervisor_Text.text = DataManager.Instance.ObtenerColaboradorPorId(idColaborador).Persona.nombre_completo;
            OTActual.IdSupervisor = idColaborador;
        }

        /// <summary>
        /// Only Particular and Empresa client types start a lookup; any other type returns without
        /// doing anything.
        /// </summary>
        public void PopulateCliente(int tipoCliente, string rutCliente)
        {
            if(tipoCliente == (int)tipo_cliente.Particular)
            {
                ClienteOTH.consultarCliente.ConsultarPersona(rutCliente);
                return;
            }
            if(tipoCliente == (int)tipo_cliente.Empresa)
            {
                ClienteOTH.consultarCliente.ConsultarEmpresa(rutCliente);
                return;
            }
        }


        /// <summary>
        /// Any edit invalidates the stored print copy, so the print button is hidden until the next
        /// successful save or load.
        /// </summary>
        public void CambiosSinGuardar()
        {
            TituloText.text = "CAMBIOS SIN GUARDAR";
            BotonImprimirOT.SetActive(false);
        }

        /// <summary>
        /// Resets the form for a new order: clears DataManager items, the flag and task counter,
        /// buttons, state (both dropdown index and ordenConsultada.IdEstadoOT set to 0), all fields
        /// and sub-handlers, then makes the logged-in user supervisor. Called first by every load
        /// so nothing from a previous order survives.
        /// </summary>
        public void NuevaOTE()
        {
            Debug.LogWarning("Nueva OT");
            DataManager.Instance.LimpiarItems();
            cotizacion = false;
            tareasPendientes = 0;
            DesactivarBotones();
            BotonGuardarOT.SetActive(true);
            BotonNuevaOT.SetActive(true);
            OTActual = new AltaOrdenDeTrabajoViewModel();
            ordenConsultada = new OrdenDeTrabajo();
            EstadoOT.value = ordenConsultada.IdEstadoOT = 0;
            HabilitarCampos();
            Vehiculo.HabilitarCampos();
            ClienteOTH.HabilitarCampos();
            POS.HabilitarEdicion();
            Solicitante_field.LimpiarInput();
            Comentario_field.LimpiarInput();
            Comentario_Salida_field.LimpiarInput();
            ClienteOTH.LimpiarCliente();
            ServicioOperador.LimpiarOperarios();
            ServicioOperador.HabilitarEdicion();
            POS.LimpiarCarro();
            Vehiculo.LimpiarVehiculo();
            AsignarSupervisor(DataManager.Instance.Credenciales.id);
            CambiosSinGuardar();

            NumeroText.text = "";
            FechaText.text = "";
            FechaText.color = AtentionColor;
        }

        /// <summary>
        /// Copies the form into OTActual in a fixed order (solicitante, comentario, client,
        /// vehicle, items, operators) and stops at the first missing part, so the warning names a
        /// single reason. Operators are only required when not quoting and the list holds at least
        /// one service. The final block also calls ConsultarEstadoOT, which finalizes services when
        /// index 2 is selected.
        /// </summary>
        public bool ValidarFormularioOT()
        {
            bool CheckeoGeneral = true;
            warning = "Revisar los siguientes valores : ";


            string comentario = Comentario_field.GetInput();
            string comentarioSalida = Comentario_Salida_field.GetInput();
            string solicitante = Solicitante_field.GetInput();

            //**********************************************************************
            //COMENTARIO
            //**********************************************************************


             if(solicitante != ""){
                OTActual.Solicitante = solicitante;
            }else
             {
                CheckeoGeneral = false;
                warning += " Debe el ingresar Solicitante y Guardar OT,";
                return CheckeoGeneral;
            }


            if(comentario != ""){
                OTActual.Comentario = comentario;
            }else
             {
                CheckeoGeneral = false;
                warning += " Debe el ingresar Comentario o motivo del Ingreso y Guardar OT,";
                return CheckeoGeneral;
            }
                


            //**********************************************************************
            //CLIENTE
            //**********************************************************************
            if (ClienteOTH.GetCliente() != null)
            {
                ClienteActual = ClienteOTH.GetCliente();
                OTActual.RutCliente = ClienteActual.RutCliente;
                OTActual.NombreCliente = ClienteActual.NombreCliente;
                OTActual.TipoCliente = ClienteActual.TipoCliente;
                OTActual.TelefonoCliente = ClienteActual.TelefonoCliente;
                OTActual.DireccionCliente = ClienteActual.DireccionCliente;
                OTActual.ComunaCliente = ClienteActual.ComunaCliente;
                OTActual.CiudadCliente = ClienteActual.CiudadCliente;
                OTActual.EmailCliente = ClienteActual.EmailCliente;
                OTActual.TelefonoSecundarioCliente = ClienteActual.TelefonoSecundarioCliente;

            }else
            {
                CheckeoGeneral = false;
                warning += " Debe ingresar datos del cliente, y Guardar OT,";
                return CheckeoGeneral;

            }

            //**********************************************************************
            //VEHICULO
            //**********************************************************************

            if (Vehiculo.GetVehiculo() != null)
            {
                VehiculoActual = Vehiculo.GetVehiculo();
                // A null Id is kept as null in the request.
                if(VehiculoActual.Id != null)
                {
                    OTActual.IdVehiculo = VehiculoActual.Id;
                }else
                {
                    OTActual.IdVehiculo = null;
                }
                OTActual.PatenteVehiculo = VehiculoActual.Patente;
                OTActual.Kilometraje = VehiculoActual.Kilometraje;
                OTActual.KilometrajeSalida = VehiculoActual.KilometrajeSalida;
                OTActual.Marca = VehiculoActual.Marca;
                OTActual.Year = VehiculoActual.Year;
                OTActual.Version = VehiculoActual.Version;
                OTActual.Modelo = VehiculoActual.Modelo;
                OTActual.Motor = VehiculoActual.Motor;
                OTActual.Chassis = VehiculoActual.Chassis;
                OTActual.Color = VehiculoActual.Color;
                OTActual.Faceite = VehiculoActual.Faceite;
                OTActual.Faire = VehiculoActual.Faire;
                OTActual.Fcomb = VehiculoActual.Fcomb;
                OTActual.Trasera = VehiculoActual.Trasera;
                OTActual.Delantera = VehiculoActual.Delantera;
                OTActual.ProximoServicio = VehiculoActual.ProximoServicio;
                


            }else
            {

                warning += " Debe ingresar datos del Vehiculo y Guardar OT,";
                CheckeoGeneral = false;
                return CheckeoGeneral;
            }

            //**********************************************************************
            //PLANILLA DE MATERIALES (POS) LISTA ITEMS 
            //**********************************************************************

            if (POS.ObtenerListaActual() != null)
            {
                OTActual.ListaItem = POS.ObtenerListaActual();
                


                
            }else
            {
                warning += " Debe ingresar Productos o Servicios y Guardar OT,";
                CheckeoGeneral = false;
                return CheckeoGeneral;
            }

            //**********************************************************************
            //OPERADOR DE SERVICIO ASOCIADO
            //**********************************************************************


            if (ServicioOperador.GetOperarios() != null && !cotizacion)
            {
                OTActual.OperadoresServicios = ServicioOperador.GetOperarios();
            }else if(POS.ContarServicios() > 0 && !cotizacion)
            {
                warning += " debe asociar Operadores a servicios y Guardar OT,";
                CheckeoGeneral = false;
                return CheckeoGeneral;
            }
                
            
                
            
            // Derived values are filled only after every required part passed.
            OTActual.TiempoEstimado = ServicioOperador.GetTotalEstimado();
            OTActual.ValorServicios = POS.CalcularTotalServicios();
            OTActual.IdEstadoOT = ConsultarEstadoOT();
            OTActual.IdSucursal = DataManager.Instance.sucursalActual.id;
            OTActual.ComentarioSalida = comentarioSalida;

            return CheckeoGeneral;
        }


        public void DesabilitarCampos()
        {
            foreach (Campo campo in Campos)
            {
                campo.SetInteractable(false);
            }
        }

        public void HabilitarCampos()
        {
            EstadoOT.interactable = true;
            foreach (Campo campo in Campos)
            {
                campo.SetInteractable(true);
            }
        }

        /// <summary>
        /// Maps dropdown index 0..3 to state id 1..4; any other index falls back to 1. Selecting
        /// index 2 also finalizes the operators' services as a side effect, so calling this is not
        /// read-only.
        /// </summary>
        public int ConsultarEstadoOT()
        {
            if(EstadoOT.value == 0)
            {
                return 1;
            }
            if (EstadoOT.value == 1)
            {
                return 2;
            }
            if (EstadoOT.value == 2)
            {
                ServicioOperador.FinalizarServicios();
                return 3;
            }
            if(EstadoOT.value == 3)
            {
                return 4;
            }
            return 1;
        }
        
        /// <summary>
        /// Voucher precondition. It reads VehiculoActual as last captured by ValidarFormularioOT,
        /// which GenerarVoucher runs first. Kilometer checks accumulate; a missing operator list
        /// returns early. The final state check replaces the whole warning, so if the saved order
        /// is not in state 3 only that message is shown.
        /// </summary>
        public bool ValidarOTCerrada()
        {

            bool CheckeoGeneral = true;
            warning = "Revisar los siguientes valores : ";


            if(VehiculoActual.Kilometraje == 0 || VehiculoActual.Kilometraje == null)
            {
                warning += "Ingrese Kilometraje y luego Guarde OT,";
                CheckeoGeneral = false;
            }

            // Comparing a null Kilometraje yields false, so the negation flags it too; for
            // example, entry 50000 and exit 49000 fails, exit 50000 passes.
            if (VehiculoActual.KilometrajeSalida == null || !(VehiculoActual.KilometrajeSalida >= VehiculoActual.Kilometraje))
            {
                warning += " Revise el kilometraje de salida y luego Guarde OT,";
                CheckeoGeneral = false;
            }

            //**********************************************************************
            //OPERADOR DE SERVICIO ASOCIADO
            //**********************************************************************


            if (ServicioOperador.GetOperarios() != null)
            {
                OTActual.OperadoresServicios = ServicioOperador.GetOperarios();
            }
            else if(POS.ContarServicios() > 0)
            {
                warning += " debe ingresar Operadores de servicios, y Guardar OT,";
                CheckeoGeneral = false;
                return CheckeoGeneral;
            }

            if (ordenConsultada.IdEstadoOT != 3)
            {
                warning = "Debe cambiar el estado de OT a Cerrado y guardar cambios antes generar voucher,";
                CheckeoGeneral = false;
            }

            return CheckeoGeneral;
        }

        /// <summary>
        /// Only state id 3 blocks a quotation; every other state passes.
        /// </summary>
        public bool ValidarOTAbierta()
        {
            bool CheckeoGeneral = true;
            warning = "Revisar los siguientes valores : ";

            if (ordenConsultada.IdEstadoOT == 3)
            {
                warning = "No se puede generar cotizacion sobre OT ya cerrada,";
                CheckeoGeneral = false;
            }

            return CheckeoGeneral;
        }

            /// <summary>
            /// Run when the dropdown moves to the closed index. It refreshes VehiculoActual from
            /// the vehicle handler when that returns one, otherwise keeps the previous capture. A
            /// bad exit mileage returns before the item list is checked, so the warning then lists
            /// only kilometer problems.
            /// </summary>
            public bool ValidarCambioACerrada()
        {

            bool CheckeoGeneral = true;
            warning = "Revisar los siguientes valores : ";

            if (Vehiculo.GetVehiculo() != null)
            {
                VehiculoActual = Vehiculo.GetVehiculo();
            }


            if (VehiculoActual.Kilometraje == 0 || VehiculoActual.Kilometraje == null)
            {
                warning += " Ingrese Kilometraje y luego Guarde OT,";
                CheckeoGeneral = false;
            }

            if (VehiculoActual.KilometrajeSalida == null || !(VehiculoActual.KilometrajeSalida >= VehiculoActual.Kilometraje))
            {
                warning += " Revise el kilometraje de salida y luego Guarde OT,";
                CheckeoGeneral = false;
                return CheckeoGeneral;
            }

            //**********************************************************************
            //PLANILLA DE MATERIALES (POS) LISTA ITEMS 
            //**********************************************************************

            if (POS.ValidarListaConItems() != null)
            {
                OTActual.ListaItem = POS.ValidarListaConItems();
            }
            else
            {
                warning += " Debe ingresar Productos o Servicios y Guardar OT,";
                CheckeoGeneral = false;
                return CheckeoGeneral;
            }



            return CheckeoGeneral;
        }


         /// <summary>
         /// Builds documento for a voucher from OTActual, so ValidarFormularioOT must have run.
         /// Emitter and seller are filled unconditionally; client, cart, plate and solicitante each
         /// add a reason and keep checking, so all missing parts are reported together. The
         /// existing document number is reused when the order has one, so the same document is
         /// modified rather than a second one created.
         /// </summary>
         public bool ValidarVoucherOT()
        {
            documento = new AltaOModificacionDocumentoViewModel();
            bool CheckeoGeneral = true;
            warning = "Revisar los siguientes valores : ";

            PopulateEmisorData();
            PopulateVendedor();

            if(ordenConsultada.NumeroDocumento != null)
            {
                documento.Id = ordenConsultada.NumeroDocumento.Value;
            }

            if (OTActual.RutCliente != null && OTActual.RutCliente != "")
            {
                PopulateCliente();
            }
            else
            {
                warning += "Debe ingresar un rut de Cliente y Guardar OT,";
                CheckeoGeneral = false;
            }

            if (OTActual.ListaItem != null )
            {
                PopulateCarroData();

                
            }
            else
            {
                warning += "Debe agregar al menos un item en el carro y Guardar OT,";
                CheckeoGeneral = false;
            }

            if (VehiculoActual.Patente != "")
            {

            }else
            {
                warning += "Ingrese una Patente y luego Guarde OT,";
                CheckeoGeneral = false;
            }

            if (OTActual.Solicitante != "")
            {
                
            }
            else
            {
                warning += "Ingrese el Solicitante luego Guarde OT,";
                CheckeoGeneral = false;
            }

                // Document type is set even when validation fails; callers only send documento on
                // success.
                documento.IdTipoDocumento = 13;


            return CheckeoGeneral;
        }

        /// <summary>
        /// Same as ValidarVoucherOT but for a quotation: it also rejects an item list with zero
        /// items (returning at once) and sets document type 4.
        /// </summary>
        public bool ValidarCotizacionOT()
        {
            documento = new AltaOModificacionDocumentoViewModel();
            bool CheckeoGeneral = true;
            warning = "Revisar los siguientes valores : ";

            PopulateEmisorData();
            PopulateVendedor();

            if (ordenConsultada.NumeroDocumento != null)
            {
                documento.Id = ordenConsultada.NumeroDocumento.Value;
            }

            if (OTActual.RutCliente != null && OTActual.RutCliente != "")
            {
                PopulateCliente();
            }
            else
            {
                warning += "Debe ingresar un rut de Cliente y Guardar OT,";
                CheckeoGeneral = false;
            }

            if (OTActual.ListaItem != null)
            {
                PopulateCarroData();

                if(documento.ListaItem.Items.Count <= 0)
                {
                    warning += "Debe agregar al menos un item en el carro y Guardar OT,";
                    CheckeoGeneral = false;
                    return CheckeoGeneral;
                }
                


            }
            else
            {
                warning += "Debe agregar al menos un item en el carro y Guardar OT,";
                CheckeoGeneral = false;
            }

            if (VehiculoActual.Patente != "")
            {

            }
            else
            {
                warning += "Ingrese una Patente y luego Guarde OT,";
                CheckeoGeneral = false;
            }

            if (OTActual.Solicitante != "")
            {

            }
            else
            {
                warning += "Ingrese el Solicitante luego Guarde OT,";
                CheckeoGeneral = false;
            }

            documento.IdTipoDocumento = 4;


            return CheckeoGeneral;
        }

        /// <summary>
        /// The document shares the same ListaItem instance as OTActual, so the totals pass also
        /// updates OTActual's item values.
        /// </summary>
        public void PopulateCarroData()
        {
            documento.ListaItem = OTActual.ListaItem;
            CalcularTotalesCarro(documento.ListaItem.Items);
        }

        public void PopulateCliente()
        {

            documento.IdTipoCliente = OTActual.TipoCliente;
            documento.RutReceptor = OTActual.RutCliente;
            documento.NombreReceptor = OTActual.NombreCliente;
            documento.TelefonoReceptor = OTActual.TelefonoCliente;
            documento.DireccionReceptor = OTActual.DireccionCliente;
            documento.ComunaReceptor = OTActual.ComunaCliente;
            documento.CiudadReceptor = OTActual.CiudadCliente;
            documento.EmailReceptor = OTActual.EmailCliente;
        }

        /// <summary>
        /// Seller is the order's supervisor, as set by AsignarSupervisor.
        /// </summary>
        public void PopulateVendedor()
        {

            documento.IdVendedor = OTActual.IdSupervisor;
            documento.NombreVendedor = DataManager.Instance.ObtenerNombreColaboradorPorId(OTActual.IdSupervisor);
        }

        /// <summary>
        /// Emitter data comes from DataManager's CasaMatriz company, while the branch id is the
        /// current branch.
        /// </summary>
        public void PopulateEmisorData()
        {
            
            Empresa e = DataManager.Instance.CasaMatriz;

            documento.IdSucursal = DataManager.Instance.sucursalActual.id;
            documento.RutEmisor = e.rut_empresa;
            documento.NombreEmisor = e.razon_social;
            documento.GiroEmisor = e.razon_social;
            documento.DireccionEmisor = e.direccion.direccion;
            documento.ComunaEmisor = e.direccion.comuna;
            documento.CiudadEmisor = e.direccion.ciudad;
            documento.TelefonoEmisor = e.contacto.telefono_principal;
            documento.EmailEmisor = e.contacto.email;
        }

        /// <summary>
        /// Item values are treated as tax-included: the gross sum is divided by 1.19 to get the
        /// net, rounded to 2 decimals, and IVA is the remainder. Example: total 11900 gives NETO
        /// 10000.00 and IVA 1900.00. Because IVA is TOTAL minus the rounded NETO, the three values
        /// always add up exactly.
        /// </summary>
        public void CalcularTotalesCarro(List<Item> _listaActual)
        {
            decimal total = 0, descuentos = 0;

            foreach (Item item in _listaActual)
            {
                CalcularValorItem(item);
                total += item.ValorTotal;
                descuentos += item.DescuentoTotal.Value;
            }
                TOTAL_DESCUENTOS = descuentos;
                TOTAL = total; //19% IVA + TOTAL

                NETO = decimal.Round(total / 1.19m, 2);
                IVA = TOTAL - NETO;

                documento.Neto = NETO;
                documento.Total = TOTAL;
                documento.Iva = IVA;
                documento.TotalDescuentos = TOTAL_DESCUENTOS;
        }

        /// <summary>
        /// Writes both totals onto the item itself. Example: price 1000, unit discount 100,
        /// quantity 3 gives DescuentoTotal 300 and ValorTotal 2700; a null unit discount counts as
        /// 0.
        /// </summary>
        public void CalcularValorItem(Item item)
        {
            decimal valorDescontado = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
            item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
            item.ValorTotal = valorDescontado * item.Cantidad;
        }

        /// <summary>
        /// Save path: validate, store a print copy, push stock changes unless quoting or GetStock
        /// returns null, then send OTActual to the API. On failure only the warning modal is shown
        /// and nothing is sent.
        /// </summary>
        public void GenerarOT()
        {

            if (ValidarFormularioOT())
            {
                GuardarOTParaImpresion();

                if (POS.GetStock(DataManager.Instance.sucursalActual.id,OTActual.NumeroDocumento) != null && !cotizacion)
                {
                    Debug.Log(POS.GetStock(DataManager.Instance.sucursalActual.id, OTActual.NumeroDocumento));
                    ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id, OTActual.NumeroDocumento));
                }
                else
                {
                    Debug.LogWarning("Lista sin cambios!");
                }

                
                ApiController.Instance.CrearOModificarOrdenDeTrabajo(OTActual);

            }
            else
            {
                warning = warning.TrimEnd(',') + ".";
                Modal.Raise(warning);
            }
            
            
        }

        /// <summary>
        /// Stores a copy rather than OTActual itself, so later edits to the form do not change what
        /// gets printed.
        /// </summary>
        public void GuardarOTParaImpresion()
        {
            DataManager.Instance.OTActual = CopiarOTActual(OTActual);
            BotonImprimirOT.SetActive(true);
        }

        public void InscribirDocumentoAOT()
        {
            // Links the document DataManager currently holds to the loaded order; that document
            // must already have an Id.
            ApiController.Instance.AsignarDocumentoAOrden(ordenConsultada.Id, DataManager.Instance.documentoConsultado.Id.Value);
        }


        /// <summary>
        /// Three checks in order: the form itself, the closed-order rules, then the document
        /// fields; the first failing one shows its warning, with the trailing comma turned into a
        /// period (for example "...Guardar OT," becomes "...Guardar OT.").
        /// </summary>
        public void GenerarVoucher()
        {
            //CrearDocumentoDeVoucher
            if (ValidarFormularioOT())
            {
                if (ValidarOTCerrada())
                {
                    if (ValidarVoucherOT())
                    {
                        Debug.Log("GENERAR DOCUMENTO DE VOUCHER");
                        ApiController.Instance.CrearOModificarDocumento(documento);
                    }
                    else
                    {
                        warning = warning.TrimEnd(',') + ".";
                        Modal.Raise(warning);
                    }
                }else
                {
                    warning = warning.TrimEnd(',') + ".";
                    Modal.Raise(warning);
                }

            }
            else
            {
                warning = warning.TrimEnd(',') + ".";
                Modal.Raise(warning);
            }
        }
        /// <summary>
        /// Builds a new model with its own item list and operator list, so the stored copy does not
        /// share those lists with OTActual. When the source has no items, the copy gets a ListaItem
        /// whose Items is null.
        /// </summary>
        public AltaOrdenDeTrabajoViewModel CopiarOTActual(AltaOrdenDeTrabajoViewModel otActual)
        {
            return new AltaOrdenDeTrabajoViewModel
            {
                Id = otActual.Id,
                NumeroDocumento = otActual.NumeroDocumento,
                RutCliente = otActual.RutCliente,
                NombreCliente = otActual.NombreCliente,
                TipoCliente = otActual.TipoCliente,
                DireccionCliente = otActual.DireccionCliente,
                ComunaCliente = otActual.ComunaCliente,
                CiudadCliente = otActual.CiudadCliente,
                TelefonoCliente = otActual.TelefonoCliente,
                TelefonoSecundarioCliente = otActual.TelefonoSecundarioCliente,
                EmailCliente = otActual.EmailCliente,
                IdVehiculo = otActual.IdVehiculo,
                PatenteVehiculo = otActual.PatenteVehiculo,
                Kilometraje = otActual.Kilometraje,
                Marca = otActual.Marca,
                Modelo = otActual.Modelo,
                Year = otActual.Year,
                Chassis = otActual.Chassis,
                Version = otActual.Version,
                Motor = otActual.Motor,
                Faire = otActual.Faire,
                Faceite = otActual.Faceite,
                Fcomb = otActual.Fcomb,
                Color = otActual.Color,
                Trasera = otActual.Trasera,
                Delantera = otActual.Delantera,
                ProximoServicio = otActual.ProximoServicio,
                KilometrajeSalida = otActual.KilometrajeSalida,
                IdEstadoOT = otActual.IdEstadoOT,
                Comentario = otActual.Comentario,
                ComentarioSalida = otActual.ComentarioSalida,
                FechaEntrada = otActual.FechaEntrada,
                FechaSalida = otActual.FechaSalida,
                IdSupervisor = otActual.IdSupervisor,
                TiempoEstimado = otActual.TiempoEstimado,
                ValorServicios = otActual.ValorServicios,
                IdSucursal = otActual.IdSucursal,
                ListaItem = new ListaItem
                {
                    Items = otActual.ListaItem?.Items?.Select(item => new Item
                    {
                        Id = item.Id,
                        CodigoInterno = item.CodigoInterno,
                        Descripcion = item.Descripcion,
                        Cantidad = item.Cantidad,
                        PrecioUnitario = item.PrecioUnitario,
                        DescuentoTotal = item.DescuentoTotal,
                        ValorTotal = item.ValorTotal,
                        IdTipoItem = item.IdTipoItem
                    }).ToList()
                },
                OperadoresServicios = otActual.OperadoresServicios.Select(op => new OperadorServicio
                {
                    IdOperador = op.IdOperador,
                    IdServicio = op.IdServicio
                }).ToList(),
                Solicitante = otActual.Solicitante
            };
        }

        /// <summary>
        /// Null slots in the Botones array are skipped.
        /// </summary>
        public void DesactivarBotones()
        {
            foreach(GameObject boton in Botones)
            {
                if (boton != null)
                {
                    boton.SetActive(false);
                }
                
            }
        }

    }
