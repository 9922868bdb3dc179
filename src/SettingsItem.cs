/*
 * Represents one setting row and converts it to and from a line of the save file: Save returns
 * type=value, and Load applies a value and returns the same form. ModifyValue does both
 * directions: a non-empty addon is parsed and assigned, then the current value is pushed into the
 * row's slider, input field, checkbox or dropdown and returned as text. Managers are looked up on
 * demand and cached. Wheel segments and colours travel as newline-separated lines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Loadout;

public class SettingsItem : MonoBehaviour 
{
    public SettingTypes type;

    private WheelManager wManager;
    private LoadoutManager lManager;

    private MarbleManager mManager;
    private TwitchManager tManager;
    private GameManager gManager;

    public string Load(string addon) 
    {
        return ModifySetting(addon);
    }

    public string Save(bool hasType = true) 
    {
        return ModifySetting("", hasType);
    }

    /// <summary>
    /// With hasType false the caller gets the bare value without the type= prefix.
    /// </summary>
    private string ModifySetting(string addon = "", bool hasType = true) 
    {
        if (hasType) 
        {
            return type.ToString() + "=" + ModifyValue(addon);
        }

        return ModifyValue(addon);
    }

    public string ModifyValue(string addon = "") 
    {
        // Only the two wheel list cases build this; every other case returns directly.
        string result = "";
    
        // Searched for on each call until found, then reused.
        if (!wManager) { wManager = FindObjectOfType<WheelManager>(); }
        if (!lManager) { lManager = FindObjectOfType<LoadoutManager>(); }

        if (!mManager) { mManager = FindObjectOfType<MarbleManager>(); }
        if (!tManager) { tManager = FindObjectOfType<TwitchManager>(); }
        if (!gManager) { gManager = FindObjectOfType<GameManager>(); }

        switch (type) 
        {
            case SettingTypes.StartSpeed:
                // An empty addon means read only, which is what Save passes, so the field keeps
                // its value.
                if (addon != "") { wManager.startSpeed = int.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = wManager.startSpeed;
                return wManager.startSpeed.ToString();

            case SettingTypes.DecelSpeed:
                if (addon != "") { wManager.decelSpeed = int.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = wManager.decelSpeed;
                return wManager.decelSpeed.ToString();

            case SettingTypes.RewardName:
                if (addon != "") { tManager.rewardName = addon; }
                transform.GetComponentInChildren<InputField>().text = tManager.rewardName;
                return tManager.rewardName;

            case SettingTypes.DeleteAfterSelection:
                if (addon != "") { wManager.deleteAfterSelection = GetBool(addon); }
                // The button's first child is its checkmark, shown when the flag is true.
                transform.GetComponentInChildren<Button>().transform.GetChild(0).gameObject.SetActive(wManager.deleteAfterSelection);
                return wManager.deleteAfterSelection.ToString();

            case SettingTypes.WheelSegments:
                if (addon != "")
                {
                    // Each line is handed to the wheel manager, and the lines it returns are
                    // joined back into one string.
                    result += GetSegments(wManager.LoadSegments(SplitSegments(addon)));
                }
                else 
                {
                    List<string> segments = new List<string>();
                    foreach (var segment in wManager.GetSegments()) 
                    {
                        // Each segment is stored as user:text on its own line.
                        segments.Add(segment.user + ":" + segment.text);
                    }
                    result += GetSegments(segments.ToArray());
                }
                break;

            case SettingTypes.WheelColors:
                if (addon != "")
                {
                    result += GetSegments(wManager.LoadColors(SplitSegments(addon)));
                }
                else 
                {
                    List<string> colors = new List<string>();
                    ColorDisplay backgroundColor = FindObjectOfType<GameManager>().GetAppBackgroundColor();
                    // The background colour comes first, then the wheel colours; a Color32 printed
                    // as RGBA(255, 0, 0, 255) becomes 255,0,0,255 once the label, brackets and
                    // spaces are removed.
                    colors.Add(backgroundColor.name + ":" + backgroundColor.color.ToString().Replace("RGBA","").Replace("(","").Replace(")","").Replace(" ",""));
                    
                    foreach (var color in wManager.creator.segmentColors)
                    {
                        colors.Add(color.name + ":" + color.color.ToString().Replace("RGBA","").Replace("(","").Replace(")","").Replace(" ",""));
                    }
                    result += GetSegments(colors.ToArray());
                }
                break;

            case SettingTypes.LoadoutDupes:
                if (addon != "") { lManager.noDupes = GetBool(addon); }
                transform.GetComponentInChildren<Button>().transform.GetChild(0).gameObject.SetActive(lManager.noDupes);
                return lManager.noDupes.ToString();

            case SettingTypes.LoadoutGame:
                if (addon != "") { lManager.SetLoadout(addon); }
                Dropdown dropdown = transform.GetComponent<Dropdown>();
                // Returns the label of the selected dropdown option, so the saved value is what
                // the dropdown shows rather than the addon.
                return dropdown.options[dropdown.value].text;

            case SettingTypes.LoadoutQueue:
                if (addon != "") { lManager.hasQueue = GetBool(addon); }
                transform.GetComponentInChildren<Button>().transform.GetChild(0).gameObject.SetActive(lManager.hasQueue);
                return lManager.hasQueue.ToString();

            case SettingTypes.WheelTickVolume:
                if (addon != "") { wManager.tickVolume = float.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = wManager.tickVolume;
                return wManager.tickVolume.ToString();

            case SettingTypes.MarblesMultipleEntries:
                if (addon != "") { mManager.multipleEntries = GetBool(addon); }
                transform.GetComponentInChildren<Button>().transform.GetChild(0).gameObject.SetActive(mManager.multipleEntries);
                return mManager.multipleEntries.ToString();

            case SettingTypes.MarbleChance:
                if (addon != "") { mManager.chance = int.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = mManager.chance;
                return mManager.chance.ToString();

            case SettingTypes.MarbleRowCount:
                // With no active structure these settings return an empty value and change
                // nothing.
                if (!mManager.structure) { return ""; }
                if (addon != "") { mManager.structure.rowCount = int.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = mManager.structure.rowCount;
                return mManager.structure.rowCount.ToString();

            case SettingTypes.MarblePinCount:
                if (!mManager.structure) { return ""; }
                if (addon != "") { mManager.structure.pinCount = int.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = mManager.structure.pinCount;
                return mManager.structure.pinCount.ToString();

            case SettingTypes.MarblePinSize:
                if (!mManager.structure) { return ""; }
                if (addon != "") { mManager.structure.pinSize = float.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = mManager.structure.pinSize;
                return mManager.structure.pinSize.ToString();

            case SettingTypes.MarbleSize:
                if (!mManager.structure) { return ""; }
                if (addon != "") { mManager.structure.marbleSize = float.Parse(addon); }
                transform.GetComponentInChildren<Slider>().value = mManager.structure.marbleSize;
                return mManager.structure.marbleSize.ToString();

            case SettingTypes.MarbleStructure:
                // Any loaded value is ignored; only the current structure index is reported.
                return mManager.structureNum.ToString();

            case SettingTypes.Framerate:
                if (addon != "") { gManager.ChangeFramerate(int.Parse(addon), false); }
                // The slider and returned text are read back from GameManager rather than taken
                // from addon.
                transform.GetComponentInChildren<Slider>().value = gManager.GetFrameRate();
                return gManager.GetFrameRate().ToString();
        }

        return result;
    }

    private bool GetBool(string addon) 
    {
        // Case-insensitive substring test: "True" and "TRUE" both give true; text without "true"
        // gives false.
        if (addon.ToLower().Contains("true")) { return true; }
        return false;
    }

    private string[] SplitSegments(string segmentsText) 
    {
        return segmentsText.Split('\n');
    }

    private string GetSegments(string[] segments) 
    {
        string result = "";

        for (int i = 0; i<segments.Length;i++) 
        {
            // Newlines inside an entry become spaces so each entry stays on one line; entries are
            // joined with no trailing newline, so {"a:b","c"} gives "a:b\nc".
            result += segments[i].Replace("\n", " ");
            if (segments.Length - 1 != i) 
            {
                result += "\n";
            }
        }

        return result;
    }
}
