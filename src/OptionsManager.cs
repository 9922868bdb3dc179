/*
 * Base class for handlers bound to option controls: each handler writes a control's value into the
 * relevant manager and then saves. Manager references are cached per instance and searched for in
 * the scene only when missing. UpdateNumberDisplay mirrors a slider's value into a sibling object
 * named Text, and ChangeButtonState treats a button's first child as its checkmark.
 */
using UnityEngine;
using UnityEngine.UI;
using Loadout;

public class OptionsManager : MonoBehaviour 
{
    private MarbleManager marbleManager;
    private WheelManager wheelManager;
    private LoadoutManager loadoutManager;
    private TwitchManager twitchManager;
    private SaveManager saveManager;
    private GameManager gameManager;

    public void Initialize() 
    {
        GetManager(out saveManager);
        // Sizes the settings window as soon as the handler starts.
        saveManager.ResizeSettingsWindow();
    }

    public void RewardName(InputField input) 
    {
        GetManager(out twitchManager);

        twitchManager.rewardName = input.text;
        GetManager(out saveManager);
        TrySave();
    }

    public void ChangeFramerate(Slider input) 
    {
        GetManager(out gameManager);

        gameManager.ChangeFramerate((int)UpdateNumberDisplay(input), false);
        GetManager(out saveManager);
        TrySave();
    }

    public float UpdateNumberDisplay(Slider input) 
    {
        input.transform.parent.Find("Text").GetComponent<Text>().text = input.value.ToString();
        return input.value;
    }

    /// <summary>
    /// Flips the first child's active state and returns the new state, which callers use as the
    /// setting's new value.
    /// </summary>
    public bool ChangeButtonState(Button button) 
    {
        GameObject check = button.transform.GetChild(0).gameObject;
        check.SetActive(!check.activeSelf);

        return check.activeSelf;
    }

    public void TrySave() 
    {
        GetManager(out saveManager);
        saveManager.Save();
    }

    /// <summary>
    /// Unity's object test treats a destroyed manager as missing, so a replaced manager is found
    /// again on the next call.
    /// </summary>
    public void GetManager(out MarbleManager manager) 
    {
        if (!marbleManager) { marbleManager = FindObjectOfType<MarbleManager>(); }
        manager = marbleManager;
    }

    public void GetManager(out WheelManager manager) 
    {
        if (!wheelManager) { wheelManager = FindObjectOfType<WheelManager>(); }
        manager = wheelManager;
    }

    public void GetManager(out LoadoutManager manager) 
    {
        if (!loadoutManager) { loadoutManager = FindObjectOfType<LoadoutManager>(); }
        manager = loadoutManager;
    }

    public void GetManager(out TwitchManager manager) 
    {
        if (!twitchManager) { twitchManager = FindObjectOfType<TwitchManager>(); }
        manager = twitchManager;
    }

    public void GetManager(out SaveManager manager) 
    {
        if (!saveManager) { saveManager = FindObjectOfType<SaveManager>(); }
        manager = saveManager;
    }

    public void GetManager(out GameManager manager) 
    {
        if (!gameManager) { gameManager = FindObjectOfType<GameManager>(); }
        manager = gameManager;
    }
}
