/*
 * Binds a vehicle form made of Campo fields to the Vehiculo held in vActual. The fields are filled
 * either from the vehicle that DataManager holds after a lookup or from a work order.
 * ValidarVehiculo reads them back into vActual, and GetVehiculo returns that object or raises the
 * Modal event with the collected warnings. Plate lookups are sent through the ApiController
 * singleton, and CheckPatente controls whether the lookup button can be used.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VehiculoHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;
    [Header("Datos Vehiculo")]
    [Space]
    [SerializeField] private Campo Patente_field;
    [SerializeField] private Campo Kilometraje_field;
    [SerializeField] private Campo Kilometraje_Salida_field;
    [SerializeField] private Campo ProximoServicio_field;
    [SerializeField] private Campo Marca_field;
    [SerializeField] private Campo Year_field;
    [SerializeField] private Campo Version_field;
    [SerializeField] private Campo Modelo_field;
    [SerializeField] private Campo Motor_field;
    [SerializeField] private Campo Chassis_field;
    [SerializeField] private Campo Color_field;
    [SerializeField] private Campo Delantera_field;
    [SerializeField] private Campo Trasera_field;
    [SerializeField] private Campo FAire_field;
    [SerializeField] private Campo FAceite_field;
    [SerializeField] private Campo FCabina_field;
    [SerializeField] private Campo FComb_field;
    /// <summary>
    /// Campos is the set that is cleared and toggled in bulk, while populate and validate work
    /// through the individual fields above.
    /// </summary>
    [SerializeField] private Campo[] Campos;

    public TMP_InputField[] inputFields;

    public GameEventStringSO ConsultarPatente;
    public Button BotonConsulta;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// LimpiarVehiculo replaces this with a new instance, and PopulateVehiculo replaces it with
    /// DataManager's VehiculoConsultado. Vehiculo is a reference type, since GetVehiculo can return
    /// null, so after PopulateVehiculo any edits made by ValidarVehiculo also change that shared
    /// object.
    /// </summary>
    public Vehiculo vActual = new Vehiculo();
    /// <summary>
    /// Rebuilt at the start of every ValidarVehiculo call and shown only when GetVehiculo finds the
    /// data invalid.
    /// </summary>
    private string warning;
    public OTHandler OTHandler;

    private void Start()
    {
        LimpiarVehiculo();
    }

    /// <summary>
    /// Starts over with a fresh Vehiculo, blanks the plate and every field in Campos, and clears
    /// OutText.
    /// </summary>
    public void LimpiarVehiculo()
    {
        vActual = new Vehiculo();
        Patente_field.LimpiarInput();
        LimpiarFormulario();
    }

    /// <summary>
    /// The lookup button is enabled only for a non-empty plate; null or "" shows the required-plate
    /// message and disables it.
    /// </summary>
    public void CheckPatente(string _patente)
    {
        if (!string.IsNullOrEmpty(_patente))
        {
            OutText.text = "";
            BotonConsulta.interactable = true;
        }
        else
        {
            OutText.text = "Patente es obligatoria";
            BotonConsulta.interactable = false;
        }
    }
    /// <summary>
    /// Only hands the request to ApiController; this method does not fill any field itself.
    /// </summary>
    public void ConsultarPatenteIngresada()
    {
        ApiController.Instance.ObtenerVehiculoPorPatente(Patente_field.GetInput());
    }
    public void ConsultarPatentePorId(int id)
    {
        ApiController.Instance.ObtenerVehiculoPorId(id);
    }
    /// <summary>
    /// Fills Kilometraje_Salida as well, which PopulateVehiculo leaves untouched. vActual is not
    /// changed here, so these values reach it only when ValidarVehiculo reads the fields back.
    /// OTHandler.CompletarTarea runs after all fields are set.
    /// </summary>
    public void PopulateVehiculoConOT(OrdenDeTrabajo ot)
    {
        Patente_field.SetInput(ot.Patente);
        ProximoServicio_field.SetInput(ot.ProximoServicio.ToString());
        Kilometraje_field.SetInput(ot.Kilometraje.ToString());
        Kilometraje_Salida_field.SetInput(ot.KilometrajeSalida.ToString());
        Marca_field.SetInput(ot.Marca);
        Year_field.SetInput(ot.Year.ToString());
        Version_field.SetInput(ot.Version);
        Modelo_field.SetInput(ot.Modelo);
        Motor_field.SetInput(ot.Motor);
        Chassis_field.SetInput(ot.Chassis);
        Color_field.SetInput(ot.Color);
        Delantera_field.SetInput(ot.Delantera);
        Trasera_field.SetInput(ot.Trasera);
        FAire_field.SetInput(ot.Faire);
        FAceite_field.SetInput(ot.Faceite);
        FCabina_field.SetInput(ot.FCabina);
        FComb_field.SetInput(ot.FComb);
        this.OTHandler.CompletarTarea();
    }
    public void PopulateVehiculo()
    {
        // Takes DataManager's object as vActual itself, not a copy.
        this.vActual = DataManager.Instance.VehiculoConsultado;
        Patente_field.SetInput(this.vActual.Patente);
        ProximoServicio_field.SetInput(this.vActual.ProximoServicio.ToString());
        Kilometraje_field.SetInput(this.vActual.Kilometraje.ToString());
        Marca_field.SetInput(this.vActual.Marca);
        Year_field.SetInput(this.vActual.Year.ToString());
        Version_field.SetInput(this.vActual.Version);
        Modelo_field.SetInput(this.vActual.Modelo);
        Motor_field.SetInput(this.vActual.Motor);
        Chassis_field.SetInput(this.vActual.Chassis);
        Color_field.SetInput(this.vActual.Color);
        Delantera_field.SetInput(this.vActual.Delantera);
        Trasera_field.SetInput(this.vActual.Trasera);
        FAire_field.SetInput(this.vActual.Faire);
        FAceite_field.SetInput(this.vActual.Faceite);
        FCabina_field.SetInput(this.vActual.Fcabina);
        FComb_field.SetInput(this.vActual.Fcomb);
    }

    public bool ValidarVehiculo()
    {
        // Each failed check sets flag to false and appends to warning instead of returning, so
        // every problem is reported together.
        bool flag = true;
        warning = "Revisar los siguientes valores : ";
        // Both mileage fields and the next-service field are read with GetValue, while the plate,
        // year and text fields use GetInput.
        string tempK = Kilometraje_field.GetValue();
        string tempK2 = Kilometraje_Salida_field.GetValue();
        string tempP = ProximoServicio_field.GetValue();
        string tempY = Year_field.GetInput();
        string patente = Patente_field.GetInput();

        if (!string.IsNullOrEmpty(patente)  && patente != "")
        {
            this.vActual.Patente = patente;
        }
        else
        {
            flag = false;
            warning += " Debe ingresar una Patente,";
        }
            
        // An empty numeric field skips its check and leaves the previous vActual value in place. A
        // non-integer value also leaves it unchanged, but marks the result invalid.
        if (tempK != "")
        {
            int result;
            if (int.TryParse(tempK, out result))
            {
                vActual.Kilometraje = result;
            }
            else
            {
                warning += "Kilometraje debe ser un número válido, ";
                flag = false;
            }
        }

        if (tempP != "")
        {
            int result;
            if (int.TryParse(tempP, out result))
            {
                vActual.ProximoServicio = result;
            }
            else
            {
                warning += "Proximo Servicio debe ser un número válido, ";
                flag = false;
            }
        }

        if (tempK2 != "")
        {
            int result;
            if (int.TryParse(tempK2, out result))
            {
                vActual.KilometrajeSalida = result;
            }
            else
            {
                warning += "Kilometraje Salida debe ser un número válido, ";
                flag = false;
            }
        }
            
        // The year is parsed as a short: "2019" is accepted, but "70000" is larger than 32767 and
        // fails.
        if (tempY != "")
        {
            short result;
            if (short.TryParse(tempY, out result))
            {
                vActual.Year = result;
            }
            else
            {
                warning += "Year '" + tempY + "' no es válido.";
                flag = false;
            }
        }
            
        // The text fields are copied on every call, even when flag is already false, so vActual
        // holds them whatever the outcome.
        vActual.Marca = Marca_field.GetInput();
        vActual.Version = Version_field.GetInput();
        vActual.Modelo = Modelo_field.GetInput();
        vActual.Motor = Motor_field.GetInput();
        vActual.Chassis = Chassis_field.GetInput();
        vActual.Color = Color_field.GetInput();
        vActual.Faire = FAire_field.GetInput();
        vActual.Faceite = FAceite_field.GetInput();
        vActual.Fcabina = FCabina_field.GetInput();
        vActual.Fcomb = FComb_field.GetInput();
        vActual.Trasera = Trasera_field.GetInput();
        vActual.Delantera = Delantera_field.GetInput();

        return flag;

    }

    /// <summary>
    /// Locks the plate field, every Campo and the lookup button.
    /// </summary>
    public void DesabilitarCampos()
    {
        this.Patente_field.SetInteractable(false);

        foreach (Campo c in Campos)
        {
            c.SetInteractable(false); ;
        }
        this.BotonConsulta.interactable = false;
    }

    /// <summary>
    /// Re-enables the lookup button without checking the plate, unlike CheckPatente.
    /// </summary>
    public void HabilitarCampos()
    {
        this.Patente_field.SetInteractable(true);
        foreach (Campo c in Campos)
        {
            c.SetInteractable(true); ;
        }
        this.BotonConsulta.interactable = true;
    }

    /// <summary>
    /// On success this returns vActual itself, not a copy. On failure it replaces the last
    /// character of warning with a period, sends the message through Modal and returns null, so
    /// callers must check for null.
    /// </summary>
    public Vehiculo GetVehiculo()
    {
        if (ValidarVehiculo())
        {
            
            return vActual;
        }else
        {
            warning = warning.Substring(0,warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
            return null;
        }
    }
    
    /// <summary>
    /// Resets only the Campos array and the status text; the plate field is cleared separately in
    /// LimpiarVehiculo.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach(Campo c in Campos)
        {
            c.LimpiarInput();
        }
        OutText.text = "";
    }

    /// <summary>
    /// Shows the given text in the status label.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        OutText.text = _string;
    }

}
