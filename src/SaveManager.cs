/*
 * Saves and loads the scene's settings. Each SettingsItem is one file, named after its type, in
 * the scene's own folder under Saves (the scene name plus datapathAddition), so values of several
 * lines keep their lines. Saving is skipped while loading, since loading a value moves the
 * controls that save.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SaveManager : MonoBehaviour
{
    [HideInInspector]
    public string datapathAddition = "";
    private List<SettingsItem> items = new List<SettingsItem>();
    private bool loading;

    /// <summary>
    /// Runs before the scene's managers start, so they begin with the saved values.
    /// </summary>
    private void Awake()
    {
        Initialize();
        Load();
    }

    public void Initialize()
    {
        items.Clear();
        items.AddRange(FindObjectsOfType<SettingsItem>(true));
    }

    public string GetDatapath(string addition)
    {
        return Application.dataPath + addition;
    }

    private string GetSaveFolder()
    {
        return GetDatapath("/Saves/" + SceneManager.GetActiveScene().name + datapathAddition + "/");
    }

    public void Save()
    {
        if (loading) return;

        string folder = GetSaveFolder();
        Directory.CreateDirectory(folder);
        foreach (SettingsItem item in items)
        {
            File.WriteAllText(folder + item.type + ".txt", item.Save(false));
        }
    }

    public void Load()
    {
        string folder = GetSaveFolder();
        loading = true;
        try
        {
            foreach (SettingsItem item in items)
            {
                string path = folder + item.type + ".txt";
                if (File.Exists(path)) { item.Load(File.ReadAllText(path)); }
            }
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// Sizes the options list to the heights of its active items.
    /// </summary>
    public void ResizeSettingsWindow()
    {
        Transform content = GameObject.Find("Canvas").transform.Find("HiddenDetails").Find("Options").Find("Viewport").Find("Content");
        float spacing = content.GetComponent<VerticalLayoutGroup>().spacing;
        float height = 0;

        foreach (Transform item in content)
        {
            if (item.gameObject.activeSelf) { height += item.GetComponent<RectTransform>().sizeDelta.y + spacing; }
        }

        RectTransform contentSize = content.GetComponent<RectTransform>();
        contentSize.sizeDelta = new Vector2(contentSize.sizeDelta.x, height);
    }
}
