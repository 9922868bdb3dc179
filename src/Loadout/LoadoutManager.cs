/*
 * Builds random loadouts from text files under the project data folder and shows each item as a
 * row with an image and a lock toggle. Initialize reads every file and subfolder into Loadout
 * trees and fills the game dropdown. SetLoadoutDropdown then selects one, loads its sprites and
 * shows a first roll. Each roll reads the lock state of the current rows, so locked items carry
 * over by position. Rewards either show a roll at once or join a queue whose head is the one on
 * screen.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Loadout
{
    public class LoadoutManager : MonoBehaviour
    {
        /// <summary>
        /// Read by GetRandomLoadout: when true, each picked line is removed from its section list,
        /// so one roll never repeats a line within a section.
        /// </summary>
        [HideInInspector]
        public bool noDupes = true;
        /// <summary>
        /// When false, a reward replaces the display at once instead of joining the queue.
        /// </summary>
        [HideInInspector]
        public bool hasQueue = true;
        private UIManager UIManager;
        private TwitchManager twitch;
        private List<Sprite> allSprites = new List<Sprite>();
        private List<Loadout> loadouts = new List<Loadout>();
        /// <summary>
        /// Rolls waiting for display; while the list is not empty, queue[0] is the one on screen,
        /// so the number waiting is Count - 1.
        /// </summary>
        private List<GeneratedLoadout> queue = new List<GeneratedLoadout>();
        private string dataPath;
        private Sprite backgroundImage;
        private Sprite defaultBackground;
        private GeneratedLoadout currentDisplay;
        private Transform parent;
        private Loadout selectedLoadout;
        private bool initialized;

        private Button queueButton;

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// The initialized guard exists because SetLoadout can call this before Start has run; any
        /// later call returns at once.
        /// </summary>
        private void Initialize()
        {
            if (initialized) return;

            UIManager = GetComponent<UIManager>();

            twitch = FindObjectOfType<TwitchManager>();
            queueButton = GameObject.Find("Canvas").transform.Find("NextInQueue").GetComponent<Button>();
            queueButton.gameObject.SetActive(false);
            parent = GameObject.Find("Canvas").transform.Find("Loadout Display");

            // The template row's sprite is the fallback row background when no Background image is
            // found.
            defaultBackground = parent.Find("Template").GetComponent<Image>().sprite;

            // Expected layout: a Loadout folder holding an optional Background image, an Images
            // folder and a Loadouts folder of text files.
            dataPath = Application.dataPath + "/Loadout";
            if (UIManager.TryGetImage(dataPath, "Background", out Texture2D _image))
            {
                defaultBackground = UIManager.Texture2DToSprite(_image);
            }
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
            // From here dataPath ends in "/Loadouts"; GetNewTextures strips those 9 characters to
            // reach the sibling Images folder.
            dataPath += "/Loadouts";
            GetLoadouts();

            FindObjectOfType<TwitchManager>().rewardEvent.AddListener(RedeemReward);
            initialized = true;

            // Redemptions made before this component started are replayed through the same
            // handler, so they are shown or queued like live ones.
            RedemptionsManager redemptions = FindObjectOfType<RedemptionsManager>();
            UserInput[] pendingRewards = redemptions.GetRewardsByName(twitch.rewardName);
            if (pendingRewards != null)
            {
                foreach (UserInput input in pendingRewards)
                {
                    RedeemReward(input);
                }
            }
            if (redemptions.checkingScenes)
            {
                redemptions.CheckAllScenes();
            }
        }

        /// <summary>
        /// Selects through the dropdown so the UI and the selection stay in step. When no name
        /// matches, it logs an error and points selectedLoadout at the first entry without
        /// redrawing.
        /// </summary>
        public void SetLoadout(string name)
        {
            Initialize();
            for (int i = 0; i < loadouts.Count; i++)
            {
                if (loadouts[i].name == name)
                {
                    SetLoadoutDropdown(i);
                    return;
                }
            }
            Debug.LogError("Game not found.");
            selectedLoadout = loadouts[0];
        }

        /// <summary>
        /// A missing folder is created and seeded with example files, and the method returns with
        /// no loadouts. Otherwise each subfolder becomes one Loadout whose children are its files,
        /// and each top-level file becomes a plain Loadout.
        /// </summary>
        private void GetLoadouts()
        {
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
                CreateExample(dataPath);
                return;
            }
            foreach (string _subdir in Directory.GetDirectories(dataPath))
            {
                // Paths containing "Example" or ".meta" are skipped, which keeps the seeded sample
                // files and folder out of the list.
                if (_subdir.Contains(".meta") || _subdir.Contains("Example")) continue;
                // The folder name is its path minus dataPath and the leading separator, so
                // ".../Loadouts/Shooter" gives "Shooter".
                Loadout game = new Loadout(
                                _subdir.Replace(dataPath, "").Substring(1),
                                GetFiles(Directory.GetFiles(_subdir), _subdir));
                loadouts.Add(game);
            }
            foreach (Loadout game in GetFiles(Directory.GetFiles(dataPath), dataPath))
            {
                loadouts.Add(game);
            }
            // Index 1 is requested first; SetLoadoutDropdown falls back to 0 when there are fewer
            // than two entries. With none (only the examples), there is nothing to select.
            if (loadouts.Count > 0) SetLoadoutDropdown(1);
        }

        /// <summary>
        /// Rebuilds the dropdown options from loadouts on every call, then selects the entry,
        /// reloads its images and shows a fresh roll.
        /// </summary>
        public void SetLoadoutDropdown(int number)
        {
            Dropdown dd = GameObject.Find("Canvas").transform.Find("HiddenDetails").GetComponentInChildren<VerticalLayoutGroup>().transform.Find("Game Select").GetComponent<Dropdown>();

            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            foreach (Loadout game in loadouts)
            {
                options.Add(new Dropdown.OptionData(game.name));
            }
            if (number >= loadouts.Count) number = 0;

            dd.options = options;
            dd.value = number;
            selectedLoadout = loadouts[number];
            GetNewTextures();
            GetRandomLoadout();
        }

        /// <summary>
        /// File format: an optional first line holding a default count, then sections separated by
        /// '~'. Empty files produce no loadout.
        /// </summary>
        private Loadout[] GetFiles(string[] dataPaths, string parentDir)
        {
            List<Loadout> loadouts = new List<Loadout>();
            foreach (string _file in dataPaths)
            {
                if (_file.Contains(".meta") || _file.Contains("Example")) continue;
                StreamReader reader = new StreamReader(_file);
                string fileText = reader.ReadToEnd();
                reader.Close();
                if (fileText.Length > 0)
                {
                    string name;
                    List<int> amountList = new List<int>();
                    List<string> segmentList = new List<string>();

                    // ".../Loadouts/Guns.txt" becomes "/Guns.txt", then "/Guns", then "Guns";
                    // everything after the first '.' of the relative path is dropped.
                    name = _file.Replace(parentDir, "").Split('.')[0].Substring(1);
                    string[] firstLines = fileText.Split('\n');
                    int globalNum;
                    // A numeric first line becomes the default count for every section and is cut
                    // from the text; without one, each section yields a single item.
                    if (int.TryParse(firstLines[0], out globalNum))
                    {
                        fileText = fileText.Substring(firstLines[0].Length);
                    }
                    else
                    {
                        globalNum = 1;
                    }
                    foreach (string segment in fileText.Split('~'))
                    {
                        if (segment.Length > 0)
                        {
                            // A section's own count must sit right after its '~' on the same line,
                            // so "~3\nA\nB" gives 3, while "~\n3" starts with an empty line and
                            // falls back to the default. For example, "2\nA\nB\nC\n~\nD\nE" gives
                            // two sections, each with count 2.
                            if (int.TryParse(segment.Split('\n')[0], out int amount))
                            {
                                amountList.Add(amount);
                                segmentList.Add(segment.Substring(segment.Split('\n')[0].Length));
                            }
                            else
                            {
                                amountList.Add(globalNum);
                                segmentList.Add(segment);
                            }
                        }
                    }
                    loadouts.Add(new Loadout(name, amountList.ToArray(), segmentList.ToArray()));
                }
            }
            return loadouts.ToArray();
        }

        /// <summary>
        /// Keeps only non-blank lines and leaves each one untrimmed, so stray spaces or carriage
        /// returns remain until the item is trimmed at pick time.
        /// </summary>
        private List<string> ReadFile(string file)
        {
            List<string> lines = new List<string>();
            foreach (string line in file.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// Other rewards are ignored. With queuing on, a new roll joins the end of the queue and is
        /// shown only if it is the sole entry; otherwise just the button updates, so three queued
        /// rolls show "2".
        /// </summary>
        private void RedeemReward(UserInput input)
        {
            if (input.redeemed != twitch.rewardName)
            {
                return;
            }
            if (!hasQueue)
            {
                DisplayLoadout(GetRandomLoadout(selectedLoadout));
                return;
            }
            queue.Add(GetRandomLoadout(selectedLoadout));
            if (queue.Count <= 1)
            {
                DisplayLoadout(queue[0]);
            }
            else
            {
                queueButton.GetComponentInChildren<Text>().text = $"{queue.Count - 1}";
                queueButton.gameObject.SetActive(true);
            }
        }

        public void GetRandomLoadout()
        {
            DisplayLoadout(GetRandomLoadout(selectedLoadout));
        }

        /// <summary>
        /// For a loadout with children, first picks a child, either at random (also when no rows
        /// are shown yet or no child matches the locked first row) or the one matching it. The
        /// child's name becomes item 0, which shifts all later positions by one. It then picks
        /// amount[s] random lines from each section s, fewer when the section runs out.
        /// </summary>
        private GeneratedLoadout GetRandomLoadout(Loadout loadout)
        {
            selectedLoadout = loadout;
            int _skipAmount = 0;
            // Indexed by row position in the current display; each entry is that row's text if it
            // is locked, otherwise "".
            string[] locks = CheckForLocks();
            List<string> _items = new List<string>();
            if (loadout.children != null)
            {
                if (locks.Length == 0 || locks[0] == "" || !Array.Exists(loadout.children, l => l.name == locks[0]))
                {
                    loadout = loadout.children[UnityEngine.Random.Range(0, loadout.children.Length)];
                }
                else
                {
                    foreach (Loadout l in loadout.children)
                    {
                        if (l.name == locks[0])
                        {
                            loadout = l;
                            break;
                        }
                    }
                }
                _items.Add(loadout.name);
                _skipAmount = 1;
            }

            // Fresh lists are built from ReadFile on every roll, so removals made under noDupes
            // never alter the stored section text.
            List<List<string>> _segments = new List<List<string>>();
            foreach (string _file in loadout.segments)
            {
                _segments.Add(ReadFile(_file));
            }

            for (int _segment = 0; _segment < loadout.segments.Length; _segment++)
            {
                for (int _segmentAmount = 0; _segmentAmount < loadout.amount[_segment] && _segments[_segment].Count > 0; _segmentAmount++)
                {
                    string item = _segments[_segment][UnityEngine.Random.Range(0, _segments[_segment].Count)];
                    // _skipAmount is this item's row index, so a lock on row n replaces the nth
                    // item whichever section it comes from.
                    if (locks.Length > _skipAmount)
                    {
                        if (locks[_skipAmount] != "")
                        {
                            item = locks[_skipAmount];
                        }
                    }
                    if (noDupes)
                    {
                        // Removal happens before trimming so it matches the untrimmed stored line.
                        // With lines A, B, C and count 2, picking B leaves A and C for the second
                        // pick.
                        _segments[_segment].Remove(item);
                    }
                    item = item.Trim();
                    _items.Add(item);
                    _skipAmount++;
                }
            }
            return new GeneratedLoadout(loadout.name, _items.ToArray());
        }

        /// <summary>
        /// Returns one entry per non-template row in sibling order: the row's name, which
        /// DisplayLoadout sets to the item text, if its Lock child is active, otherwise "".
        /// </summary>
        private string[] CheckForLocks()
        {
            List<string> locks = new List<string>();
            foreach (Transform child in parent)
            {
                if (!child.name.Contains("Template"))
                {
                    if (child.Find("Lock").gameObject.activeSelf)
                    {
                        locks.Add(child.name);
                    }
                    else
                    {
                        locks.Add("");
                    }
                }
            }
            return locks.ToArray();
        }

        /// <summary>
        /// Locks are read while the old rows still exist, then reapplied by index only when the new
        /// roll has as many items as there were old rows.
        /// </summary>
        private void DisplayLoadout(GeneratedLoadout loadout)
        {
            string[] locks = CheckForLocks();
            currentDisplay = loadout;
            Transform template = parent.Find("Template");
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // here and the new rows are added after them.
            foreach (Transform child in parent)
            {
                if (child != template)
                {
                    Destroy(child.gameObject);
                }
            }
            for (int i = 0; i < loadout.items.Length; i++)
            {
                Transform newText = Instantiate(template, parent);
                newText.name = loadout.items[i];
                newText.GetComponentInChildren<Text>().text = loadout.items[i];
                newText.gameObject.SetActive(true);
                newText.GetComponent<Image>().sprite = backgroundImage;
                Button button = newText.GetComponent<Button>();
                // Each row's button toggles the lock on its own row.
                button.onClick.AddListener(() => { ChangeLockState(button); });
                if (locks.Length == loadout.items.Length)
                {
                    if (locks[i] != "")
                    {
                        newText.Find("Lock").gameObject.SetActive(true);
                    }
                }
            }
            StartCoroutine(SetImages(loadout));
        }

        /// <summary>
        /// Waits for the end of the frame so the old rows are gone and the layout has given the new
        /// rows their sizes.
        /// </summary>
        IEnumerator SetImages(GeneratedLoadout loadout)
        {
            yield return new WaitForEndOfFrame();
            float textHeightDiv = 25;
            foreach (Transform child in parent)
            {
                // The inactive template row fails this check and is skipped.
                if (child.gameObject.activeSelf)
                {
                    float textHeight = child.GetComponent<RectTransform>().rect.height - textHeightDiv;

                    child.Find("Image").position -= new Vector3(textHeightDiv / 2, 0, 0);
                    RectTransform childRect = child.GetComponent<RectTransform>();
                    Sprite s = null;
                    // Sprites are matched by texture name against the row name, which is the item
                    // text.
                    foreach (Sprite t in allSprites)
                    {
                        if (t == null) continue;
                        if (child.name == t.texture.name)
                        {
                            s = t;
                            break;
                        }
                    }
                    if (s != null)
                    {
                        Image image = child.Find("Image").GetComponent<Image>();
                        image.sprite = s;
                        // With a row 125 high, textHeight starts at 100. A 200x100 image (ratio 2)
                        // gives 100/2 - 0.75 = 49.25, so it is drawn 98.5 by 49.25. A 50x100 image
                        // (ratio 0.5) keeps 100 and is drawn 50 by 100. The text then gets the row
                        // width minus 100 minus the image width.
                        float ratio = (float)s.texture.width / s.texture.height;
                        if (ratio > 0.75f)
                        {
                            textHeight = textHeight / ratio - 0.75f;
                        }
                        image.GetComponent<RectTransform>().sizeDelta = new Vector2(textHeight * ratio, textHeight);
                        child.Find("Text").GetComponent<RectTransform>().sizeDelta = new Vector2(childRect.sizeDelta.x - (textHeightDiv * 4) - (textHeight * ratio), -textHeightDiv);
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds allSprites for selectedLoadout from Images/&lt;game&gt; beside the Loadouts
        /// folder. It also sets the row background from a Background image there, or from the
        /// default.
        /// </summary>
        private void GetNewTextures()
        {
            allSprites.Clear();
            string gameName = selectedLoadout.name;
            // A name containing '~' uses the part before the first '~' minus its last character,
            // so "Shooter ~Solo" becomes "Shooter " and then "Shooter".
            if (gameName.Split('~').Length > 1)
            {
                gameName = gameName.Split('~')[0];
                gameName = gameName.Substring(0, gameName.Length - 1);
            }

            string spritesPath = dataPath.Substring(0, dataPath.Length - 9) + "/Images/" + gameName;
            if (UIManager.TryGetImage(spritesPath, "Background", out Texture2D image))
            {
                backgroundImage = UIManager.Texture2DToSprite(image);
            }
            else
            {
                backgroundImage = defaultBackground;
            }
            if (selectedLoadout.children != null)
            {
                Texture2D placeHolder;
                foreach (Loadout child in selectedLoadout.children)
                {
                    string childName = child.name;
                    if (childName.Split('~').Length > 1)
                    {
                        childName = childName.Split('~')[0];
                        childName = childName.Substring(0, childName.Length - 1);
                    }
                    // A child whose base name differs from the parent's looks in a subfolder named
                    // after the full child name; otherwise it shares the parent's folder.
                    if (gameName != childName)
                    {
                        spritesPath = dataPath.Substring(0, dataPath.Length - 9) + "/Images/" + gameName + "/" + child.name;
                    }
                    else
                    {
                        spritesPath = dataPath.Substring(0, dataPath.Length - 9) + "/Images/" + gameName;
                    }
                    // The child's own image is looked up under its name, because a child-based
                    // roll puts that name in its first row.
                    placeHolder = UIManager.TryGetImage(spritesPath, child.name);
                    allSprites.Add(UIManager.Texture2DToSprite(placeHolder));
                    foreach (string segmentFile in child.segments)
                    {
                        foreach (string line in ReadFile(segmentFile))
                        {
                            placeHolder = UIManager.TryGetImage(spritesPath, line);
                            if (placeHolder)
                            {
                                // The texture name is trimmed so it equals the trimmed item text
                                // that SetImages compares against.
                                placeHolder.name = placeHolder.name.Trim();
                                allSprites.Add(UIManager.Texture2DToSprite(placeHolder));
                            }
                        }
                    }
                }
                return;
            }
            spritesPath = dataPath.Substring(0, dataPath.Length - 9) + "/Images/" + gameName;
            foreach (string segmentFile in selectedLoadout.segments)
            {
                foreach (string line in ReadFile(segmentFile))
                {
                    Texture2D placeHolder = UIManager.TryGetImage(spritesPath, line);
                    if (placeHolder)
                    {
                        allSprites.Add(UIManager.Texture2DToSprite(placeHolder));
                    }
                }
            }
        }

        /// <summary>
        /// Flips the Lock child; CheckForLocks reads the state back for the next roll and display.
        /// </summary>
        public void ChangeLockState(Button button)
        {
            Transform child = button.transform.Find("Lock");
            child.gameObject.SetActive(!child.gameObject.activeSelf);
        }

        /// <summary>
        /// Needs at least two entries. It removes the roll on screen, shows the next one, and hides
        /// the button once nothing waits behind it.
        /// </summary>
        public void NextInQueue()
        {
            if (queue.Count <= 1) return;
            queue.Remove(currentDisplay);
            DisplayLoadout(queue[0]);
            queueButton.GetComponentInChildren<Text>().text = $"{queue.Count - 1}";
            if (queue.Count <= 1)
            {
                queueButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This also empties the head of the queue, so the next reward is shown at once.
        /// </summary>
        public void ClearQueue()
        {
            queue.Clear();
            queueButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Writes two annotated sample files, one at the top level and one in ExampleFolder. Both
        /// paths contain "Example", so loading skips them.
        /// </summary>
        private void CreateExample(string dataPath)
        {
            string examplePair = "";
            string exampleText = "2 (number of items that should be pulled from this file to make a loadout, leave empty if it should only pick 1 per secction)\n";
            examplePair += "item 1\nitem 2\nitem 3\n";
            examplePair += "~ (Indicates a new section)\n";
            examplePair += "item 4\nitem 5\nitem 6";
            StreamWriter exampleGameOrClass = new StreamWriter(dataPath + "/ExampleGameOrClass.txt");
            exampleGameOrClass.Write(exampleText + examplePair);
            exampleGameOrClass.Close();
            dataPath += "/ExampleFolder";
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
            exampleText = "(Example of leaving number empty, will select 1 from each section.)\n";
            StreamWriter exampleFolderGameOrClass = new StreamWriter(dataPath + "/ExampleFolderGameOrClass.txt");
            exampleFolderGameOrClass.Write(exampleText + examplePair);
            exampleFolderGameOrClass.Close();
        }
    }

    /// <summary>
    /// Either a leaf, whose amount and segments arrays are parallel with one count per section, or
    /// a folder entry whose children are leaves. GetRandomLoadout checks children to tell the two
    /// apart.
    /// </summary>
    class Loadout
    {
        public string name;
        public int[] amount;
        public string[] segments;
        public Loadout[] children;

        public Loadout(string _name, int[] _amount, string[] _segments)
        {
            name = _name;
            amount = _amount;
            segments = _segments;
        }

        public Loadout(string _name, Loadout[] _children)
        {
            name = _name;
            children = _children;
        }
    }

    /// <summary>
    /// One finished roll: the name of the loadout it came from and the item texts in row order.
    /// </summary>
    class GeneratedLoadout
    {
        public string name;
        public string[] items;

        public GeneratedLoadout(string _name, string[] _items)
        {
            name = _name;
            items = _items;
        }
    }
}
