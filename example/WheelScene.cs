/*
 * The Wheel scene, built in code with the objects, components and values the scripts look up.
 */
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class WheelScene
{
    public static void Create()
    {
        // "Wheel" becomes the reward name the scene's TwitchManager starts with.
        var (managers, canvas, content, twitch) = Common("Wheel");

        GameObject wheelObject = Obj("WheelObject", canvas);
        wheelObject.AddComponent<Image>();
        // The wheel's Image and its WheelManager share the WheelObject.
        WheelManager wheel = wheelObject.AddComponent<WheelManager>();
        Transform segmentParent = Obj("SegmentParent", wheelObject.transform).transform;
        // The inactive segment template is a Slider with a Fill image and a TextHolder.
        Transform template = Obj("Template", segmentParent, false).transform;
        template.gameObject.AddComponent<Slider>();
        Obj("Fill", template).AddComponent<Image>();
        // The segment's text sits 200 units above the template's centre.
        Label("Text", Obj("TextHolder", template).transform).transform.localPosition = new Vector3(0, 200, 0);
        // The pointer sits 300 units above the wheel, with its image on the child named Model.
        Obj("Model", Obj("Pointer", wheelObject.transform, y: 300).transform).AddComponent<Image>();
        // The private field "parent" receives SegmentParent through reflection, so the name must
        // match the field exactly.
        Set(wheel, "parent", segmentParent);
        // The tick sound is a 0.1-second clip named "Tick".
        Set(wheel, "tickSound", new AudioClip { name = "Tick", length = 0.1f });

        Button("Spin", canvas, wheel.SpinWheel);
        // The result screen starts hidden. Its Display carries a GrowScript and two labels.
        GameObject resultScreen = Obj("ResultScreen", canvas, false);
        GameObject display = Obj("Display", Obj("ResultParent", resultScreen.transform).transform);
        display.AddComponent<GrowScript>();
        Label("Text", Obj("User", display.transform).transform);
        // Both labels are named "Text": "Text" on Display finds this direct child, and "User/Text"
        // finds the other.
        Label("Text", display.transform);
        Button("Close", resultScreen.transform, () => resultScreen.SetActive(false));

        // Both windows exist before the options rows are built.
        SegmentWindow(canvas);
        ColorWindow(canvas);

        // The options manager goes on the Options object, three parents above content.
        WheelOptionsManager options = content.parent.parent.parent.gameObject.AddComponent<WheelOptionsManager>();
        NumberSetting("StartSpeed", content, SettingTypes.StartSpeed, wheel.startSpeed, options.ChangeStartSpeed);
        NumberSetting("DecelSpeed", content, SettingTypes.DecelSpeed, wheel.decelSpeed, options.ChangeDecelSpeed);
        RewardNameSetting(content, options, twitch);
        ToggleSetting("DeleteAfterSelection", content, SettingTypes.DeleteAfterSelection, wheel.deleteAfterSelection, options.RemoveAfterSelection);
        // The WheelColors and WheelSegments rows are inactive and have no children.
        Setting("WheelColors", content, SettingTypes.WheelColors, false);
        Setting("WheelSegments", content, SettingTypes.WheelSegments, false);
        NumberSetting("WheelTickVolume", content, SettingTypes.WheelTickVolume, wheel.tickVolume, options.ChangeTickVolume);
        FramerateSetting(content, options);
        // The Segments slider has no SettingsItem, starts at 0 and reports to SetSegments.
        NumberSetting("Segments", content, null, 0, options.SetSegments);
    }

    static void SegmentWindow(Transform canvas)
    {
        // The Segments window starts hidden and carries the SegmentDisplay.
        GameObject window = Obj("Segments", canvas, false);
        SegmentDisplay segments = window.AddComponent<SegmentDisplay>();
        // The list uses the same Scroll View/Viewport/Content nesting as the options list.
        Transform list = Obj("Content", Obj("Viewport", Obj("Scroll View", window.transform).transform).transform).transform;
        list.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10;
        // The inactive 400×100 template holds a Top with a Name label and a Remove button without
        // a listener, and a Bottom with a Text.
        GameObject item = Obj("Template", list, false);
        ((RectTransform)item.transform).sizeDelta = new Vector2(400, 100);
        Transform top = Obj("Top", item.transform).transform;
        Label("Name", top);
        Button("Remove", top);
        Label("Text", Obj("Bottom", item.transform).transform);
        InputField input = Input("Input", window.transform);
        // Add passes the input field itself, which is read at click time.
        Button("Add", window.transform, () => segments.AddSegment(input));
        Button("Close", window.transform, () => window.SetActive(false));
        // ViewSegments sits on the canvas, outside the hidden window, so it can be clicked while
        // the window is closed.
        Button("ViewSegments", canvas, segments.View);
    }

    static void ColorWindow(Transform canvas)
    {
        GameObject window = Obj("Colors", canvas, false);
        ColorView colors = window.AddComponent<ColorView>();
        Transform list = Obj("Content", Obj("Viewport", Obj("Scroll View", window.transform).transform).transform).transform;
        // The grid places 150×150 cells 10 units apart.
        GridLayoutGroup grid = list.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(150, 150);
        grid.spacing = new Vector2(10, 10);
        // The inactive template holds a Top with a Name and an Options group, and a Bottom image.
        GameObject item = Obj("Template", list, false);
        Transform top = Obj("Top", item.transform).transform;
        Label("Name", top);
        Transform itemOptions = Obj("Options", top).transform;
        Button("Remove", itemOptions);
        // The Edit button's first child is its Panel.
        Obj("Panel", Button("Edit", itemOptions).transform);
        Obj("Bottom", item.transform).AddComponent<Image>();

        // The edit menu lives inside the Colors window and starts hidden.
        GameObject editMenu = Obj("Edit Menu", window.transform, false);
        Transform editDisplay = Obj("Display", editMenu.transform).transform;
        Label("Header", editDisplay);
        Transform sliders = Obj("Colors", editDisplay).transform;
        foreach (string channel in new[] { "Red", "Green", "Blue" })
        {
            // Each channel object, Red, Green or Blue, holds one child named "Slider".
            Slider slider = Obj("Slider", Obj(channel, sliders).transform).AddComponent<Slider>();
            // Each pass captures its own slider, so every listener passes the slider that changed.
            slider.onValueChanged.AddListener(_ => colors.UpdateColorDisplay(slider));
        }
        GameObject preview = Obj("Preview", editDisplay);
        preview.AddComponent<Image>();
        // The Transparency button's first child is Check, the same layout ToggleSetting builds.
        Obj("Check", Button("Button", Obj("Transparency", preview.transform).transform).transform);
        // Save gets no listener.
        Button("Save", editMenu.transform);
        Button("Close", editMenu.transform, () => editMenu.SetActive(false));

        // The View buttons sit on the canvas, while AddColor and Close sit inside the window.
        Button("ViewColors", canvas, colors.View);
        Button("AddColor", window.transform, colors.Add);
        Button("Close", window.transform, () => window.SetActive(false));
    }
}
