/*
 * Small helpers to build scene objects in code, as Unity's editor would have saved them.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Static helpers that create GameObjects and UI components in code. The scene builders import them
/// with `using static Build`, so they call Obj, Label, Button and the rest without a class name.
/// </summary>
public static class Build
{
    /// <summary>
    /// Creates a named object under parent, or at the root when parent is null, at local position
    /// (x, y, 0). It sets the active flag last, so an object made with active false stays inactive
    /// while children are added under it.
    /// </summary>
    public static GameObject Obj(string name, Transform parent = null, bool active = true, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        // Passing false for worldPositionStays keeps the local position as given, instead of
        // adjusting it to keep a world position.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    public static Text Label(string name, Transform parent, string text = "")
    {
        // Each label gets its own child object, so a scene script or a Host path finds a Text by
        // that child's name, for example "Text".
        Text label = Obj(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static Button Button(string name, Transform parent, Action onClick = null)
    {
        GameObject go = Obj(name, parent);
        // Host.Show prints this Image's colour and sprite only when they differ from opaque white
        // with no sprite, so a plain button prints just its name.
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        // The lambda adapts a plain Action to the UnityEvent. A null onClick leaves the button
        // with no listener, as for the Remove and Save buttons.
        if (onClick != null) button.onClick.AddListener(() => onClick());
        return button;
    }

    /// <summary>A setting row: a SettingsItem of that type (none for null), sized for the options list.</summary>
    public static GameObject Setting(string name, Transform content, SettingTypes? type, bool active = true)
    {
        GameObject item = Obj(name, content, active);
        ((RectTransform)item.transform).sizeDelta = new Vector2(400, 50);
        // A null type gives a row with no SettingsItem, as for the Release row in the Marbles
        // scene and the Segments slider in the Wheel scene.
        if (type != null) item.AddComponent<SettingsItem>().type = type.Value;
        return item;
    }

    /// <summary>A slider with its number display beside it, as OptionsManager.UpdateNumberDisplay expects.</summary>
    public static Slider NumberSetting(string name, Transform content, SettingTypes? type, float value, Action<Slider> onChange, bool active = true)
    {
        GameObject item = Setting(name, content, type, active);
        // The slider sits on a child named "Slider", and its number text on a sibling named
        // "Text", both directly under the row.
        Slider slider = Obj("Slider", item.transform).AddComponent<Slider>();
        slider.value = value;
        // The label starts as value.ToString(). Under the invariant culture that Host sets, 0.5
        // prints as "0.5".
        Label("Text", item.transform, value.ToString());
        // The listener ignores the new value and passes the slider itself, so the handler reads
        // slider.value and can reach the row through its transform.
        slider.onValueChanged.AddListener(_ => onChange(slider));
        return slider;
    }

    /// <summary>A toggle button whose first child is its check mark.</summary>
    public static Button ToggleSetting(string name, Transform content, SettingTypes type, bool on, Action<Button> onClick)
    {
        GameObject item = Setting(name, content, type);
        // button is declared before the call so the lambda captures the variable. By the time a
        // click runs the lambda, the variable holds the finished button, which is what onClick
        // receives.
        Button button = null;
        button = Button("Button", item.transform, () => onClick(button));
        // The check mark is the button's first and only child, and its active flag shows the
        // starting state.
        Obj("Check", button.transform, on);
        return button;
    }

    public static InputField Input(string name, Transform parent, Action<InputField> onEndEdit = null)
    {
        InputField input = Obj(name, parent).AddComponent<InputField>();
        // As with sliders, the handler receives the InputField itself rather than the edited
        // string.
        if (onEndEdit != null) input.onEndEdit.AddListener(_ => onEndEdit(input));
        return input;
    }

    public static void RewardNameSetting(Transform content, OptionsManager options, TwitchManager twitch)
    {
        // The row gets an input child named "Input" that reports to options.RewardName. Its text
        // starts as the TwitchManager's rewardName, which Common set from its argument.
        Input("Input", Setting("RewardName", content, SettingTypes.RewardName).transform, options.RewardName).text = twitch.rewardName;
    }

    public static void FramerateSetting(Transform content, OptionsManager options)
    {
        // The framerate slider starts at 60, the same as the default of GameManager's frameRate
        // field.
        NumberSetting("Framerate", content, SettingTypes.Framerate, 60, options.ChangeFramerate);
    }

    /// <summary>The objects every scene has: camera, managers, the Twitch object (once), a canvas with
    /// buttons that load each scene, and its options list.</summary>
    public static (GameObject managers, Transform canvas, Transform content, TwitchManager twitch) Common(string rewardName)
    {
        // Each scene gets its own camera, because GameManager.Awake reads Camera.main to set the
        // background colour.
        Obj("Main Camera").AddComponent<Camera>();
        // The Twitch object is built only when none exists. RedemptionsManager calls
        // DontDestroyOnLoad on it, so later scene loads reuse the first object along with its chat
        // and EventSub connections.
        if (!GameObject.Find("Twitch"))
        {
            GameObject twitchObject = Obj("Twitch");
            ChatManager chat = twitchObject.AddComponent<ChatManager>();
            RedemptionsManager redemptions = twitchObject.AddComponent<RedemptionsManager>();
            // A missing variable becomes "", and RedemptionsManager.Start then skips signing in.
            redemptions.clientId = Environment.GetEnvironmentVariable("TWITCH_CLIENT_ID") ?? "";
            redemptions.clientSecret = Environment.GetEnvironmentVariable("TWITCH_CLIENT_SECRET") ?? "";
            // TWITCH_SERVER (host:port) points HTTP, EventSub and chat at the Twitch stand-in.
            string server = Environment.GetEnvironmentVariable("TWITCH_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                TwitchSDK.TwitchApiCallHelper.TwitchServer = "http://" + server;
                redemptions.eventSubUrl = "ws://" + server + "/ws";
                chat.server = server.Split(':')[0];
            }
        }
        // SaveManager, GameManager, UIManager and TwitchManager share one Managers object. Each
        // scene builder adds its own manager to it, for example LoadoutManager.
        GameObject managers = Obj("Managers");
        managers.AddComponent<SaveManager>();
        managers.AddComponent<GameManager>();
        managers.AddComponent<UIManager>();
        TwitchManager twitch = managers.AddComponent<TwitchManager>();
        // The callers pass "Wheel", "Marble" or "Loadout".
        twitch.rewardName = rewardName;
        Transform canvas = Obj("Canvas").transform;
        Transform scenes = Obj("Scenes", canvas).transform;
        // A foreach variable is fresh on each pass, so each button's lambda loads its own scene.
        // The button names match the scene names registered in Host.
        foreach (string scene in new[] { "Wheel", "Marbles", "Loadout" }) Button(scene, scenes, () => SceneManager.LoadScene(scene));
        Transform hidden = Obj("HiddenDetails", canvas).transform;
        // This builds HiddenDetails/Options/Viewport/Content. The scenes add their options manager
        // three parents above content, on the Options object.
        Transform content = Obj("Content", Obj("Viewport", Obj("Options", hidden).transform).transform).transform;
        // The layout group stacks the 400×50 setting rows with 10 units between them.
        content.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10;
        return (managers, canvas, content, twitch);
    }

    /// <summary>Sets a serialized private field, as the editor does.</summary>
    public static void Set(object target, string field, object value)
    {
        // Finds the field by name, public or not, and assigns it. A misspelt name makes GetField
        // return null, so SetValue throws NullReferenceException. A value of the wrong type throws
        // ArgumentException.
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
