using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "SOMaze", menuName = "SO/SOMaze")]
public class SOMaze : ScriptableObject
{
    [SerializeField] public int mapSizeX = 17;
    [SerializeField] public int mapSizeY = 17;
    public int   centerX;
    public int   centerY;
    public Vector2Int   entry = new Vector2Int();               //Posición de entrada del mapa
    public Vector2Int   initialPosition = new Vector2Int();     //Posición inicial del jugador    
    public Vector2Int   exit1 = new Vector2Int();               //Posición del Pasillo de la salida 
    public Vector2Int   exit2 = new Vector2Int();               //Posición de la salida principal, donde se pondrá la Laser-Puerta

    //Las posiciones.x  e y varían del (-8 a 8, -8 a 8), por ello cuadran con el centro del mapa  (0,0) y no es necesario centrar las proyecciones de los muros.

    public  Vector2Int Boss1 = new Vector2Int();               //Posición para el boss
    public  Vector2Int Boss2 = new Vector2Int();               //Posición para el boss

    //Variables para controlar el laberinto
    [SerializeField]
    public Dictionary<Vector2Int, int> Tiles = new Dictionary<Vector2Int, int>();
    public List<Vector2Int> EnemyTiles = new List<Vector2Int>();
    public List<Vector2Int>  perimeterPositions = new List<Vector2Int>();
    public List<Vector2Int >interiorTiles = new List<Vector2Int>();
    public Dictionary<Vector2Int, List<Vector2Int>> tileNeighbors = new Dictionary<Vector2Int, List<Vector2Int>>();
}
