/*
 * xUnit tests that press GameManager's button methods, step frames with Engine.Step and check the
 * bike, the HUD texts, the road, the traffic and PlayerPrefs. Race, or Crash on top of it, starts
 * every test: it clears the scene, stores bike 1's settings (max speed 100, acceleration 50,
 * handling 4), builds the scene and steps one frame. Ride then advances in whole 0.02 s frames,
 * and the numbers asserted below follow from those settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// One class: the engine stand-in's scene and PlayerPrefs are shared, so the tests run one at a time.
public class RaceTests
{
    GameManager manager;
    /// <summary>
    /// Bike prefabs are inactive and so never found; this returns the bike that was instantiated
    /// for the race.
    /// </summary>
    PlayerMotoController Bike => GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMotoController>();

    /// <summary>The menu's settings for bike 1, the example's scene, one frame; no traffic unless asked.</summary>
    void Race(int regime = 0, int map = 1, int record = 0, int mode = 0, bool traffic = false)
    {
        // Clears the previous test's objects and coroutines and sets level 1, so each test begins
        // from an empty scene.
        Application.LoadLevel(1);
        var settings = new Dictionary<string, int> { ["currCar"] = 1, ["MaxSpeedCar1"] = 100, ["AccelerationCar1"] = 50, ["HandlingCar1"] = 4,
            ["PrestigeCar1"] = 2, ["currmap"] = map, ["GameRegime"] = regime, ["GameMode"] = mode, ["money"] = 0, ["maxdistance" + map] = record };
        foreach (var setting in settings)
            PlayerPrefs.SetInt(setting.Key, setting.Value);
        manager = RaceScene.Build();
        // The bike clone copies this value from the prefab, so ridden never reaches it and Update
        // never grows the road or the traffic.
        if (!traffic)
            manager.PlayerCars[1].GetComponent<PlayerMotoController>().blockLength = float.MaxValue;
        // One frame runs Start on every behaviour. An object created during a Start is appended to
        // the scene and started in the same Step.
        Ride(0.02f);
    }

    /// <summary>Whole frames; a ride of n tenths after Race ends on a HUD tick.</summary>
    static void Ride(float seconds)
    {
        // A float count of seconds becomes whole frames: 0.1 s is 5 frames and 1.44 s is 72.
        for (int frame = Mathf.RoundToInt(seconds * 50); frame > 0; frame--)
            Engine.Step(0.02f);
    }

    void Car(float side, float ahead)
    {
        // An active clone tagged Car, placed relative to the bike, is what the bike's Update
        // checks for a pass or a crash.
        Object.Instantiate(Object.FindObjectOfType<MapGenerator>().botsCar[0], new Vector3(Bike.transform.position.x + side, 0f, Bike.transform.position.z + ahead), Quaternion.identity);
    }

    /// <summary>At top speed: a close pass, a far pass, then a car straight ahead.</summary>
    void Crash()
    {
        // The bike gains 50 per second, so it reaches 100 after 2 s and then covers 2 units a
        // frame. The gaps 2, 3.5 and 1 give a close pass, a pass that is not counted (3 or more)
        // and a crash (under 1.5).
        Race();
        manager.F(true);
        Ride(3f);
        Car(2f, 10f);
        Car(3.5f, 20f);
        Car(1f, 30f);
        // Stops on the crash frame, or after 50 frames at most, so later timing is measured from
        // the crash.
        for (int frame = 0; frame < 50 && !manager.panel_Win.activeSelf; frame++)
            Ride(0.02f);
    }

    static IEnumerable<GameObject> Blocks() => GameObject.FindGameObjectsWithTag("Untagged").Where(o => o.name.EndsWith("(Clone)"));

    [Fact]
    public void StartSpawnsTheStoredBikeWithItsStats()
    {
        Race();
        Assert.Equal("Bike1(Clone)", Bike.gameObject.name);
        // Speed is still 0 after the first frame, so the bike stands where it was spawned.
        Assert.Equal(10f, Bike.transform.position.z);
        Assert.Equal((100f, 50f, 4f, 2f), (Bike.maxSpeed, Bike.acceleration, Bike.handling, Bike.prestige));
    }

    [Fact]
    public void ButtonsDriveTheBikeAndSpeedStopsAtMax()
    {
        Race();
        manager.F(true);
        Ride(3f);
        // After 2 s, 0 + 50·2 reaches 100 and Mathf.Min holds it there.
        Assert.Equal(100f, Bike.speed);
        manager.F(false);
        manager.S(true);
        manager.R(true);
        Ride(1f);
        // S for 1 s gives 100 − 50 = 50. R with handling 4 gives x = 4, and L for 0.5 s brings x
        // back to 4 − 2 = 2.
        Assert.Equal(50f, Bike.speed, 3);
        Assert.Equal(4f, Bike.transform.position.x, 3);
        manager.R(false);
        manager.L(true);
        Ride(0.5f);
        Assert.Equal(2f, Bike.transform.position.x, 3);
    }

    [Fact]
    public void HudShowsSpeedDistanceScoreAndGoal()
    {
        Race();
        manager.F(true);
        Ride(5f);
        float z = Bike.transform.position.z;
        // About 100 units while accelerating, then 300 at top speed, plus the start at 10.
        Assert.True(z > 400f);
        Assert.Equal("124 Km/h", manager.Speed_icone.text);
        // Distance in km to one decimal: z 410 gives Round(4.1) / 10, which is 0.4 Km. The score
        // is 2z.
        Assert.Equal(Mathf.Round(z / 100) / 10 + " Km", manager.Distance_icone.text);
        Assert.Equal(Mathf.Round(z * 2).ToString(), manager.Score_icone.text);
        Assert.Equal(Mathf.RoundToInt(z) + " / 0", manager.Text_maxDistance.text);
    }

    [Fact]
    public void CloseOvertakeAtTopSpeedAddsTheComboToTheScore()
    {
        Race();
        manager.F(true);
        Ride(3f);
        Car(-2f, 5f);
        Ride(0.1f);
        // The combo is shown as "+N". The test needs N of at least 100.
        int combo = int.Parse(manager.Combo_icone.text.TrimStart('+'));
        Assert.True(combo >= 100);
        Ride(0.1f);
        Assert.Equal(Mathf.Round(Bike.transform.position.z * 2 + combo).ToString(), manager.Score_icone.text);
    }

    [Fact]
    public void CloseOvertakeBelowTopSpeedScoresAtTheNextTopSpeedTick()
    {
        // After 1 s the speed is only 50. The car 3 ahead is passed, but the combo shows only once
        // top speed is reached at 2 s.
        Race();
        manager.F(true);
        Ride(1f);
        Car(2f, 3f);
        Ride(0.2f);
        Assert.Equal("", manager.Combo_icone.text);
        Ride(1.5f);
        Assert.StartsWith("+", manager.Combo_icone.text);
    }

    [Fact]
    public void CrashEndsTheEndlessRaceAndBanksTheMoney()
    {
        Crash();
        Assert.Equal(0f, Bike.speed);
        Assert.False(manager.panel_Game.activeSelf);
        Assert.True(manager.panel_Win_Crash.activeSelf && manager.blood.activeSelf);
        Assert.Equal("1", manager.TextOverTakes.text);
        Assert.Equal(Mathf.Round(Bike.transform.position.z / 100) / 10 + "", manager.totaltDist.text);
        Assert.True(int.Parse(manager.earnMoney.text) > 0);
        Assert.Equal(manager.earnMoney.text, PlayerPrefs.GetInt("money").ToString());
        // panel_Game is off, so Update returns before it reads F.
        manager.F(true);
        Ride(0.1f);
        Assert.Equal(0f, Bike.speed);
    }

    [Fact]
    public void DoubleMoneyAddsTheEarningsAgain()
    {
        Crash();
        int earned = PlayerPrefs.GetInt("money");
        manager.DoubleMoney();
        Assert.True(manager.doublemoneytext.activeSelf);
        Assert.Equal("+" + earned + "\nTotal: " + 2 * earned, manager.doubleMoney.text);
        Assert.Equal(2 * earned, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void ResultScreenOpensAt1point5AndFreezesAt1point6()
    {
        Crash();
        var sound = Object.FindObjectOfType<AudioSource>();
        // Counted from the crash frame: 72 frames leave the buttons hidden, and 5 more must show
        // them and stop the sound.
        Ride(1.44f);
        Assert.False(manager.btn_replay.activeSelf);
        Assert.True(sound.isPlaying);
        Ride(0.1f);
        Assert.True(manager.btn_menu.activeSelf && manager.btn_replay.activeSelf && manager.btn_Earn.activeSelf);
        Assert.False(sound.isPlaying);
        Assert.Equal(1f, Time.timeScale);
        Ride(0.1f);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void PauseResumeReplayAndMenu()
    {
        Race();
        manager.F(true);
        // deltaTime is the step times timeScale, so a scale of 0 moves nothing.
        manager.TimeSetter(0);
        Ride(1f);
        Assert.Equal(10f, Bike.transform.position.z);
        manager.TimeSetter(1);
        Ride(1f);
        Assert.True(Bike.transform.position.z > 10f);
        // Replay is expected to reload level 1, which empties the scene, so no GameManager is
        // left.
        manager.Replay();
        Assert.Equal(1, Application.loadedLevel);
        Assert.Null(Object.FindObjectOfType<GameManager>());
        // A fresh scene is built only so that Menu can be called, which loads level 0.
        RaceScene.Build().Menu();
        Assert.Equal(0, Application.loadedLevel);
    }

    [Theory]
    [InlineData(0, " / 1000")]
    [InlineData(1300, " / 1400")]
    public void FirstGoalIs1000OrTheRecordPlus100(int record, string goal)
    {
        Race(regime: 2, record: record);
        Ride(0.1f);
        Assert.EndsWith(goal, manager.Text_maxDistance.text);
    }

    [Fact]
    public void TimedRaceSavesEachGoalAndEndsAtTimeout()
    {
        Race(regime: 2);
        Assert.True(manager.Panel_Timer.activeSelf);
        manager.F(true);
        // 12 s covers the 1000 goal, so the record is saved and the goal moves on to 1100.
        Ride(12f);
        Assert.Equal(1000, PlayerPrefs.GetInt("maxdistance1"));
        Assert.EndsWith(" / 1100", manager.Text_maxDistance.text);
        Assert.Equal("28", manager.Text_Timer.text);
        manager.F(false);
        manager.S(true);
        // The bike slows to a stop, so the 1100 goal is missed and the race ends on the timeout.
        Ride(27.9f);
        Assert.False(manager.panel_Win.activeSelf);
        Ride(0.2f);
        Assert.True(manager.panel_Win_Time.activeSelf);
        Assert.Equal("The Route Has Not Been Passed !!!", manager.winlostDist.text);
        Assert.Equal("1100", manager.Time_newCallenge.text);
        Assert.True(int.Parse(manager.Time_money.text) > 0);
        Assert.Equal(manager.Time_money.text, PlayerPrefs.GetInt("money").ToString());
        manager.S(false);
        manager.F(true);
        // A car straight ahead after the race ended causes no crash and adds no money.
        Car(0f, 3f);
        Ride(1f);
        Assert.Equal(manager.Time_money.text, PlayerPrefs.GetInt("money").ToString());
    }

    [Theory]
    [InlineData(0, "Winter")]
    [InlineData(1, "Grass")]
    [InlineData(2, "Desert")]
    [InlineData(3, "Jungle")]
    public void RoadLaysSixBlocksOfTheMapAndOneMorePerBlockRidden(int map, string set)
    {
        Race(map: map, traffic: true);
        Assert.Equal(6, Blocks().Count());
        manager.F(true);
        Ride(20f);
        // One block for every 80 ridden from z 10: at z 1610, (1610 − 10) / 80 = 20, so 26 blocks.
        Assert.Equal(6 + (int)((Bike.transform.position.z - 10f) / RaceScene.BlockPitch), Blocks().Count());
        Assert.Equal(new[] { set + "0(Clone)", set + "1(Clone)" }, Blocks().Select(b => b.name).Distinct().OrderBy(n => n));
    }

    [Theory]
    [InlineData(2)]
    [InlineData(0)]
    public void TrafficSpawnsAheadInTheLanesOncomingOnlyInGameMode2(int mode)
    {
        Race(mode: mode, traffic: true);
        manager.F(true);
        var seen = new HashSet<GameObject>();
        // 500 frames make 10 s. Each frame may add at most 4 cars, each 150 to 300 ahead, in a
        // lane 1 wide starting at ±2.5 or ±6.5.
        for (int frame = 0; frame < 500; frame++)
        {
            Ride(0.02f);
            var spawned = GameObject.FindGameObjectsWithTag("Car").Where(seen.Add).ToList();
            Assert.True(spawned.Count <= 4);
            foreach (var car in spawned)
            {
                Vector3 at = car.transform.position;
                Assert.InRange(at.z - Bike.transform.position.z, 150f, 300f);
                Assert.Contains(new[] { 2.5f, 6.5f, -2.5f, -6.5f }, lane => at.x >= lane && at.x <= lane + 1f);
                // Only game mode 2 turns the cars on the negative-x side to face 180.
                Assert.Equal(mode == 2 && at.x < 0 ? 180f : 0f, car.transform.rotation.eulerAngles.y);
            }
        }
        // Over the whole ride both car prefabs are expected to appear.
        Assert.Equal(new[] { "Car0(Clone)", "Car1(Clone)" }, seen.Select(c => c.name).Distinct().OrderBy(n => n));
    }
}
