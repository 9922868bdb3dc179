/*
 * Lists the wheel's segments as rows under a scroll view's Content, each with its user, text and a
 * delete button. View caches Content and the WheelManager once, destroys every row but Template,
 * and rebuilds the rows from GetSegments. DeleteSegment and AddSegment change the wheel through
 * WheelManager, then call View again so the list matches it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SegmentDisplay : MonoBehaviour
{
    WheelManager wheelManager;
    Transform parent;
    bool initialized;
    private void Initialize() {
        if (initialized) return;
        parent = transform.Find("Scroll View").Find("Viewport").Find("Content");
        wheelManager = FindObjectOfType<WheelManager>();
        initialized = true;
    }
    public void View() {
        Initialize();
        // More than one child means rows exist besides the Template.
        if (parent.childCount > 1) {
            foreach (Transform child in parent)
                if (!child.name.Contains("Template"))
                    Destroy(child.gameObject);
        }
        DisplaySegments();
        gameObject.SetActive(true);
    }
    private void DisplaySegments() {
        RectTransform template = parent.Find("Template").GetComponent<RectTransform>();
        float cellsize = template.sizeDelta.y;
        float spacingForDeleteButton = parent.GetComponent<VerticalLayoutGroup>().spacing;
        // Starting at minus one spacing leaves spacing only between rows: n rows give n*cellsize +
        // (n-1)*spacing, e.g. cell 100, spacing 10, 3 rows gives 320.
        float yPosition = -spacingForDeleteButton;
        WheelSegment[] wheelSegments = wheelManager.GetSegments();
        for (int i = 0; i < wheelSegments.Length; i++) {
            WheelSegment segment = wheelSegments[i];
            Transform newItemDisplay = Instantiate(template.transform, parent);
            newItemDisplay.name = string.Format("Segment ({0})", parent.childCount - 1);
            newItemDisplay.Find("Top").Find("Name").GetComponent<Text>().text = segment.user;
            newItemDisplay.Find("Top").Find("Remove").GetComponent<Button>().onClick.AddListener(delegate { DeleteSegment(segment); });
            newItemDisplay.Find("Bottom").GetComponentInChildren<Text>().text = segment.text;
            newItemDisplay.gameObject.SetActive(true);
            yPosition += cellsize + spacingForDeleteButton;
        }
        RectTransform contentSize = parent.GetComponent<RectTransform>();
        contentSize.sizeDelta = new Vector2(contentSize.sizeDelta.x, yPosition);
    }
    private void DeleteSegment(WheelSegment segment) {
        wheelManager.DeleteSegment(segment);
        // Rebuilds the wheel objects from the shortened segment list.
        wheelManager.UpdateWheel(true);
        View();
    }
    public void AddSegment(InputField input) {
        TwitchManager twitch = FindObjectOfType<TwitchManager>();
        // The name that GetUserName returns is stored as the new segment's user; its text comes
        // from the input field, which is then cleared.
        twitch.GetUserName(out string activeUser);
        wheelManager.UpdateWheel(true, new UserInput(activeUser, input.text));
        input.text = "";
        View();
    }
}
