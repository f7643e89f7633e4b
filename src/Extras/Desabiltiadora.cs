using UnityEngine;

public class Desabiltiadora : MonoBehaviour
{
    public SOCargo[] cargosPermitidos; // Lista de cargos que pueden ver el elemento
     // Función que verifica los cargos y desactiva si es necesario
    public void VerificarCredenciales()
    {
        // Verificamos si el DataManager y sus credenciales están disponibles
        if (DataManager.Instance == null || DataManager.Instance.Credenciales == null)
        {
            gameObject.SetActive(false); // Si no hay credenciales, desactivamos el elemento
            return;
        }
        string cargoUsuario = DataManager.Instance.Credenciales.cargo; // Cargo del usuario actual
        bool tienePermiso = false; // Bandera para controlar los permisos
        foreach (SOCargo soCargo in cargosPermitidos) // Iteramos sobre los cargos permitidos
        {
            if (soCargo != null && soCargo.Cargo == cargoUsuario)
            {
                tienePermiso = true;
                break; // Si tiene el cargo permitido, no necesitamos seguir buscando
            }
        }
        if (!tienePermiso)
        {
            gameObject.SetActive(false); // Desactivamos si el usuario no tiene un cargo permitido
        }
    }
}
