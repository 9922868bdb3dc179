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
        var (managers, canvas, content, twitch) = Common("Loadout");
        LoadoutManager loadout = managers.Add<LoadoutManager>();

        Label("Text", Button("NextInQueue", canvas, loadout.NextInQueue).transform);
        Transform display = Obj("Loadout Display", canvas).transform;
        GameObject row = Obj("Template", display, false);
        ((RectTransform)row.transform).sizeDelta = new Vector2(600, 125);
        row.Add<Image>().sprite = new Sprite { name = "Row" };
        row.Add<Button>();
        Label("Text", row.transform);
        Obj("Lock", row.transform, false);
        Obj("Image", row.transform).Add<Image>();

        LoadoutOptionsManager options = content.parent.parent.parent.gameObject.Add<LoadoutOptionsManager>();
        GameObject gameSelect = Setting("Game Select", content, SettingTypes.LoadoutGame);
        Dropdown games = gameSelect.Add<Dropdown>();
        games.options.Add(new Dropdown.OptionData(""));
        games.onValueChanged.AddListener(_ => options.ChangeGame(games));
        RewardNameSetting(content, options, twitch);
        ToggleSetting("LoadoutDupes", content, SettingTypes.LoadoutDupes, loadout.noDupes, options.AllowDupes);
        ToggleSetting("LoadoutQueue", content, SettingTypes.LoadoutQueue, loadout.hasQueue, options.EnableQueue);
        FramerateSetting(content, options);

        Button("Roll", canvas, loadout.GetRandomLoadout);
        Button("Clear Queue", canvas, loadout.ClearQueue);
    }
}
