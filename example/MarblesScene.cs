/*
 * The Marbles scene: a plinko structure with three buckets and a funnel structure with a release
 * door and one bucket, built in code as the scripts look them up.
 */
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class MarblesScene
{
    public static void Create()
    {
        // "Marble" becomes the reward name the scene's TwitchManager starts with.
        var (managers, canvas, content, twitch) = Common("Marble");

        // The prefab sits under the inactive Prefabs root, so it is not active in the hierarchy.
        // It still carries the MeshRenderer and Collider that copies take from it.
        GameObject prefab = Obj("Marble", Obj("Prefabs", active: false).transform);
        prefab.AddComponent<MeshRenderer>();
        prefab.AddComponent<Collider>();

        Transform levels = Obj("MarbleLevels").transform;
        // Plinko is active and Funnel inactive. Structure sets the flag only after building the
        // children.
        MarbleStructure plinko = Structure("Plinko", levels, prefab, true);
        // The 10×8 board at y=2 lies between the spawn at y=8 and the 10-wide bottom at y=-4.
        Obj("Board", plinko.transform, y: 2).transform.localScale = new Vector3(10, 8, 1);
        Transform bottom = plinko.transform.Find("Bottom");
        // The bucket template stays inactive: a Collect trigger with MarbleBucket and Collider,
        // between walls at x=-0.5 and x=0.5.
        Transform bucket = Obj("Template", bottom, false).transform;
        GameObject collect = Obj("Collect", bucket);
        collect.AddComponent<MarbleBucket>();
        collect.AddComponent<Collider>();
        Obj("WallL", bucket, x: -0.5f);
        Obj("WallR", bucket, x: 0.5f);
        plinko.transform.Find("Board").gameObject.AddComponent<PlinkoCreator>();

        MarbleStructure funnel = Structure("Funnel", levels, prefab, false);
        // Funnel turns off requiresBuckets and gets a single bucket placed directly under Bottom
        // instead of a template.
        funnel.requiresBuckets = false;
        // The door at y=4 lies between the spawn at y=8 and the bottom at y=-4.
        funnel.releaseDoor = Obj("Door", funnel.transform, y: 4);
        GameObject onlyBucket = Obj("Bucket", funnel.transform.Find("Bottom"));
        onlyBucket.AddComponent<MarbleBucket>();
        onlyBucket.AddComponent<Collider>();

        GameObject managerObject = Obj("MarbleManager");
        MarbleManager marbles = managerObject.AddComponent<MarbleManager>();
        // levelsParent is filled through reflection, as the editor fills a serialized field, so
        // the name must match the field exactly.
        Set(marbles, "levelsParent", levels);
        // The starting structure is plinko, the only level built active.
        marbles.structure = plinko;

        // The win panel starts hidden, and its Close button hides it again.
        GameObject winPanel = Obj("WinPanel", canvas, false);
        Label("Text", winPanel.transform);
        Button("Close", winPanel.transform, () => winPanel.SetActive(false));
        MarbleOptionsManager options = content.parent.parent.parent.gameObject.AddComponent<MarbleOptionsManager>();
        RewardNameSetting(content, options, twitch);
        ToggleSetting("MultipleEntries", content, SettingTypes.MarblesMultipleEntries, marbles.multipleEntries, options.MultipleEntries);
        // Each number slider starts at the current value of its field on the MarbleManager or on
        // the plinko structure.
        NumberSetting("Win Chance", content, SettingTypes.MarbleChance, marbles.chance, options.WinChance);
        NumberSetting("Row Count", content, SettingTypes.MarbleRowCount, plinko.rowCount, options.RowCount);
        NumberSetting("Pin Count", content, SettingTypes.MarblePinCount, plinko.pinCount, options.PinCount);
        NumberSetting("PinSize", content, SettingTypes.MarblePinSize, plinko.pinSize, options.PinSize);
        NumberSetting("MarbleSize", content, SettingTypes.MarbleSize, plinko.marbleSize, options.MarbleSize);
        // The Release row has no SettingsItem, and its button calls ReleaseMarbles.
        Button("Button", Setting("Release", content, null).transform, marbles.ReleaseMarbles);
        // The MarbleStructure row is inactive and has no children.
        Setting("MarbleStructure", content, SettingTypes.MarbleStructure, false);
        FramerateSetting(content, options);

        // true steps to the next structure and false to the previous one.
        Button("Next", canvas, () => marbles.ChangeStructure(true));
        Button("Previous", canvas, () => marbles.ChangeStructure(false));
        InputField count = Input("Count", canvas);
        // The lambda reads the Count input when clicked, so "set Canvas/Count 5" followed by
        // "click Canvas/Spawn" passes a field holding "5".
        Button("Spawn", canvas, () => marbles.SpawnMarbles(count));
        Button("Clear", canvas, marbles.ClearMarbles);
    }

    static MarbleStructure Structure(string name, Transform levels, GameObject prefab, bool active)
    {
        // The level is created inactive and keeps that state while its children are added.
        GameObject level = Obj(name, levels, false);
        MarbleStructure structure = level.AddComponent<MarbleStructure>();
        structure.marblePrefab = prefab;
        // Spawn is 4 wide at y=8, Marbles is an empty holder, and Bottom is 10 wide at y=-4.
        Obj("Spawn", level.transform, y: 8).transform.localScale = new Vector3(4, 1, 1);
        Obj("Marbles", level.transform);
        Obj("Bottom", level.transform, y: -4).transform.localScale = new Vector3(10, 1, 1);
        level.SetActive(active);
        return structure;
    }
}
