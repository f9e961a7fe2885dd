using UnityEngine;

/// <summary>
/// The bike: reads the GameManager's F/S/R/L buttons, rides forward along z, grows the road and the
/// traffic every blockLength ridden, and reports crashes and close overtakes of the bot cars (tag Car).
/// </summary>
public class PlayerMotoController : MonoBehaviour
{
    [Header ("Характеристики")]
    public float maxSpeed;
    public float acceleration;
    public float handling;
    public float prestige;
    public float speed; // Текущая скорость, единиц по z в секунду
    [Header ("Длина блока дороги")]
    public float blockLength;

    private GameManager manager;
    private MapGenerator map;
    private float ridden; // Пройдено с последнего блока

	void Start () 
    {
        manager = FindObjectOfType<GameManager>();
        map = FindObjectOfType<MapGenerator>();
    }

    void Update ()
    {
        // The ride ends with the race, whether by a crash or by the timed mode's timeout.
        if (!manager.panel_Game.activeSelf)
        {
            return;
        }
        if (manager.f)
        {
            speed = Mathf.Min(speed + acceleration * Time.deltaTime, maxSpeed);
        }
        if (manager.s)
        {
            speed = Mathf.Max(speed - acceleration * Time.deltaTime, 0f);
        }
        float side = ((manager.r ? 1f : 0f) - (manager.l ? 1f : 0f)) * handling * Time.deltaTime;
        Vector3 from = transform.position;
        transform.position = new Vector3(from.x + side, from.y, from.z + speed * Time.deltaTime);

        // A car reached in this frame: less than 1.5 to the side is a crash, up to 3 a close overtake.
        foreach (GameObject car in GameObject.FindGameObjectsWithTag("Car"))
        {
            Vector3 c = car.transform.position;
            if (c.z > from.z && c.z <= transform.position.z)
            {
                float gap = Mathf.Abs(c.x - transform.position.x);
                if (gap < 1.5f)
                {
                    speed = 0f;
                    manager.Loose();
                    return;
                }
                if (gap < 3f)
                {
                    manager.Overtaking();
                }
            }
        }

        ridden += transform.position.z - from.z;
        while (ridden >= blockLength)
        {
            ridden -= blockLength;
            map.Spawn();
            map.CarSpawn();
        }
    }
}
