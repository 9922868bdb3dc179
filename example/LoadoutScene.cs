/*
 * The Loadout scene: the roll display with its row template, the queue button and the options
 * list with the game dropdown, built in code as the scripts look them up.
 */
using Loadout;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class LoadoutScene
{
    public static void Create()
    {
        // "Loadout" becomes the reward name the scene's TwitchManager starts with.
        var (managers, canvas, content, twitch) = Common("Loadout");
        LoadoutManager loadout = managers.AddComponent<LoadoutManager>();

        // The queue button gets a label child named "Text".
        Label("Text", Button("NextInQueue", canvas, loadout.NextInQueue).transform);
        Transform display = Obj("Loadout Display", canvas).transform;
        // The inactive row named Template holds a Text, an inactive Lock and an Image under a
        // 600×125 image button.
        GameObject row = Obj("Template", display, false);
        ((RectTransform)row.transform).sizeDelta = new Vector2(600, 125);
        row.AddComponent<Image>().sprite = new Sprite { name = "Row" };
        row.AddComponent<Button>();
        Label("Text", row.transform);
        Obj("Lock", row.transform, false);
        Obj("Image", row.transform).AddComponent<Image>();

        // The options manager goes on the Options object, three parents above content.
        LoadoutOptionsManager options = content.parent.parent.parent.gameObject.AddComponent<LoadoutOptionsManager>();
        GameObject gameSelect = Setting("Game Select", content, SettingTypes.LoadoutGame);
        Dropdown games = gameSelect.AddComponent<Dropdown>();
        // The dropdown starts with one empty option, so value 0 names an existing option.
        games.options.Add(new Dropdown.OptionData(""));
        // The handler receives the dropdown itself and reads its value there.
        games.onValueChanged.AddListener(_ => options.ChangeGame(games));
        RewardNameSetting(content, options, twitch);
        ToggleSetting("LoadoutDupes", content, SettingTypes.LoadoutDupes, loadout.noDupes, options.AllowDupes);
        ToggleSetting("LoadoutQueue", content, SettingTypes.LoadoutQueue, loadout.hasQueue, options.EnableQueue);
        FramerateSetting(content, options);

        Button("Roll", canvas, loadout.GetRandomLoadout);
        Button("Clear Queue", canvas, loadout.ClearQueue);
    }
}
