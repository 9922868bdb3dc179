/*
 * Plays Unity's part: registers the scenes in build order, runs the frames and passes the user's
 * commands to the scene (click, set, wait, show, touch, quit).
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the built scenes without the editor. The constructor registers and loads a scene, and
/// Execute turns one text command into calls on scene objects, then runs a frame.
/// </summary>
public class Host
{
    public Host(string scene, string dataFolder)
    {
        // The invariant culture makes float.Parse and the printed numbers use '.' whatever the
        // machine's locale, so "set" values and "show" output read the same everywhere.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        EngineLoop.Reset();
        Application.dataPath = dataFolder;
        // The registration order is the build order that RedemptionsManager.CheckAllScenes steps
        // through.
        SceneManager.AddToBuild("Wheel", WheelScene.Create);
        SceneManager.AddToBuild("Marbles", MarblesScene.Create);
        SceneManager.AddToBuild("Loadout", LoadoutScene.Create);
        SceneManager.LoadScene(scene);
        Frame();
    }

    public static void Frame()
    {
        // Each frame advances 1/targetFrameRate seconds, or 1/60 when no positive rate is set. At
        // 60 that is about 0.0167 s.
        EngineLoop.RunFrame(1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60));
    }

    public static void Wait(float seconds)
    {
        // Runs frames until the clock has moved by at least seconds: at 60 fps, Wait(0.5f) runs
        // about 30 frames. A zero or negative value runs none.
        for (float start = Time.time; Time.time - start < seconds;) Frame();
    }

    /// <summary>A root by name, then children by name: "Canvas/Spin".</summary>
    public static Transform Find(string path)
    {
        // Splitting with a count of 2 keeps everything after the first '/' together:
        // "Canvas/Scenes/Wheel" gives root "Canvas" and child path "Scenes/Wheel".
        string[] parts = path.Split('/', 2);
        // Passing true includes inactive objects, so a root such as the inactive "Prefabs" can be
        // found. When names repeat, the first matching root wins.
        Transform root = UnityEngine.Object.FindObjectsOfType<Transform>(true).FirstOrDefault(t => t.parent == null && t.name == parts[0]);
        // Transform.Find resolves the rest as a slash-separated child path and returns null when
        // any part is missing.
        return root == null || parts.Length == 1 ? root : root.Find(parts[1]);
    }

    /// <summary>
    /// Turns a missing object into an ArgumentException, whose message Program prints before
    /// reading the next command.
    /// </summary>
    static Transform Required(string path) => Find(path) ?? throw new ArgumentException("Nothing at " + path);

    /// <summary>Runs one command and a frame after it; false for quit.</summary>
    public bool Execute(string line)
    {
        // The line splits into at most two parts, the command and the rest unchanged, so paths and
        // values may contain spaces.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and runs no frame.
        if (words.Length == 0) return true;
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "quit":
                return false;
            case "click":
                // The object must carry a Button. Otherwise GetComponent returns null and the call
                // throws.
                Required(rest).GetComponent<Button>().onClick.Invoke();
                break;
            case "set":
                // The path is the longest start of the line that names an object; the value follows it.
                int end = rest.Length;
                while (end > 0 && (end < rest.Length && rest[end] != ' ' || Find(rest.Substring(0, end)) == null)) end--;
                // Trace for rest "Canvas/Count 12": end starts at 15 and steps back past '2' and
                // '1' to the space at 12, where "Canvas/Count" exists, so the value is "12". If no
                // prefix matches, end reaches 0 and Required("") throws.
                Set(Required(rest.Substring(0, end)), end < rest.Length ? rest.Substring(end + 1) : "");
                break;
            case "wait":
                // float.Parse throws on an empty or non-numeric rest, and that error is reported
                // like any other failure.
                Wait(float.Parse(rest));
                break;
            case "show":
                // With no path, every root is printed.
                Console.Write(Show(rest == "" ? null : Required(rest)));
                break;
            case "touch":
                string[] touch = rest.Split(' ', 2);
                // The first word indexes the array of all MarbleBuckets. The rest is a marble's
                // name under the current structure's marbleParent.
                MarbleBucket bucket = UnityEngine.Object.FindObjectsOfType<MarbleBucket>()[int.Parse(touch[0])];
                Transform marble = UnityEngine.Object.FindObjectOfType<MarbleManager>().structure.marbleParent.Find(touch[1]);
                // Sending OnTriggerEnter with the marble's collider runs
                // MarbleBucket.OnTriggerEnter as a physics contact would.
                bucket.gameObject.SendMessage("OnTriggerEnter", marble.GetComponent<Collider>());
                break;
            default:
                Console.WriteLine("Commands: click PATH | set PATH VALUE | wait SECONDS | show [PATH] | touch BUCKET MARBLE | quit");
                break;
        }
        // A frame follows each command that completes, so its effects show before the next
        // command. A command that throws skips this frame.
        Frame();
        return true;
    }

    static void Set(Transform target, string value)
    {
        // The first match wins, checked as Slider, then Dropdown, then InputField. An object with
        // none of these leaves input null, and the next line throws.
        if (target.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(value);
        else if (target.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = int.Parse(value);
        else
        {
            InputField input = target.GetComponent<InputField>();
            input.text = value;
            // Invoking onEndEdit runs the listeners as finishing an edit would, which assigning
            // text alone does not.
            input.onEndEdit.Invoke(value);
        }
    }

    /// <summary>The tree below the object (all roots for null): active flags, texts, values, colours and sprites.</summary>
    public static string Show(Transform target)
    {
        var output = new StringBuilder();
        if (target != null) Show(target, 0, output);
        else foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null)) Show(root, 0, output);
        return output.ToString();
    }

    static void Show(Transform t, int depth, StringBuilder output)
    {
        // Each level of depth indents by two spaces.
        output.Append(new string(' ', depth * 2)).Append(t.name);
        if (!t.gameObject.activeSelf) output.Append(" (inactive)");
        if (t.GetComponent<Text>() is Text text) output.Append($" text=\"{text.text}\"");
        if (t.GetComponent<Slider>() is Slider slider) output.Append($" value={slider.value}");
        if (t.GetComponent<InputField>() is InputField input) output.Append($" input=\"{input.text}\"");
        if (t.GetComponent<Dropdown>() is Dropdown dropdown)
            output.Append($" options=[{string.Join(", ", dropdown.options.Select(o => o.text))}] value={dropdown.value}");
        // An image is printed only when it has a sprite or a colour other than opaque white, so
        // default button images stay silent.
        if (t.GetComponent<Image>() is Image image && (image.sprite || (Color32)image.color is not { r: 255, g: 255, b: 255, a: 255 }))
            output.Append($" color={(Color32)image.color}").Append(image.sprite ? $" sprite={image.sprite.name}" : "");
        if (t.GetComponent<MeshRenderer>() is MeshRenderer renderer && renderer.sharedMaterial.mainTexture)
            output.Append($" texture={renderer.sharedMaterial.mainTexture.name}");
        output.AppendLine();
        // Children follow in transform order, depth first.
        foreach (Transform child in t) Show(child, depth + 1, output);
    }
}
