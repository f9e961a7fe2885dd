// The Unity host's part, for the race scene (level 1): stores the garage/menu settings given as key=value
// arguments, builds the scene with blank placeholders for the art, steps the engine at 50 frames a second,
// presses the GameManager's buttons read from standard input ("<second> <method> [argument]") and prints
// what the screen shows, then the road, the traffic and the stored money.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main stores the settings before Build, so they are already in PlayerPrefs at the first
/// Engine.Step, which is where every Start runs. Presses are invoked between frames, never during
/// one.
/// </summary>
public static class RaceScene
{
    /// <summary>A block's child 3 stands at z 60 and the next block starts 20 past it.</summary>
    public const float BlockPitch = 80f;
    /// <summary>
    /// Names of GameManager fields whose objects start inactive. Every other Text or GameObject
    /// field starts active.
    /// </summary>
    static readonly string[] OffAtStart = { "panel_Win", "panel_Win_Crash", "panel_Win_Time", "blood", "btn_menu", "btn_replay", "btn_Earn", "doublemoneytext" };

    /// <summary>The race scene as the Unity scene holds it: GameManager, MapGenerator, SoundManager.</summary>
    public static GameManager Build()
    {
        // Engine.Step starts behaviours in creation order, so GameManager's Start runs before
        // MapGenerator's and SoundManager's.
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        // GetFields returns public fields. Fields of other types, such as PlayerCars, are filled
        // in by hand below.
        foreach (var field in typeof(GameManager).GetFields().Where(f => f.FieldType == typeof(Text) || f.FieldType == typeof(GameObject)))
        {
            var placeholder = new GameObject(field.Name);
            placeholder.SetActive(!OffAtStart.Contains(field.Name));
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(manager, placeholder);
            }
            else
            {
                // AddComponent puts a RectTransform in place of the object's Transform, so this
                // object's transform is a RectTransform.
                placeholder.AddComponent<RectTransform>();
                field.SetValue(manager, placeholder.AddComponent<Text>());
            }
        }
        // Inactive prefabs tagged Player. With currCar 1 the tests find "Bike1(Clone)".
        manager.PlayerCars = new[] { Prefab("Bike0", "Player"), Prefab("Bike1", "Player"), Prefab("Bike2", "Player") };
        foreach (var bike in manager.PlayerCars)
            bike.AddComponent<PlayerMotoController>().blockLength = BlockPitch;

        var map = new GameObject("MapGenerator").AddComponent<MapGenerator>();
        // In the tests, currmap 0 to 3 selects Winter, Grass, Desert and Jungle.
        map.block_Winter = Blocks("Winter");
        map.block_Grass = Blocks("Grass");
        map.block_Desert = Blocks("Desert");
        map.block_Jungle = Blocks("Jungle");
        // Inactive, so the prefabs themselves never appear in FindGameObjectsWithTag("Car"). Only
        // their clones do.
        map.botsCar = new[] { Prefab("Car0", "Car"), Prefab("Car1", "Car") };

        // StopSound looks up the AudioSource on its own object, and AudioSource starts with
        // isPlaying true.
        new GameObject("SoundManager").AddComponent<SoundManager>().gameObject.AddComponent<AudioSource>();
        return manager;
    }

    static GameObject Prefab(string name, string tag)
    {
        var prefab = new GameObject(name) { tag = tag };
        // An inactive object is not live: it gets no Start or Update and no Find call returns it.
        // Instantiate switches each copy on.
        prefab.SetActive(false);
        return prefab;
    }

    static GameObject[] Blocks(string map)
    {
        // Marks sit at local z 0, 20, 40 and 60. Position is the parent's plus the local one, so a
        // clone placed at z 100 has marks at 100 to 160.
        var blocks = new[] { Prefab(map + "0", "Untagged"), Prefab(map + "1", "Untagged") };
        foreach (var block in blocks)
            for (int i = 0; i < 4; i++)
            {
                var mark = new GameObject("mark" + i).transform;
                mark.SetParent(block.transform);
                mark.localPosition = new Vector3(0f, 0f, 20f * i);
            }
        return blocks;
    }

    public static void Main(string[] args)
    {
        // "money=500" stores money as 500. An argument without '=' or with a non-integer value
        // throws before the scene is built.
        foreach (var setting in args.Select(a => a.Split('=')))
            PlayerPrefs.SetInt(setting[0], int.Parse(setting[1]));

        var presses = new List<(float second, MethodInfo method, object[] arguments)>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                // "1.5 F True" gives second 1.5, the method F, and the bool argument true.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // DeclaredOnly leaves out inherited methods such as StartCoroutine. An overloaded
                // name makes GetMethod throw, and the line is skipped.
                var method = typeof(GameManager).GetMethod(words[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    ?? throw new MissingMethodException(words[1]);
                var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
                if (words.Length != 2 + types.Length)
                    throw new FormatException();
                // With the invariant culture the decimal point is always '.'.
                presses.Add((float.Parse(words[0], CultureInfo.InvariantCulture), method,
                    types.Select((t, i) => Convert.ChangeType(words[2 + i], t, CultureInfo.InvariantCulture)).ToArray()));
            }
            catch (Exception)
            {
                // Any failure, including a missing word or an argument that cannot be converted,
                // skips only that line.
                Console.Error.WriteLine("skipped, not a press: " + line);
            }
        }
        // OrderBy is stable, so presses at the same second keep their input order.
        presses = presses.OrderBy(p => p.second).ToList();

        var manager = Build();
        var shown = new Dictionary<string, string>();
        // Runs until 3 s after the last press. With no presses, frames 0 to 150 are stepped.
        float end = (presses.Count > 0 ? presses[^1].second : 0f) + 3f;
        int next = 0;
        for (int frame = 0; frame <= end * 50; frame++)
        {
            float second = frame / 50f;
            // Presses due by this frame run before its Step: a press at 1.01 s runs at frame 51
            // (1.02 s).
            for (; next < presses.Count && presses[next].second <= second; next++)
            {
                presses[next].method.Invoke(manager, presses[next].arguments);
                // Loading a level clears the scene, so a missing GameManager means the press
                // loaded a level.
                if (UnityEngine.Object.FindObjectOfType<GameManager>() != null)
                    continue;
                if (Application.loadedLevel != 1)
                {
                    Console.WriteLine($"{second} s: level {Application.loadedLevel}, the main menu, is loaded; it is not part of this code");
                    Stored();
                    return;
                }
                Console.WriteLine($"{second} s: replay, the race scene is built again");
                manager = Build();
                // Emptied so the first Show after the rebuild prints the whole new state.
                shown.Clear();
            }
            Engine.Step(0.02f);
            // Once each whole second, after the frame's Step, so frame 0 shows the state after
            // Start.
            if (frame % 50 == 0)
                Show(manager, shown, second);
        }
        // Show prints only changes, so this prints nothing if the last frame was already shown.
        Show(manager, shown, end);

        var cars = GameObject.FindGameObjectsWithTag("Car");
        // Only the top copy gets "(Clone)". Marks keep their own names and are left out.
        Console.WriteLine("road: " + Count(GameObject.FindGameObjectsWithTag("Untagged").Where(o => o.name.EndsWith("(Clone)"))));
        Console.WriteLine($"traffic: {Count(cars)}; {cars.Count(c => c.transform.rotation.eulerAngles.y == 180f)} of {cars.Length} face 180");
        Stored();
    }

    /// <summary>Each Text whose text changed and each panel or button switched on or off.</summary>
    static void Show(GameManager manager, Dictionary<string, string> shown, float second)
    {
        foreach (var field in typeof(GameManager).GetFields())
        {
            // A field of another type gives null and is skipped.
            string state = field.GetValue(manager) switch { Text t => t.text, GameObject o => o.activeSelf ? "on" : "off", _ => null };
            // A field not yet shown compares with "", so on the first call every state is printed
            // except an empty text.
            if (state != null && state != shown.GetValueOrDefault(field.Name, ""))
                Console.WriteLine($"{second} s  {field.Name}: {state}");
            shown[field.Name] = state;
        }
    }

    static string Count(IEnumerable<GameObject> objects)
    {
        // Car0, Car0, Car1 clones give "2 Car0(Clone), 1 Car1(Clone)". No objects give "".
        return string.Join(", ", objects.GroupBy(o => o.name).OrderBy(g => g.Key).Select(g => $"{g.Count()} {g.Key}"));
    }

    static void Stored()
    {
        // A missing key reads 0. Currmap 2 reads the key maxdistance2.
        int map = PlayerPrefs.GetInt("currmap");
        Console.WriteLine($"money: {PlayerPrefs.GetInt("money")}, maxdistance{map}: {PlayerPrefs.GetInt("maxdistance" + map)}");
    }
}
