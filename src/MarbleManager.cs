/*
 * Runs a marble-drop game over a set of level objects. On start it gathers one MarbleStructure per
 * child of levelsParent and activates one of them. It then hooks SpawnMarble to the reward event
 * and spawns a marble for each stored redemption under the reward name. Switching structures
 * clears marbles, shows or hides the matching option rows, reloads settings saved under that
 * structure's name and builds the bottom buckets once per structure. Bucket collect events either
 * delete a marble or declare a winner, and hasWinner then blocks spawning and direction switching
 * until ClearMarbles resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MarbleManager : MonoBehaviour
{
    private TwitchManager twitch;
    [SerializeField] private Transform levelsParent;
    /// <summary>
    /// Filled in Start in child order, so an index into this list matches structureNum.
    /// </summary>
    private List<MarbleStructure> allStructures = new List<MarbleStructure>();
    [HideInInspector] public MarbleStructure structure;
    /// <summary>
    /// Set by GetWinner and cleared only by ClearMarbles; while true, spawning, further winners and
    /// next/previous switching are ignored.
    /// </summary>
    private bool hasWinner;
    /// <summary>
    /// Index into allStructures of the active structure, written back by
    /// ChangeStructure(MarbleStructure).
    /// </summary>
    [HideInInspector] public int structureNum;

    [HideInInspector] public bool multipleEntries = true;
    /// <summary>
    /// Percentage of the Bottom width given to the middle, winning bucket in SetBuckets.
    /// </summary>
    [HideInInspector] public int chance = 10;

    /// <summary>
    /// Users who spawned a marble since the last ClearMarbles; consulted only when multipleEntries
    /// is off.
    /// </summary>
    private List<string> users = new List<string>();

    private void Start()
    {
        // If several levels are active the last one found is used; if none is, structureNum keeps
        // its default of 0.
        int count = 0;
        foreach (Transform level in levelsParent) 
        {
            allStructures.Add(level.GetComponent<MarbleStructure>());
            if (level.gameObject.activeSelf) 
            {
                structureNum = count;
            }

            count++;
        }

        // Runs before the redemption loop so structure and its marbleParent exist when SpawnMarble
        // uses them.
        ChangeStructure(allStructures[structureNum]);
        twitch = FindObjectOfType<TwitchManager>();
        twitch.rewardEvent.AddListener(SpawnMarble);

        RedemptionsManager redeems = FindObjectOfType<RedemptionsManager>();
        UserInput[] inputs = redeems.GetRewardsByName(twitch.rewardName);

        // No stored redemptions: nothing is spawned, but the redemptions manager still continues
        // its scene check.
        if (inputs == null) 
        {
            if (redeems.checkingScenes) { redeems.CheckAllScenes(); }
            return;
        }

        foreach (var input in inputs) 
        {
            SpawnMarble(input);
        }

        if (redeems.checkingScenes) { redeems.CheckAllScenes(); }
    }

    ///<summary> True = Next Level | False = Previous Level </summary>
    public void ChangeStructure(bool state) 
    {
        if (hasWinner) { return; }

        if (state)
        {
            // Wraps around: with 3 structures, next from index 2 goes to 0 and previous from 0
            // goes to 2.
            if ((structureNum + 1) > allStructures.Count - 1)
            {
                structureNum = 0;
            } else 
            {
                structureNum++;
            }
        } else
        {
            if ((structureNum - 1) < 0)  
            {
                structureNum = allStructures.Count - 1;
            } else 
            {
                structureNum--;
            }
        }

        ChangeStructure(allStructures[structureNum]);
    }

    public void ChangeStructure(MarbleStructure newStructure) 
    {
        // Clears the outgoing structure's marbles first, since ClearMarbles acts on the structure
        // field before it is replaced; on the first call from Start that field is still empty and
        // it returns early.
        ClearMarbles();
        structure = newStructure;
        // Initialize is guarded by its own flag, so a structure chosen before its Start has run
        // still gets spawn, marbleParent and creator.
        newStructure.Initialize();

        var parent = GameObject.Find("Canvas").transform.Find("HiddenDetails").Find("Options").Find("Viewport").Find("Content");
        // A structure with a PlinkoCreator child is treated as a pin board: its board options are
        // shown and Release is hidden, otherwise the reverse.
        bool isMarbles = structure.creator ? true : false;

        parent.Find("Win Chance").gameObject.SetActive(isMarbles);
        parent.Find("Row Count").gameObject.SetActive(isMarbles);
        parent.Find("Pin Count").gameObject.SetActive(isMarbles);
        parent.Find("PinSize").gameObject.SetActive(isMarbles);

        parent.Find("Release").gameObject.SetActive(!isMarbles);

        // Leaves only the chosen structure active and stores its index, so a structure passed in
        // directly still updates structureNum.
        for (int i = 0; i<allStructures.Count; i++) 
        {
            if (allStructures[i] == newStructure) 
            {
                structureNum = i;
                allStructures[i].gameObject.SetActive(true); 
            } else 
            {
                allStructures[i].gameObject.SetActive(false);  
            }
        }

        SaveManager save = FindObjectOfType<SaveManager>();
        // Settings are kept per structure by adding the structure name to the save path before
        // reloading.
        save.datapathAddition = newStructure.name ?? "";
        save.Initialize();
        save.Load();
        save.ResizeSettingsWindow();

        // Buckets are built only on a structure's first activation; later rebuilds come through
        // SetBuckets when the win chance changes.
        if (!newStructure.hasBucket) 
        {
            SetBuckets();
            newStructure.hasBucket = true;
        }
    }

    public void SetBuckets() 
    {
        // Structures without bucket building use the single bucket already under Bottom, wired
        // straight to GetWinner.
        if (!structure.requiresBuckets) 
        {
            SetBucket();
            return;
        }

        Transform obj = GameObject.Find("MarbleLevels").transform.Find(structure.name).Find("Bottom");
        Transform template = obj.Find("Template");
        
        // Removes earlier buckets but keeps Template, so this can be called again whenever chance
        // changes.
        foreach (Transform child in obj) 
        {
            if (child.name != "Template") 
            {
                Destroy(child.gameObject);
            }
        }

        float spawnpoint = 0f;

        // Example: Bottom width 20 and chance 10 give a winning bucket of 2 and two side buckets
        // of 9, laid out left, middle, right.
        float winValue = (obj.localScale.x / 100) * chance;
        
        float otherSizes = (obj.localScale.x - winValue) / 2;

        for (int i = 0; i<3; i++)
        {
            float size = otherSizes;
            if (i == 1) { size = winValue; }

            Transform bucket = Instantiate(template, obj);
            bucket.Find("Collect").localScale += new Vector3(size-1,0,0); // For some reason, 1 scale = 2. Always offset by 1.
            bucket.Find("WallL").position -= new Vector3((size*0.5f) - 0.75f,0,0);
            bucket.Find("WallR").position += new Vector3((size*0.5f) - 0.75f,0,0);

            // Each bucket starts at Bottom's left edge and moves right by the widths already
            // placed plus half its own; widths 9, 2, 9 put centres at 4.5, 10 and 15.5 from that
            // edge.
            bucket.transform.position = obj.transform.position - new Vector3(obj.transform.localScale.x / 2, 0, 0); 
            bucket.transform.position += new Vector3((size/2) + spawnpoint,0,0);

            bucket.gameObject.SetActive(true);
            spawnpoint += size;
            
            // Only the middle bucket declares a winner; marbles reaching a side bucket are
            // destroyed.
            if (i == 1) 
            {
                bucket.GetComponentInChildren<MarbleBucket>().collectEvent.AddListener(GetWinner);
            } else 
            {
                bucket.GetComponentInChildren<MarbleBucket>().collectEvent.AddListener(DeleteMarble);
            }
        }        
    }

    private void SetBucket() 
    {
        Transform obj = GameObject.Find("MarbleLevels").transform.Find(structure.name).Find("Bottom");
        obj.GetComponentInChildren<MarbleBucket>().collectEvent.AddListener(GetWinner);
    }

    public void GetWinner(Transform marble)
    {
        // Only the first marble to reach a winning bucket is shown; its object name is the user
        // name set in SpawnMarble.
        if (hasWinner) { return; }
        
        Transform winPanel = GameObject.Find("Canvas").transform.Find("WinPanel");
        winPanel.Find("Text").GetComponent<Text>().text = marble.name;
        winPanel.gameObject.SetActive(true);

        hasWinner = true;
    }

    private void DeleteMarble(Transform marble) 
    {
        Destroy(marble.gameObject);
    }

    public void ReleaseMarbles() 
    {
        // Flips the door object's active state, so successive calls alternate.
        structure.releaseDoor.SetActive(!structure.releaseDoor.activeSelf);
    }

    public void SpawnMarbles(InputField input) 
    {
        print(structure.name);
        // Empty text is ignored; otherwise the text is parsed as the number of marbles to spawn.
        if (input.text.Length <= 0) { return; }

        for (int i = 0; i<int.Parse(input.text); i++) 
        {
            // The suffix is the child count at spawn time, so an empty parent yields User(0),
            // User(1) and so on.
            SpawnMarble(new UserInput($"User({structure.marbleParent.childCount})",""));
        }
    }

    public void SpawnMarble(string name) 
    {
        SpawnMarble(new UserInput($"{name}({structure.marbleParent.childCount})",""));
    }

    public void SpawnMarble(UserInput input) 
    {
        if (hasWinner) { return; }
        // With multipleEntries off, a user already recorded gets no further marble.
        if (!multipleEntries && !CheckMarbles(input.user)) { return; }

        GameObject marble = Instantiate(structure.marblePrefab, structure.marbleParent);
        SaveManager save = FindObjectOfType<SaveManager>();

        // When the Images/Marbles folder under the save path has any textures, one is picked at
        // random; otherwise the prefab's material is kept.
        Texture2D[] collection = FindObjectOfType<UIManager>().TryGetImages(save.GetDatapath($"/Images/Marbles/"));
        if (collection.Length != 0) 
        {
            Texture2D image = collection[Random.Range(0, collection.Length)];
            marble.GetComponent<MeshRenderer>().material.mainTexture = image;
        }

        marble.transform.position = structure.spawn.position;
        marble.transform.localScale = new Vector3(structure.marbleSize, structure.marbleSize, structure.marbleSize);

        // Random offset within the box given by the Spawn transform's scale; scale x of 4 gives an
        // x offset between -2 and 2.
        float x = Random.Range(-structure.spawn.localScale.x / 2, structure.spawn.localScale.x / 2);
        float y = Random.Range(-structure.spawn.localScale.y / 2, structure.spawn.localScale.y / 2);
        float z = Random.Range(-structure.spawn.localScale.z / 2, structure.spawn.localScale.z / 2);
        marble.transform.position += new Vector3(x, y, z);

        // The name carries the user name, which GetWinner displays.
        marble.name = input.user;

        if (!users.Contains(input.user)) { users.Add(input.user); }
    }

    private bool CheckMarbles(string name) 
    {
        foreach (var user in users)
        {
            // Returns false for a recorded name, so true means this user may still spawn.
            if (user == name) { return false; }
        }
        
        return true;
    }

    public void ClearMarbles() 
    {
        if (!structure || !structure.marbleParent) { return; }

        foreach (Transform child in structure.marbleParent) 
        {
            Destroy(child.gameObject);
        }

        users.Clear();
        // Reactivates the release door for the next round.
        if (structure.releaseDoor) {structure.releaseDoor.SetActive(true);}

        hasWinner = false;
    }
}
