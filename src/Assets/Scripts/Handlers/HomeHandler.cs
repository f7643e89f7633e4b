/*
 * Fills the home screen. Start and every Update write the local time, Start shows the app version,
 * and Landing sets the branch from the logged-in credentials before MostrarCredenciales reads that
 * branch's name and plaza.
 */
using System;
using TMPro;
using UnityEngine;

public class HomeHandler : MonoBehaviour
{
    public TMP_Text IdCliente, Cargo, Sucursal, PlazaActual, FechaYHora, Nombre;
    private DateTime fechaActual;
    public TMP_Text versionText;

    private void Start()
    {
        RefrescarHora();

        if (versionText != null)
        {
            versionText.text = "Version: " + Application.version;
        }
        else
        {
            Debug.LogWarning("El campo versionText no está asignado.");
        }
    }

    public void Landing()
    {
        DataManager.Instance.AsignarSucursal(DataManager.Instance.Credenciales.id_sucursal);
        MostrarCredenciales();
    }

    void Update()
    {
        RefrescarHora();
    }

    public void RefrescarHora()
    {
        fechaActual = DateTime.Now;
        // Uses the current culture's default date format; rewriting it every frame keeps the
        // seconds live.
        FechaYHora.text = "Hora : " + fechaActual.ToString();
    }

    public void MostrarCredenciales()
    {
        CredencialesColaborador credenciales = DataManager.Instance.Credenciales;

        // Null credentials leave every label unchanged.
        if (credenciales != null)
        {
            IdCliente.text = "Id : " + credenciales.id.ToString();
            Cargo.text = "Cargo : " + credenciales.cargo.ToString();
            Sucursal.text = "Sucursal : " + DataManager.Instance.sucursalActual.Nombre;
            PlazaActual.text = "Plaza : " + DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(DataManager.Instance.sucursalActual.id);
            Nombre.text = "Nombre : " + credenciales.nombre.ToString();
        }
    }
}
