/*
 * Holds one level's parts and board settings: Initialize, run once, finds the Spawn and Marbles
 * children and any PlinkoCreator and pushes rowCount, pinCount and pinSize to it. UpdateBoard runs
 * again whenever those settings change and does nothing without a creator.
 */
using UnityEngine;

public class MarbleStructure : MonoBehaviour
{
    [HideInInspector] public PlinkoCreator creator;
    [HideInInspector] public Transform spawn;
    [HideInInspector] public Transform marbleParent;
    [HideInInspector] public bool hasBucket;
    [HideInInspector] public bool initialized;
    public bool requiresBuckets = true;
    public GameObject marblePrefab;
    public GameObject releaseDoor;

    [Range(0f, 1f)] public float marbleSize = 0.75f;

    [Range(0f, 1f)] public float pinSize = 0.5f;
    public int rowCount = 5;
    public int pinCount = 7;


    private void Start()
    {
        Initialize();
    }

    public void Initialize() 
    {
        if (initialized) {return;}

        spawn = transform.Find("Spawn");
        marbleParent = transform.Find("Marbles");
        creator = GetComponentInChildren<PlinkoCreator>();
        UpdateBoard();
        initialized = true;
    }
    
    public void UpdateBoard()
    {
        if (!creator) {return;}
        creator.SetRowCount(rowCount);
        creator.SetPinCount(pinCount);
        // Only this last setter passes true, so the board is rebuilt once with all three new
        // values.
        creator.SetPinSize(pinSize, true);
    }
}
