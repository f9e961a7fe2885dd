/*
 * Lays the road as a chain of random terrain blocks of the theme stored in PlayerPrefs "currmap"
 * (0 Winter, 1 Grass, 2 Desert, 3 Jungle) and places traffic cars ahead of the player. Start finds
 * the object tagged "Player" and lays six blocks; each later Spawn call appends one more block,
 * starting 20 units past the point taken from the previous block's fourth child.
 */
using UnityEngine;

public class MapGenerator : MonoBehaviour 
{
    [Header ("Блоки террейна Джунгли")]
    public GameObject[] block_Jungle;
    [Header ("Блоки террейна Winter")]
    public GameObject[] block_Winter;
    [Header ("Блоки террейна Desert")]
    public GameObject[] block_Desert;
    [Header ("Блоки террейна Grass")]
    public GameObject[] block_Grass;
    [Header ("Машины")]
    public GameObject[] botsCar;

    private Transform player;
    private Vector3 spawnPoint = Vector3.zero; // Точка спавна нового сегмента
    /// <summary>
    /// Lane x positions: the first two are on the positive side, the last two on the negative side.
    /// </summary>
    private float[] line = new float[]{2.5f, 6.5f, -2.5f, -6.5f}; // Линия на которой могут находиться машины

	void Start () 
    {
        player = GameObject.FindGameObjectWithTag("Player").transform;

        for(int i = 0; i < 6; i++)
        {
            Spawn();
        }
	}

    /// <summary>
    /// A currmap outside 0 to 3 spawns nothing and leaves spawnPoint unchanged; spawnPoint starts
    /// at zero, so the first block sits at z 20.
    /// </summary>
    public void Spawn()
    {
        if(PlayerPrefs.GetInt("currmap") == 3)
        {   
            GameObject block = Instantiate(block_Jungle[Random.Range(0, block_Jungle.Length)], new Vector3(spawnPoint.x, spawnPoint.y, spawnPoint.z + 20f), Quaternion.Euler(270f, -90f, 0f));
            // Each block prefab needs at least four children; the fourth marks where the next
            // block attaches.
            spawnPoint = block.transform.GetChild(3).position;
             
        }

        if (PlayerPrefs.GetInt("currmap") == 0)
        {
            GameObject block = Instantiate(block_Winter[Random.Range(0, block_Winter.Length)], new Vector3(spawnPoint.x, spawnPoint.y, spawnPoint.z + 20f), Quaternion.Euler(270f, -90f, 0f));
            spawnPoint = block.transform.GetChild(3).position;
        }

        if (PlayerPrefs.GetInt("currmap") == 2)
        {
            GameObject block = Instantiate(block_Desert[Random.Range(0, block_Desert.Length)], new Vector3(spawnPoint.x, spawnPoint.y, spawnPoint.z + 20f), Quaternion.Euler(270f, -90f, 0f));
            spawnPoint = block.transform.GetChild(3).position;
        }

        if (PlayerPrefs.GetInt("currmap") == 1)
        {
            GameObject block = Instantiate(block_Grass[Random.Range(0, block_Grass.Length)], new Vector3(spawnPoint.x, spawnPoint.y, spawnPoint.z + 20f), Quaternion.Euler(270f, -90f, 0f));
            spawnPoint = block.transform.GetChild(3).position;
        }
    }


    /// <summary>
    /// Spawns cars 150 to 300 units ahead of the player, each in a random lane shifted right by up
    /// to 1 unit.
    /// </summary>
    public void CarSpawn()
    {
        if (PlayerPrefs.GetInt("GameMode") == 2)
        {
            // Random.Range is redrawn on every loop check, so the car count varies from 0 up to 4.
            for (int i = 0; i < Random.Range(0, 5); i++)
            {
                int n = Random.Range(0, 2);
                if (n == 0)
                {
                    // Integer Random.Range excludes the upper bound, so this picks lane 2.5 or
                    // 6.5.
                    Instantiate(botsCar[Random.Range(0, botsCar.Length)], new Vector3(line[Random.Range(0, 2)] + Random.Range(0f, 1f), 0f, player.position.z + Random.Range(150f, 300f)), Quaternion.Euler(0f, 0f, 0f));
                }
                else
                {
                    // In GameMode 2, cars on the negative-side lanes are turned 180 degrees,
                    // facing the opposite way; in other modes all cars face forward.
                    Instantiate(botsCar[Random.Range(0, botsCar.Length)], new Vector3(line[Random.Range(2, 4)] + Random.Range(0f, 1f), 0f, player.position.z + Random.Range(150f, 300f)), Quaternion.Euler(0f, 180f, 0f));
                }
            }
        }
        else
        {
            for (int i = 0; i < Random.Range(0, 5); i++)
            {
                int n = Random.Range(0, 2);
                if (n == 0)
                {
                    Instantiate(botsCar[Random.Range(0, botsCar.Length)], new Vector3(line[Random.Range(0, 2)] + Random.Range(0f, 1f), 0f, player.position.z + Random.Range(150f, 300f)), Quaternion.Euler(0f, 0f, 0f));
                }
                else
                {
                    Instantiate(botsCar[Random.Range(0, botsCar.Length)], new Vector3(line[Random.Range(2, 4)] + Random.Range(0f, 1f), 0f, player.position.z + Random.Range(150f, 300f)), Quaternion.Euler(0f, 0f, 0f));
                }
            }
        }

    }
}
