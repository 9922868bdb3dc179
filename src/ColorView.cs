/*
 * Shows the wheel's segment colors as a grid of swatches, plus one swatch for the app background,
 * and edits them through an RGB slider menu. View runs a one-time setup that finds the
 * WheelManager and builds the background swatch, then rebuilds the color swatches from
 * manager.creator.segmentColors. Add, Remove and SaveEdit change allColors, copy it back into
 * segmentColors, then rebuild through DisplayColors, which also redraws the wheel. Slider moves
 * only recolor the edit preview; nothing is stored until Save calls SaveEdit for the color that
 * Edit bound to it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]
public class ColorView : MonoBehaviour {
    WheelManager manager;
    bool initialized;
    /// <summary>
    /// Runs once, so the background swatch is built only on the first View; DisplayColors later
    /// spares it because its name contains "App".
    /// </summary>
    private void Initialize() {
        if (initialized) return;
        manager = FindObjectOfType<WheelManager>();
        GetBackgroundColor();
        initialized = true;
    }
    public void View() {
        Initialize();
        DisplayColors();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Mirrors the colors shown in the grid, in the order of their "Color N" names; every change is
    /// copied back into the creator as an array.
    /// </summary>
    List<ColorDisplay> allColors = new List<ColorDisplay>();
    [SerializeField]
    Image colorDisplay;

    #region Background
    /// <summary>
    /// Builds the background swatch like any other, then deletes its Remove button so it cannot be
    /// removed, stretches Edit over the Options area, and insets Edit's Panel 25 units at top and
    /// bottom.
    /// </summary>
    private void GetBackgroundColor() {
        ColorDisplay displayedColor = FindObjectOfType<GameManager>().GetAppBackgroundColor();
        Transform content = transform.Find("Scroll View").Find("Viewport").Find("Content");
        Transform newDisplay = DisplayColor(displayedColor, content);
        newDisplay.name = "App Background";
        Destroy(newDisplay.Find("Top").Find("Options").Find("Remove").gameObject);
        RectTransform editButton = newDisplay.Find("Top").Find("Options").Find("Edit").GetComponent<RectTransform>();
        editButton.offsetMax = new Vector2(0f, 0f);
        editButton.offsetMin = new Vector2(0f, 0f);
        RectTransform panel = editButton.Find("Panel").GetComponent<RectTransform>();
        panel.offsetMax = new Vector2(panel.offsetMax.x, -25f);
        panel.offsetMin = new Vector2(panel.offsetMin.x, 25f);
    }

    /// <summary>
    /// Takes child 1 of Content as the background swatch: Initialize creates it before any color
    /// swatch, so it follows Template when Template is the only earlier child.
    /// </summary>
    private void UpdateBackgroundColor(Color32 color) {
        Transform bgPreview = transform.Find("Scroll View").Find("Viewport").Find("Content").GetChild(1);
        print(color);
        bgPreview.Find("Bottom").GetComponent<Image>().color = color;
    }
    #endregion
    #region Color Wheel
    /// <summary>
    /// Destroys every earlier swatch except Template and the background, then rebuilds the grid
    /// from the creator's colors. With only two children there is nothing to clear.
    /// </summary>
    private void DisplayColors() {
        Transform content = transform.Find("Scroll View").Find("Viewport").Find("Content");
        if (content.childCount > 2) {
            foreach (Transform child in content)
                if (child.name != "Template" && !child.name.Contains("App"))
                    Destroy(child.gameObject);
        }
        if (allColors.Count > 0) allColors.Clear();
        var grid = content.GetComponent<GridLayoutGroup>();
        // Row width is the full screen width over cellSize.x minus one spacing, e.g. 1920 / (200 -
        // 20) = 10.67, which truncates to 10 swatches per row.
        var maxItemsPerRow = (int)(Screen.currentResolution.width / (grid.cellSize.x + grid.spacing.x - (grid.spacing.x * 2)));
        var yChange = grid.cellSize.y + grid.spacing.y;
        // Height starts at one row so a partly filled row still counts; each full row adds
        // another. With 10 per row, 25 colors give 3 rows and 0 colors give 1.
        var yPosition = yChange;
        int curItemsInRow = 0;
        foreach (ColorDisplay color in manager.creator.segmentColors) {
            allColors.Add(color);
            DisplayColor(color, content).name = string.Format("Color {0}", allColors.Count);
            curItemsInRow++;
            if (curItemsInRow >= maxItemsPerRow) {
                curItemsInRow = 0;
                yPosition += yChange;
            }
        }
        RectTransform contentSize = content.GetComponent<RectTransform>();
        contentSize.sizeDelta = new Vector2(contentSize.sizeDelta.x, yPosition);
        // Redraws the wheel from its current segments so they take the new colors; via SetNewWheel
        // this also saves.
        manager.UpdateWheel(true, null);
    }

    /// <summary>
    /// Clones the Template under parent and binds its Remove button (if the clone has one) and Edit
    /// button to closures over this color. Activating the clone shows it. Callers rename the
    /// returned transform.
    /// </summary>
    private Transform DisplayColor(ColorDisplay color, Transform parent) {
        Transform newItemDisplay = Instantiate(parent.Find("Template"), parent);
        newItemDisplay.Find("Top").Find("Name").GetComponentInChildren<Text>().text = color.name;
        if (newItemDisplay.Find("Top").Find("Options").Find("Remove"))
            newItemDisplay.Find("Top").Find("Options").Find("Remove").GetComponentInChildren<Button>().onClick.AddListener(delegate { Remove(color); });
        newItemDisplay.Find("Top").Find("Options").Find("Edit").GetComponentInChildren<Button>().onClick.AddListener(delegate { Edit(color); });
        newItemDisplay.Find("Bottom").GetComponent<Image>().color = color.color;
        newItemDisplay.gameObject.SetActive(true);
        return newItemDisplay;
    }
    #endregion
    #region Event Functions
    public void Add() {
        // Random.Range with ints excludes the upper bound, so each channel is 0 to 254; alpha is
        // always opaque.
        Color32 randColor = new Color32((byte)Random.Range(0, 255), (byte)Random.Range(0, 255), (byte)Random.Range(0, 255), 255);
        allColors.Add(new ColorDisplay(string.Format("Color {0}", allColors.Count + 1), randColor));
        manager.creator.segmentColors = allColors.ToArray();
        DisplayColors();
    }
    /// <summary>
    /// The background entry is matched by its exact name and goes to the GameManager and its
    /// swatch, leaving segmentColors untouched. Other colors take the preview's color, then are
    /// stored and redrawn.
    /// </summary>
    private void SaveEdit(ColorDisplay color, Transform preview) {
        if (color.name == "App Background") {
            FindObjectOfType<GameManager>().SetAppBackground(preview.GetComponent<Image>().color);
            UpdateBackgroundColor(preview.GetComponent<Image>().color);
            return;
        }
        color.color = preview.GetComponent<Image>().color;
        manager.creator.segmentColors = allColors.ToArray();
        DisplayColors();
    }
    /// <summary>
    /// Slider handler that finds its channel by the slider's parent name. The value is cast
    /// straight to a byte, so sliders are expected to run 0 to 255. The preview Image is looked up
    /// once and then cached.
    /// </summary>
    public void UpdateColorDisplay(Slider slider) {
        if (!colorDisplay) colorDisplay = transform.Find("Edit Menu").Find("Display").Find("Preview").GetComponent<Image>();
        Color32 color = colorDisplay.color;
        if (slider.transform.parent.name.Contains("Red")) color = new Color32((byte)slider.value, color.g, color.b, color.a);
        else if (slider.transform.parent.name.Contains("Green")) color = new Color32(color.r, (byte)slider.value, color.b, color.a);
        else if (slider.transform.parent.name.Contains("Blue")) color = new Color32(color.r, color.g, (byte)slider.value, color.a);
        else {
            print("Incorrect slider name");
            return;
        }
        colorDisplay.color = color;
    }
    public void ChangeTransparency(ColorDisplay color, Button button) {
        var checkmark = button.transform.GetChild(0).gameObject;
        checkmark.SetActive(!checkmark.activeSelf);
        Image preview = transform.Find("Edit Menu").Find("Display").Find("Preview").GetComponent<Image>();
        // Converts the preview's 0 to 1 float channels to bytes by scaling and truncating, e.g.
        // 0.5 becomes 127.
        Color32 trueColor = new Color32((byte)(preview.color.r * 255), (byte)(preview.color.g * 255), (byte)(preview.color.b * 255), (byte)(preview.color.a * 255));
        // A visible checkmark means transparent: alpha 0. Otherwise alpha 255, with RGB kept.
        if (checkmark.activeSelf) preview.color = new Color32(trueColor.r, trueColor.g, trueColor.b, 0);
        else preview.color = new Color32(trueColor.r, trueColor.g, trueColor.b, 255);
    }
    public void Edit(ColorDisplay color) {
        Transform editMenu = transform.Find("Edit Menu");
        Transform display = editMenu.Find("Display");
        display.Find("Header").GetComponent<Text>().text = color.name;
        // The first three children of Colors are taken as the red, green and blue rows, in that
        // order.
        display.Find("Colors").GetChild(0).GetComponentInChildren<Slider>().value = color.color.r;
        display.Find("Colors").GetChild(1).GetComponentInChildren<Slider>().value = color.color.g;
        display.Find("Colors").GetChild(2).GetComponentInChildren<Slider>().value = color.color.b;
        // Set after the sliders so the preview ends up showing exactly the stored color, whatever
        // the sliders' change handlers did.
        display.Find("Preview").GetComponent<Image>().color = color.color;
        Button saveButton = editMenu.Find("Save").GetComponent<Button>();
        // Clearing first keeps one listener. Without it, each Edit would add another, and one Save
        // would write the preview into every color edited before.
        saveButton.onClick.RemoveAllListeners();
        saveButton.onClick.AddListener(delegate { SaveEdit(color, display.Find("Preview")); });
        // Only entries whose name contains "App" get the transparency toggle; its checkmark starts
        // on when the stored alpha is 0.
        if (color.name.Contains("App")) {
            Button newCheckMark = display.Find("Preview").Find("Transparency").Find("Button").GetComponent<Button>();
            if (color.color.a == 0) newCheckMark.transform.GetChild(0).gameObject.SetActive(true);
            else newCheckMark.transform.GetChild(0).gameObject.SetActive(false);
            newCheckMark.onClick.RemoveAllListeners();
            newCheckMark.onClick.AddListener(delegate { ChangeTransparency(color, newCheckMark); });
            newCheckMark.transform.parent.gameObject.SetActive(true);
        }
        else display.Find("Preview").Find("Transparency").gameObject.SetActive(false);
        editMenu.gameObject.SetActive(true);
    }
    public void Remove(ColorDisplay color) {
        allColors.Remove(color);
        manager.creator.segmentColors = allColors.ToArray();
        // Renumbers what is left so the names stay in sequence, e.g. removing "Color 2" of three
        // turns the old "Color 3" into "Color 2".
        for (var i = 0; i < allColors.Count; i++) allColors[i].name = string.Format("Color {0}", i + 1);
        DisplayColors();
    }
    #endregion
}
