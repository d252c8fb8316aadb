// The game's one scene, built as the engine would load it: the objects, the real classes of src/ on
// them, their serialized fields set before any Awake, and blank boxes for the art. The start (Program)
// drives it with touches and frames, and the tests use it the same way.
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public readonly Player player;
    public readonly Text score, finalScore, bestScore;
    public readonly AudioSource audio;

    public Scene()
    {
        Engine.Clear();
        // The prefabs are templates under an inactive holder, never in play themselves.
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        GameObject tile = Make("tile", prefabs, Vector3.zero);
        Transform[] blocks = new Transform[3];
        Rigidbody[] bodies = new Rigidbody[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject block = Box("block", tile.transform, 0, Vector3.zero, new Vector3(1, 1, 1));
            block.transform.localPosition = new Vector3(i - 1, -0.5f, 0);
            blocks[i] = block.transform;
            bodies[i] = block.AddComponent<Rigidbody>();
            bodies[i].isKinematic = true;
        }
        Set(tile.AddComponent<Tile>(), "transforms", blocks, "rigidbodies", bodies);
        GameObject dust = Make("dust", prefabs, Vector3.zero);
        dust.AddComponent<ParticleSystem>();

        GameObject mapObject = new GameObject("Map");
        ObjectsPool pool = mapObject.AddComponent<ObjectsPool>();
        MapBuilder map = mapObject.AddComponent<MapBuilder>();
        Set(pool, "tilePrefab", tile, "dustPrefab", dust,
            "humpPrefab", Box("hump", prefabs, 9, Vector3.zero, new Vector3(1, 1.4f, 1)),
            "handrailPrefab", Box("handrail", prefabs, 8, new Vector3(0, 0.33f, 0), new Vector3(0.2f, 0.66f, 1)),
            "rubyPrefab", Box("ruby", prefabs, 10, Vector3.zero, new Vector3(0.4f, 0.4f, 0.4f)),
            "exlosionParticlePrefab", Particles("explosion", prefabs), "collapsingPrefab", Particles("collapse", prefabs));
        Set(new GameObject("GameController").AddComponent<GameController>(), "pool", pool);

        GameObject playerObject = Make("Player", null, new Vector3(0, 0, -7));
        player = playerObject.AddComponent<Player>();
        Make("Model", playerObject.transform, Vector3.zero).AddComponent<Animator>();
        Transform skate = Make("Skate", playerObject.transform, Vector3.zero).transform;

        GameObject cameraObject = Make("Main Camera", null, new Vector3(0, 8, -13));
        cameraObject.transform.rotation = Quaternion.Euler(50, 0, 0);
        Camera camera = cameraObject.AddComponent<Camera>();
        CameraSmoothFollow follow = cameraObject.AddComponent<CameraSmoothFollow>();
        Set(follow, "target", playerObject.transform);
        RectTransform rubyImg = new GameObject("Ruby image").AddComponent<RectTransform>();
        rubyImg.SetParent(cameraObject.transform);
        rubyImg.localPosition = new Vector3(1.5f, 2.5f, 5);

        GameObject uiObject = new GameObject("UI");
        UIController ui = uiObject.AddComponent<UIController>();
        uiObject.AddComponent<Animator>();
        score = Label("Score", uiObject);
        finalScore = Label("Final score", uiObject);
        bestScore = Label("Best score", uiObject);
        bestScore.gameObject.SetActive(false);
        Set(ui, "score", score, "finalScore", finalScore, "bestScore", bestScore, "rubyImg", rubyImg);

        GameObject audioObject = new GameObject("Audio");
        audio = audioObject.AddComponent<AudioSource>();
        AudioController sounds = audioObject.AddComponent<AudioController>();
        Set(sounds, "GO", new AudioClip("GO"), "gotCoin", new AudioClip("gotCoin"));

        inputControll input = new GameObject("Input").AddComponent<inputControll>();
        Set(input, "player", player, "UI", ui, "_audio", sounds);
        AdController ad = new GameObject("Ads").AddComponent<AdController>();
        Set(map, "_camera", camera, "player", player);
        Set(player, "mapBuilder", map, "skate", skate, "input", input, "UI", ui, "_camera", follow, "_audio", sounds, "ad", ad);
        Engine.Frame();
    }

    static GameObject Make(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = localPosition;
        return go;
    }

    static GameObject Box(string name, Transform parent, int layer, Vector3 center, Vector3 size)
    {
        GameObject go = Make(name, parent, Vector3.zero);
        go.layer = layer;
        Collider box = go.AddComponent<Collider>();
        box.center = center;
        box.size = size;
        return go;
    }

    static GameObject Particles(string name, Transform parent)
    {
        GameObject go = Make(name, parent, Vector3.zero);
        Make("particles", go.transform, Vector3.zero).AddComponent<ParticleSystem>();
        return go;
    }

    static Text Label(string name, GameObject ui)
    {
        Text label = Make(name, ui.transform, Vector3.zero).AddComponent<Text>();
        label.text = "0";
        return label;
    }

    /// <summary>Sets serialized fields by name, as the engine does from the scene file.</summary>
    static void Set(object target, params object[] namesAndValues)
    {
        for (int i = 0; i < namesAndValues.Length; i += 2)
            target.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, namesAndValues[i + 1]);
    }

    public void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 60); i++)
            Engine.Frame();
    }

    public void Tap() => Touch(0, 0);

    /// <summary>False, and nothing done, for an unknown direction.</summary>
    public bool Swipe(string direction)
    {
        int i = Array.IndexOf(new[] { "up", "down", "left", "right" }, direction);
        if (i < 0)
            return false;
        Touch(new[] { 0, 0, -200, 200 }[i], new[] { 200, -200, 0, 0 }[i]);
        return true;
    }

    /// <summary>Presses in the middle of the screen in one frame and releases, moved by dx, dy, in the next.</summary>
    void Touch(float dx, float dy)
    {
        Input.Press(new Vector2(Screen.width / 2, Screen.height / 2));
        Engine.Frame();
        Input.Release(new Vector2(Screen.width / 2 + dx, Screen.height / 2 + dy));
        Engine.Frame();
    }

    /// <summary>The phone sends the game to the background and back.</summary>
    public void Pause()
    {
        Engine.Send("OnApplicationPause", true);
        Engine.Send("OnApplicationPause", false);
    }

    /// <summary>The phone's back key.</summary>
    public void Back()
    {
        Input.ReleaseKey(KeyCode.Escape);
        Engine.Frame();
    }

    public float Heading => (float)Math.Round(player.transform.eulerAngles.y / 90) * 90 % 360;

    /// <summary>Time, texts, music and the sounds played since the last call, position and heading.</summary>
    public string Status()
    {
        string sounds = string.Join(",", audio.played);
        audio.played.Clear();
        return $"t={Time.time:F2} score={score.text} final={finalScore.text} best={(bestScore.gameObject.active ? bestScore.text : "(hidden)")} " +
            $"music={(audio.isPlaying ? "on" : "off")} sounds=[{sounds}] pos={player.transform.position} heading={Heading}";
    }

    /// <summary>What a linecast straight down at a point of the road finds, or null.</summary>
    public static Transform Under(float x, float z)
    {
        return Physics.Linecast(new Vector3(x, 3, z), new Vector3(x, -1, z), out RaycastHit hit) ? hit.collider.transform : null;
    }

    /// <summary>
    /// The road from the top, turned with the player's heading: rows from 10 ahead to 1 behind, five
    /// lanes each side, each cell found by a linecast straight down.
    /// </summary>
    public string View()
    {
        Vector3 p = player.transform.position;
        Quaternion turn = Quaternion.Euler(0, Heading, 0);
        StringBuilder rows = new StringBuilder();
        for (int ahead = 10; ahead >= -1; ahead--)
        {
            for (int side = -5; side <= 5; side++)
            {
                Vector3 cell = turn * new Vector3(side, 0, ahead);
                float x = MathF.Round(p.x + cell.x), z = MathF.Round(p.z + cell.z);
                if (ahead == 0 && side == 0)
                    rows.Append('@');
                else
                    rows.Append(Under(x, z)?.gameObject.layer switch { null => '.', 9 => 'o', 8 => '=', 10 => '*', _ => '#' });
            }
            rows.AppendLine();
        }
        return rows.ToString();
    }
}
