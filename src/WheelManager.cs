/*
 * Runs the prize wheel: it keeps the current segments in curWheel, rebuilds them whenever entries
 * are added, removed or loaded, spins the segment parent at a decaying speed, ticks as segments
 * pass the pointer, and shows the winner. Every rebuild goes through SetNewWheel, which replaces
 * curWheel with what creator.SetWheel returns and saves by default. A spin runs SpinWheel, then
 * DecelWheel each frame, then EndSpin and DisplayResult. The winner is kept as markedForDeletion
 * and, when deleteAfterSelection is set, removed at the start of the next spin.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class WheelManager : MonoBehaviour
{
    [HideInInspector]
    public WheelCreator creator = new WheelCreator();
    TwitchManager twitch;
    public int startSpeed = 1000;
    [HideInInspector]
    public int decelSpeed = 100;
    [HideInInspector]
    public bool deleteAfterSelection = true;
    [SerializeField]
    Transform parent;
    [HideInInspector]
    public float tickVolume = 0.5f;
    [SerializeField]
    AudioClip tickSound;
    /// <summary>
    /// Current spin speed in degrees per second; 0 means idle.
    /// </summary>
    float curSpeed;
    Text DebugDisplay;
    List<WheelSegment> curWheel = new List<WheelSegment>();
    /// <summary>
    /// Last winner, kept as user and text and matched by value in DeleteOldSegment.
    /// </summary>
    UserInput markedForDeletion;
    GameObject spinButton;
    Transform pointer;
    /// <summary>
    /// Subscribes to reward events, applies custom images, then replays each stored redemption for
    /// rewardName. CheckAllScenes runs whether or not any were found.
    /// </summary>
    private void Start() {
        twitch = FindObjectOfType<TwitchManager>();
        twitch.rewardEvent.AddListener(UpdateWheel);
        RedemptionsManager redemptions = FindObjectOfType<RedemptionsManager>();
        var checkResult = redemptions.GetRewardsByName(twitch.rewardName);
        SetWheelImages();
        if (checkResult == null) {
            if (redemptions.checkingScenes) redemptions.CheckAllScenes();
            return;
        }        
        foreach (var item in checkResult) UpdateWheel(item);
        if (redemptions.checkingScenes) redemptions.CheckAllScenes();
    }

    /// <summary>
    /// Each image that TryGetImage finds replaces a default sprite. The wheel image also goes onto
    /// the segment Template's Fill, so segments built later inherit it.
    /// </summary>
    private void SetWheelImages() {
        Transform wheel = GameObject.Find("Canvas").transform.Find("WheelObject");
        UIManager ui = FindObjectOfType<UIManager>();
        SaveManager save = FindObjectOfType<SaveManager>();
        Texture2D result = ui.TryGetImage(save.GetDatapath("/Images/"), "Wheel");
        if (result)  {
            wheel.GetComponent<Image>().sprite = ui.Texture2DToSprite(result);
            wheel.Find("SegmentParent").Find("Template").Find("Fill").GetComponent<Image>().sprite = ui.Texture2DToSprite(result);
        }
        result = ui.TryGetImage(save.GetDatapath("/Images/"), "Pointer");
        if (result) wheel.Find("Pointer").Find("Model").GetComponent<Image>().sprite = ui.Texture2DToSprite(result);
        result = ui.TryGetImage(save.GetDatapath("/Images/"), "Button");
        if (result) wheel.parent.Find("Spin").GetComponent<Image>().sprite = ui.Texture2DToSprite(result);
    }

    #region Wheel Management
    /// <summary>
    /// Reward-event handler; redemptions for any other reward are ignored.
    /// </summary>
    public void UpdateWheel(UserInput userInput) {
        if (userInput.redeemed != twitch.rewardName) return;
        UpdateWheel(false, userInput);
    }
    /// <summary>
    /// Rebuilds the whole wheel: copies every current segment's user and text into fresh inputs,
    /// appends userInput (if any) last, and passes them all to SetNewWheel. With null it only
    /// redraws, e.g. after colors or deletions change.
    /// </summary>
    public void UpdateWheel(bool saves, UserInput userInput = null) {
        List<UserInput> toSend = new List<UserInput>();
        foreach (WheelSegment item in curWheel) toSend.Add(new UserInput(item.user, item.text));
        if (userInput != null) toSend.Add(userInput);
        SetNewWheel(toSend.ToArray());
    }
    /// <summary>
    /// Replaces every segment with amount placeholder entries.
    /// </summary>
    public void SetTestSegments(int amount) { SetNewWheel(GetTestInputs(amount)); }

    public WheelSegment[] GetSegments() {
        return curWheel.ToArray();
    }

    #region Wheel Creator
    /// <summary>
    /// With no parent it logs an error and leaves curWheel as it was.
    /// </summary>
    public void SetNewWheel(UserInput[] inputs, bool saves = true) {
        if (!parent) { Debug.LogError("No wheel parent found."); return; }
        curWheel = creator.SetWheel(parent, inputs);
        foreach (WheelSegment item in curWheel) item.transform.gameObject.SetActive(true);
        if (saves) FindObjectOfType<SaveManager>().Save();
    }
    #endregion
    #region Test Functions
    UserInput[] GetTestInputs(int amount) {
        List<UserInput> result = new List<UserInput>();
        for (int i = 0; i < amount; i++) result.Add(new UserInput("User", string.Format("[{0}]This is text.", i)));
        return result.ToArray();
    }
    #endregion
    #endregion
    #region Wheel Functions
    /// <summary>
    /// Ignored while a spin runs. The previous winner is removed and the wheel rebuilt before the
    /// empty check, so removing the last segment leaves nothing to spin.
    /// </summary>
    public void SpinWheel() {
        if (curSpeed > 0) return;
        if (deleteAfterSelection && markedForDeletion != null) { 
            DeleteOldSegment();
            UpdateWheel(true);
        }
        if (curWheel.Count <= 0) return;
        if (!spinButton) spinButton = GameObject.Find("Canvas").transform.Find("Spin").gameObject;
        // Picks the segment the tick tracking starts from; lastDist is reset so the first distance
        // is taken as a baseline.
        FindClosest(true, out trackedWheel);
        lastDist = -1;
        curSpeed = startSpeed;
        spinButton.SetActive(false);
    }
    public void DeleteSegment(WheelSegment segment) { curWheel.Remove(segment); }
    /// <summary>
    /// Removes only the first segment whose user and text both match, so of two identical entries
    /// one survives.
    /// </summary>
    private void DeleteOldSegment() {
        WheelSegment wheel = null;
        foreach (var item in curWheel) {
            if (item.user == markedForDeletion.user && item.text == markedForDeletion.text) {
                wheel = item;
                break;
            }
        }
        if (wheel != null) DeleteSegment(wheel);
    }
    void Update() {
        // Called with false, so it returns at once; passing true shows the speed readout.
        ShowDebug(false);
        if (curSpeed == 0) return;
        DecelWheel();
    }
    /// <summary>
    /// Turns the parent by speed times frame time and lowers the speed by decelSpeed per second.
    /// With 1000 and 100 the spin lasts 10 seconds and covers about 5000 degrees, roughly 14 turns.
    /// </summary>
    void DecelWheel() {
        parent.eulerAngles += new Vector3(0, 0, curSpeed * Time.deltaTime);
        curSpeed -= decelSpeed * Time.deltaTime;
        PlayTick();
        if (curSpeed <= 0) EndSpin();
    }
    float lastDist = -1;
    int trackedWheel = -1;
    /// <summary>
    /// Follows the tracked segment's distance to the pointer. While it shrinks, only the new
    /// minimum is stored. Once it grows, the segment has passed, so tracking moves to the next
    /// index (wrapping to 0) and a new GameObject plays tickSound at tickVolume. An index of -1
    /// turns ticking off.
    /// </summary>
    void PlayTick() {
        if (trackedWheel == -1) return;
        var dist = Vector3.Distance(pointer.position, curWheel[trackedWheel].transform.GetComponentInChildren<Text>().transform.position);
        if (dist < lastDist || lastDist == -1) {
            lastDist = dist;
            return;
        }
        lastDist = -1;
        trackedWheel++;
        if (trackedWheel > curWheel.Count - 1) trackedWheel = 0;
        print(curWheel[trackedWheel].transform);
        GameObject soundItem = new GameObject();
        AudioSource audioSource = soundItem.AddComponent<AudioSource>();
        audioSource.clip = tickSound;
        audioSource.volume = tickVolume;
        audioSource.Play();
        soundItem.AddComponent<AudioItem>();
        soundItem.name = "SoundItem";
    }
    /// <summary>
    /// Shows the segment nearest the pointer; resetting trackedWheel stops ticks until the next
    /// spin.
    /// </summary>
    void EndSpin() {
        curSpeed = 0;
        spinButton.SetActive(true);
        DisplayResult(FindClosest());
        trackedWheel = -1;
    }
    void DisplayResult(WheelSegment result) {
        Transform resultScreen = GameObject.Find("Canvas").transform.Find("ResultScreen").Find("ResultParent").Find("Display");
        resultScreen.Find("User").GetComponentInChildren<Text>().text = result.user;
        resultScreen.Find("Text").GetComponent<Text>().text = result.text;
        // GrowScript shrinks the display to zero scale, then grows it back.
        resultScreen.GetComponent<GrowScript>().Invoke();
        markedForDeletion = new UserInput(result.user, result.text);
        // Display's grandparent is the ResultScreen root that is shown.
        resultScreen.parent.parent.gameObject.SetActive(true);
    }

    WheelSegment FindClosest(bool isBelow = false) { return FindClosest(isBelow, out int none); }
    /// <summary>
    /// Measures the distance from the pointer to each segment's text, keeps the nearest, and
    /// returns it with its index in curWheel. An empty wheel returns null and index 0.
    /// </summary>
    WheelSegment FindClosest(bool isBelow, out int result) {
        if (!pointer) pointer = transform.Find("Pointer");
        WheelSegment curClosest = null;
        float curDist = 0;
        float setDist = 0;
        int curObj = 0;
        result = 0;
        foreach (var wheel in curWheel) {
            curDist = Vector3.Distance(pointer.position, wheel.transform.GetComponentInChildren<Text>().transform.position);
            curObj++;
            if (curClosest == null) {
                curClosest = wheel;
                setDist = curDist;
                result = curObj - 1;
            }
            else if (setDist > curDist) {
                // With isBelow, a closer segment whose text lies below the pointer is passed over.
                // The first segment is taken regardless, since this check is only in the else
                // branch.
                if (isBelow && wheel.transform.GetComponentInChildren<Text>().transform.position.y < pointer.position.y) continue;
                curClosest = wheel;
                setDist = curDist;
                result = curObj - 1;
            }
        }
        return curClosest;
    }
    #endregion
    #region Debug Functions
    private void ShowDebug(bool displays = false) {
        if (!displays) return;
        if (!DebugDisplay) DebugDisplay = GameObject.Find("DebugDisplay").GetComponent<Text>();
        DebugDisplay.text = "";
        DebugDisplay.text += string.Format("Speed: {0:00.00}", curSpeed);
    }
    #endregion
    #region Loading
    /// <summary>
    /// Splits each line at its first colon, so the text may hold colons: "Ann:hi: there" gives user
    /// "Ann" and text "hi: there". Lines with no colon are skipped. Each entry rebuilds the wheel,
    /// and the array comes back unchanged.
    /// </summary>
    public string[] LoadSegments(string[] segments) {
        for (int i = 0; i < segments.Length; i++) {
            if (!segments[i].Contains(':')) continue;
            var user = segments[i].Split(':')[0];
            UpdateWheel(false, new UserInput(user, segments[i].Substring(user.Length + 1)));
        }
        return segments;
    }

    /// <summary>
    /// Each non-empty line reads "name:r,g,b,a" as ints cast to bytes, e.g. "Color 1:255,0,0,255".
    /// "App Background" goes to the GameManager; other lines replace segmentColors, in order.
    /// </summary>
    public string[] LoadColors(string[] colors) {
        List<ColorDisplay> result = new List<ColorDisplay>();
        foreach (string color in colors) {
            if (color == "") continue;
            string name = color.Split(':')[0];
            string[] colorValue = color.Split(':')[1].Split(',');
            Color32 newColor = new Color32((byte)int.Parse(colorValue[0]), (byte)int.Parse(colorValue[1]), (byte)int.Parse(colorValue[2]), (byte)int.Parse(colorValue[3]));
            if (name == "App Background") FindObjectOfType<GameManager>().SetAppBackground(newColor);
            else result.Add(new ColorDisplay(name, newColor));
        }
        creator.segmentColors = result.ToArray();
        return colors;
    }
    #endregion
}
