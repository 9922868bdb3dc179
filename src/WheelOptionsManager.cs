/*
 * Passes option controls on to the WheelManager. Each handler gets the manager through GetManager,
 * writes the value from UpdateNumberDisplay or ChangeButtonState into one setting, then calls
 * TrySave. Slider values become ints, except tick volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelOptionsManager : OptionsManager
{
    WheelManager manager;
    void Start() { Initialize(); }
    public void ChangeStartSpeed(Slider input) {
        GetManager(out manager);
        manager.startSpeed = (int)UpdateNumberDisplay(input);
        TrySave();
    }
    public void ChangeDecelSpeed(Slider input) {
        GetManager(out manager);
        manager.decelSpeed = (int)UpdateNumberDisplay(input);
        TrySave();
    }
    public void SetSegments(Slider input) {
        GetManager(out manager);
        // Replaces every wheel segment with this many test entries.
        manager.SetTestSegments((int)UpdateNumberDisplay(input));
        TrySave();
    }
    public void RemoveAfterSelection(Button button) {
        GetManager(out manager);
        manager.deleteAfterSelection = ChangeButtonState(button);
        TrySave();
    }
    public void ChangeTickVolume(Slider input) {
        GetManager(out manager);
        manager.tickVolume = UpdateNumberDisplay(input);
        TrySave();
    }
}
