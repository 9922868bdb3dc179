/*
 * Connects the options UI to LoadoutManager. The dupes and queue buttons store ChangeButtonState's
 * result in noDupes and hasQueue, the dropdown selects a loadout by index, and each change ends
 * with TrySave.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Loadout
{
    public class LoadoutOptionsManager : OptionsManager
    {
        private LoadoutManager manager;

        private void Start()
        {
            Initialize();
        }

        public void AllowDupes(Button button)
        {
            GetManager(out manager);
            manager.noDupes = ChangeButtonState(button);
            TrySave();
        }

        public void EnableQueue(Button button)
        {
            GetManager(out manager);
            manager.hasQueue = ChangeButtonState(button);
            TrySave();
        }

        public void ChangeGame(Dropdown dropdown)
        {
            GetManager(out manager);
            manager.SetLoadoutDropdown(dropdown.value);
            TrySave();
        }
    }
}
