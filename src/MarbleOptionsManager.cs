/*
 * Handles the marble options controls: each handler gets the MarbleManager through the cached
 * base-class lookup, writes the control's value to the manager or its active structure, rebuilds
 * what depends on it and saves. Row, pin count and pin size rebuild the pin board at once, win
 * chance rebuilds the buckets, and marble size applies to marbles spawned afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarbleOptionsManager : OptionsManager
{
    private MarbleManager manager;

    private void Start()
    {
        Initialize();
    }

    public void MultipleEntries(Button button) 
    {
        GetManager(out manager);

        // The new setting is the checkmark's state after it is flipped.
        manager.multipleEntries = ChangeButtonState(button);
        TrySave();
    }

    public void WinChance(Slider slider)
    {
        GetManager(out manager);

        manager.chance = (int)UpdateNumberDisplay(slider);
        manager.SetBuckets();
        TrySave();
    }

    public void RowCount(Slider slider) 
    {
        GetManager(out manager);

        manager.structure.rowCount = (int)UpdateNumberDisplay(slider);
        manager.structure.UpdateBoard();
        TrySave();
    }

    public void PinCount(Slider slider) 
    {
        GetManager(out manager);
        
        manager.structure.pinCount = (int)UpdateNumberDisplay(slider);
        manager.structure.UpdateBoard();
        TrySave();
    }

    public void PinSize(Slider slider) 
    {
        GetManager(out manager);

        manager.structure.pinSize = UpdateNumberDisplay(slider);
        manager.structure.UpdateBoard();
        TrySave();
    }

    public void MarbleSize(Slider slider) 
    {
        GetManager(out manager);

        manager.structure.marbleSize = UpdateNumberDisplay(slider);
        TrySave();
    }
}
