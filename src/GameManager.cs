/*
 * Runs one riding session from start to result screen. Start spawns the player vehicle chosen in
 * PlayerPrefs "currCar", copies that car's stored stats onto its PlayerMotoController, and starts
 * the Scorer loop; when "GameRegime" is 2 it also shows the timer panel and starts the Timer loop.
 * Scorer refreshes the HUD every 0.1 s and turns overtakes reported through Overtaking into
 * combo-scaled points. Loose ends the run: it stops both loops, fills the crash or timed result
 * panel, adds the earned money to "money" in PlayerPrefs, then OpenBtn shows the buttons and Delay
 * freezes the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour 
{
    [Header ("Машины Игрока")]
    public GameObject[] PlayerCars;
    [Header ("Иконка Скорости")]
    public Text Speed_icone;
    [Header ("Иконка Дистанции")]
    public Text Distance_icone;
    [Header ("Иконка Очков")]
    public Text Score_icone;
    [Header ("Иконка Комбо")]
    public Text Combo_icone;
    [Header ("Иконка общий счет")]
    public Text totalScore; 
    [Header ("Иконка Дистанции")]
    public Text totaltDist; 
    [Header ("Иконка очков обгонов")]
    public Text TextOverTakes;
    [Header ("Иконка заработанных денег")]
    public Text earnMoney; 
    [Header ("Панели")]
    public GameObject panel_Game;
    public GameObject panel_Win;
    public GameObject panel_Win_Crash;
    public GameObject panel_Win_Time;
    [Header ("Кнопки С Задержкой")]
    public GameObject btn_menu;
    public GameObject btn_replay;
    public GameObject btn_Earn;
    [Header ("Таймер")]
    public GameObject Panel_Timer;
    public Text Text_Timer;
    public Text Text_maxDistance;
    public Text winlostDist;
    /// <summary>
    /// Counted down one per second by Timer and raised by 20 each time Scorer sees a distance
    /// checkpoint reached.
    /// </summary>
    private float time = 20f; // Текущее время таймера
    /// <summary>
    /// Measured from initialDistance, not from the start of the road, and raised by 100 per
    /// checkpoint.
    /// </summary>
    private int maxDistance; // Максимальная дистанция
    [Header ("Панель Таймера")]
    public Text Time_totaldistance;
    public Text Time_hightDist;
    public Text Time_newCallenge;
    public Text Time_money;
    [Header ("Панель Крэша")]
    public Text YourScore;
    public GameObject blood;
    private GameObject player; // Наш игрок
    private PlayerMotoController pl_controller; // контроллер
    public Text doubleMoney;
    //ПрограмныеПеременные
    private bool HightSpeed;
    /// <summary>
    /// Grows by 0.1 on each Scorer tick at top speed and drops to 0 on any tick below it.
    /// </summary>
    private float comboMultiplier;
    /// <summary>
    /// Pending overtake points: set to 100 by Overtaking and cleared only on a tick at top speed,
    /// so a pass made while slower waits until top speed is reached.
    /// </summary>
    private int AdditionalScore;
    private byte alpha;
    private float pos;

    private float totalDistance;
    private float totalscore;
    /// <summary>
    /// Z position where the current checkpoint leg began; 0 until the first checkpoint.
    /// </summary>
    private float initialDistance;

    private int CloseOvertakes;
    private int totalMoney;
    public GameObject doublemoneytext;
    public bool f;
    public bool s;
    public bool r;
    
    public bool l;
    private bool WinLost;

	void Start () 
    {
        // Time.timeScale is global and Delay sets it to 0 at the end of a run, so a reloaded scene
        // must restore it here.
        Time.timeScale = 1f;

        player = Instantiate(PlayerCars[PlayerPrefs.GetInt("currCar")], new Vector3(0f, 0f, 10f), Quaternion.identity);
        pl_controller = player.GetComponent<PlayerMotoController>();
        // Stats are stored per car index, e.g. with currCar 2 the keys are "MaxSpeedCar2",
        // "AccelerationCar2" and so on.
        pl_controller.maxSpeed = PlayerPrefs.GetInt("MaxSpeedCar"+PlayerPrefs.GetInt("currCar"));
        pl_controller.acceleration = PlayerPrefs.GetInt("AccelerationCar" + PlayerPrefs.GetInt("currCar"));
        pl_controller.handling = PlayerPrefs.GetInt("HandlingCar" + PlayerPrefs.GetInt("currCar"));
        pl_controller.prestige = PlayerPrefs.GetInt("PrestigeCar" + PlayerPrefs.GetInt("currCar"));

        StartCoroutine("Scorer");

        if (PlayerPrefs.GetInt("GameRegime") == 2)
        {
            Panel_Timer.SetActive(true);
            // First target per map is 1000; after that it is the stored value plus 100, e.g. a
            // stored 1100 gives 1200.
            maxDistance = (PlayerPrefs.GetInt("maxdistance" + PlayerPrefs.GetInt("currmap")) == 0 ? (PlayerPrefs.GetInt("maxdistance" + PlayerPrefs.GetInt("currmap")) + 1000) : (PlayerPrefs.GetInt("maxdistance" + PlayerPrefs.GetInt("currmap")) + 100));
            StartCoroutine("Timer");
        }
        else
        {
            Panel_Timer.SetActive(false);
        }

    }

    /// <summary>
    /// Runs once per 0.1 s by starting a fresh copy of itself at the end instead of looping, so
    /// StopCoroutine("Scorer") ends the chain.
    /// </summary>
    IEnumerator Scorer ()
    {
        yield return new WaitForSeconds(0.1f);
        if (pl_controller.speed >= pl_controller.maxSpeed)
        {
                HightSpeed = true;
                comboMultiplier += 0.1f;
                // Shown score is z times prestige plus the banked combo points in totalscore.
                Score_icone.text = Mathf.Round(player.transform.position.z * pl_controller.prestige + totalscore).ToString();
                if (AdditionalScore != 0)
                {
                    // Example: multiplier 0.9 before this tick becomes 1.0, so 100 pending points
                    // add 100 to totalscore and show "+100".
                    totalscore += AdditionalScore * comboMultiplier;
                    Combo_icone.text = "+" + Mathf.Round(AdditionalScore * comboMultiplier).ToString();
                    Combo_icone.GetComponent<RectTransform>().localPosition = new Vector3(0f, -100f, 0f);
                    Combo_icone.color = new Color32(247, 99, 0, 255);
                    alpha = 255;
                    pos = -200f;
                }
            AdditionalScore = 0;
        }
        else
        {
            comboMultiplier = 0;
        }
        
        totalDistance = player.transform.position.z;

        // The shown speed is the controller speed plus 24.
        Speed_icone.text = Mathf.RoundToInt(pl_controller.speed + 24f).ToString() + " Km/h";
        // Converts z to kilometres with one decimal: z = 1234 gives round(12.34) = 12, then 1.2
        // Km.
        Distance_icone.text = (Mathf.Round(player.transform.position.z / 100) / 10).ToString() + " Km";
        Text_maxDistance.text = Mathf.RoundToInt(player.transform.position.z - initialDistance) + " / " + maxDistance;
        if(PlayerPrefs.GetInt("GameRegime") == 2)
        {
            // On reaching the target the target is saved, the next leg starts from here 100
            // longer, and 20 s are added to the clock.
            if( player.transform.position.z - initialDistance >= maxDistance && !WinLost)
            {
                PlayerPrefs.SetInt("maxdistance" + PlayerPrefs.GetInt("currmap"), maxDistance);
                maxDistance += 100;
                initialDistance = player.transform.position.z;
                time += 20f;
            }
        }

        StartCoroutine("Scorer");
    }


    /// <summary>
    /// A second pass before the next top-speed tick still leaves only 100 pending, but every pass
    /// is counted for the result screen.
    /// </summary>
    public void Overtaking ()
    {
        AdditionalScore = 100;
        CloseOvertakes += 1;
    }

    /// <summary>
    /// Shared end-of-run routine, reached from other code on a crash and from Timer when the clock
    /// hits 0.
    /// </summary>
    public void Loose ()
    {
        // Stopping by name only works because both loops were started with the string overload.
        StopCoroutine("Scorer");
        StopCoroutine("Timer");


        panel_Game.SetActive(false);
        panel_Win.SetActive(true);
        blood.SetActive(true);

        if (PlayerPrefs.GetInt("GameRegime") == 2)
        {
            panel_Win_Time.SetActive(true);
            winlostDist.enabled = true;
            YourScore.enabled = false;
            if (WinLost)
            {
                blood.SetActive(false);
                winlostDist.text = "The Route Has Been Passed !!!";

                PlayerPrefs.SetInt("maxdistance" + PlayerPrefs.GetInt("currmap"), PlayerPrefs.GetInt("maxdistance" + PlayerPrefs.GetInt("currmap")) + 100);

                Time_totaldistance.text = Mathf.Round(player.transform.position.z - initialDistance).ToString();
                Time_hightDist.text = Mathf.Round(player.transform.position.z - initialDistance).ToString();
                // The next challenge shown is the current target plus 100.
                Time_newCallenge.text = (maxDistance + 100).ToString();
                Time_money.text = Mathf.RoundToInt((player.transform.position.z * (pl_controller.prestige + PlayerPrefs.GetInt("PrestigeCar" + PlayerPrefs.GetInt("currCar"))) + (PlayerPrefs.GetInt("currmap") + 1) + totalscore) / 200f).ToString();
                PlayerPrefs.SetInt("maxdistance" + PlayerPrefs.GetInt("currmap"), maxDistance);
            }
            else
            {
                winlostDist.text = "The Route Has Not Been Passed !!!";
                Time_totaldistance.text = Mathf.Round(player.transform.position.z - initialDistance).ToString();
                Time_hightDist.text = Mathf.Round(player.transform.position.z - initialDistance).ToString();
                Time_newCallenge.text = maxDistance.ToString();
                Time_money.text = Mathf.RoundToInt((player.transform.position.z * (pl_controller.prestige + PlayerPrefs.GetInt("PrestigeCar" + PlayerPrefs.GetInt("currCar"))) + (PlayerPrefs.GetInt("currmap") + 1) + totalscore) / 200f).ToString();
            }

            // In timed mode too the money is added to the stored balance.
            totalMoney = Mathf.RoundToInt((player.transform.position.z * (pl_controller.prestige + PlayerPrefs.GetInt("PrestigeCar" + PlayerPrefs.GetInt("currCar"))) + (PlayerPrefs.GetInt("currmap") + 1) + totalscore) / 200f);
            PlayerPrefs.SetInt("money", (totalMoney + PlayerPrefs.GetInt("money")));
        }
        else
        {
            panel_Win_Crash.SetActive(true);
            totalScore.text = Mathf.Round(player.transform.position.z * pl_controller.prestige + totalscore).ToString();
            totaltDist.text = (Mathf.Round(totalDistance / 100) / 10).ToString();
            TextOverTakes.text = CloseOvertakes.ToString();
            // Example: z 2000, prestige 5 and stored prestige 5 give 20000, plus map 0 + 1 and
            // totalscore 400 is 20401, divided by 200 rounds to 102.
            totalMoney = Mathf.RoundToInt((player.transform.position.z * (pl_controller.prestige + PlayerPrefs.GetInt("PrestigeCar" + PlayerPrefs.GetInt("currCar"))) + (PlayerPrefs.GetInt("currmap") + 1) + totalscore) / 200f);
            earnMoney.text = totalMoney.ToString();
            PlayerPrefs.SetInt("money", (totalMoney + PlayerPrefs.GetInt("money")));

        }

        // OpenBtn waits 1.5 s and Delay 1.6 s in scaled time, so the buttons appear just before
        // time is frozen.
        StartCoroutine("OpenBtn");
        StartCoroutine("Delay"); 
    }

    /// <summary>
    /// Adds totalMoney to the stored balance once more on each call and shows the doubled sum.
    /// </summary>
    public void DoubleMoney()
    {
        doublemoneytext.SetActive(true);
        PlayerPrefs.SetInt("money", (totalMoney + PlayerPrefs.GetInt("money")));
        doubleMoney.text = "+" + totalMoney.ToString() + "\nTotal: " + (2*totalMoney).ToString();

    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(1.6f);
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Reloads scene index 1; Start resets the time scale that Delay set to 0.
    /// </summary>
    public void Replay()
    {
        Application.LoadLevel(1);
    }

    /// <summary>
    /// Loads scene index 0.
    /// </summary>
    public void Menu()
    {
        Application.LoadLevel(0);
    }

    /// <summary>
    /// Sets the global time scale directly, e.g. 0 to pause and 1 to resume.
    /// </summary>
    public void TimeSetter(int t)
    {
        Time.timeScale = t;
    }

    public void F(bool b)
    {
        f = b;
    }

    public void S(bool b)
    {
        s = b;
    }

    public void R(bool b)
    {
        r = b;

    }
    public void L(bool b)
    {
     l = b;
  
    }

    IEnumerator OpenBtn ()
    {
        yield return new WaitForSeconds(1.5f);
        btn_menu.SetActive(true);
        btn_replay.SetActive(true);
        btn_Earn.SetActive(true);
        // Expects a SoundManager in the scene; FindObjectOfType returns null otherwise.
        FindObjectOfType<SoundManager>().StopSound();
    }

    /// <summary>
    /// Shows the remaining seconds, then ticks once per second by restarting itself like Scorer.
    /// </summary>
    IEnumerator Timer ()
    {
        Text_Timer.text = time.ToString();
        yield return new WaitForSeconds(1f);
        time -= 1;
        // The exact float comparison holds because time only changes in whole steps of 1 and 20
        // from 20.
        if(time == 0 && !WinLost)
        {
            WinLost = false;
            Loose();
            yield break;
        }
        StartCoroutine("Timer");
    }
    
}
