/*
 * Runs the Loadout scene end to end: each test writes game files into a fresh data folder's
 * Loadout/Loadouts with Data and starts the scene on it. It then drives the scene with host
 * commands ("set" a control's value, "click" an object by path, "wait") and checks what it shows.
 * The shown loadout is read from the active children of Canvas/Loadout Display, one row per item,
 * each labelled by its first Text. A later Start on the same folder picks up what an earlier one
 * saved, which the last test relies on.
 */
using System.IO;
using System.Linq;
using Loadout;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoadoutTests
{
    const string Games = Scene.Options + "Game Select";

    /// <summary>
    /// Each pair is a path relative to Loadouts and the file's text. A path with a folder, such as
    /// Classes/Medic.txt, makes that folder one game whose files are its choices.
    /// </summary>
    static string Data(params (string file, string text)[] games)
    {
        string data = Scene.NewDataFolder();
        foreach (var (file, text) in games)
        {
            string path = Path.Combine(data, "Loadout", "Loadouts", file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
        return data;
    }

    static Transform[] Rows() => Host.Find("Canvas/Loadout Display").Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
    static string[] Items() => Rows().Select(r => r.GetComponentInChildren<Text>().text).ToArray();
    static void Redeem() => Scene.Find<RedemptionsManager>().AddRedemption(new UserInput("ann", "", "Loadout"));

    [Fact]
    public void TheFirstStartMakesTheExamplesWithoutListingThem()
    {
        string data = Scene.NewDataFolder();
        Scene.Start("Loadout", data);
        Assert.True(File.Exists(Path.Combine(data, "Loadout", "Loadouts", "ExampleGameOrClass.txt")));
        Assert.True(File.Exists(Path.Combine(data, "Loadout", "Loadouts", "ExampleFolder", "ExampleFolderGameOrClass.txt")));
        // The examples are written but not listed, so the picker holds a single empty entry.
        Assert.Equal(new[] { "" }, Scene.Get<Dropdown>(Games).options.Select(o => o.text));
        Scene.Start("Loadout", data);
        Assert.Empty(Rows());
        Assert.False(Scene.Find<RedemptionsManager>().checkingScenes);
    }

    [Fact]
    public void EachFileAndFolderIsAGameAndPickingOneRollsIt()
    {
        Host host = Scene.Start("Loadout", Data(("Guns.txt", "Rifle"), ("Classes/Medic.txt", "Bandage")));
        // Folders are listed before files, as the counts test fixes, where folder C comes ahead of
        // files A and B.
        Assert.Equal(new[] { "Classes", "Guns" }, Scene.Get<Dropdown>(Games).options.Select(o => o.text));
        Assert.Equal(new[] { "Rifle" }, Items());
        host.Execute($"set {Games} 0");
        Assert.Equal(new[] { "Medic", "Bandage" }, Items());
    }

    [Fact]
    public void AFolderGameRollsBeforeAnyRowIsShown()
    {
        Host host = Scene.Start("Loadout", Data(("Classes/Medic.txt", "Bandage"), ("Classes/Sniper.txt", "Rifle")));
        string[] rolls = { "Medic,Bandage", "Sniper,Rifle" };
        Assert.Contains(string.Join(",", Items()), rolls);
        host.Execute("click Canvas/Roll");
        Assert.Contains(string.Join(",", Items()), rolls);
    }

    [Fact]
    public void CountsSetHowManyItemsEachSectionGivesWithOrWithoutDupes()
    {
        Host host = Scene.Start("Loadout", Data(("A.txt", "3\nx\ny\nz\n~1\nw\n"), ("B.txt", "2\nsame\n"),
            ("C/One.txt", "p\n~q\n"), ("C/Two.txt", "r\n~s\n")));
        // In A.txt the first section's count 3 gives x, y and z, then the ~1 section gives w. The
        // test sorts the items because it does not rely on their order.
        Assert.Equal(new[] { "w", "x", "y", "z" }, Items().OrderBy(i => i));
        // Clicking the dupes button turns noDupes off; it starts on, as the options test shows.
        // That lets B's count of 2 take its single line twice.
        host.Execute($"click {Scene.Options}LoadoutDupes/Button");
        // With folders first, the picker reads C, A, B, so index 2 is B and index 0 is C.
        host.Execute($"set {Games} 2");
        Assert.Equal(new[] { "same", "same" }, Items());
        host.Execute($"set {Games} 0");
        // Folder C picks One or Two, and each line of the picked file, such as p and ~q, is a
        // section of one item.
        Assert.Contains(string.Join(",", Items()), new[] { "One,p,q", "Two,r,s" });

        // A section gives what lines it has: two of three here, none after the trailing '~'.
        Scene.Start("Loadout", Data(("Short.txt", "3\nu\nv\n~\n")));
        Assert.Equal(new[] { "u", "v" }, Items().OrderBy(i => i));
    }

    [Fact]
    public void ALockedRowKeepsItsItem()
    {
        Host host = Scene.Start("Loadout", Data(("Guns.txt", "a\nb\nc\nd\ne\nf\ng\nh\n~x\ny\nz\n"), ("Classes/Medic.txt", "Bandage")));
        string kept = Items()[0];
        // Clicking a row by its item's name locks it. With eight lines in the first section, an
        // unlocked first row would seldom survive five rolls.
        host.Execute($"click Canvas/Loadout Display/{kept}");
        for (int i = 0; i < 5; i++)
        {
            host.Execute("click Canvas/Roll");
            Assert.Equal(kept, Items()[0]);
        }
        Assert.True(Rows()[0].Find("Lock").gameObject.activeSelf);
        host.Execute($"set {Games} 0");
        Assert.Equal(new[] { "Medic", "Bandage" }, Items());
    }

    [Fact]
    public void RowImagesAndTheBackgroundComeFromTheGamesImageFolder()
    {
        string data = Data(("Guns.txt", "2\nAK\nM4\n"));
        Scene.Png(Path.Combine(data, "Loadout", "Images", "Guns"), "AK", 200, 100);
        Scene.Png(Path.Combine(data, "Loadout", "Images", "Guns"), "Background");
        Scene.Start("Loadout", data);
        Transform ak = Host.Find("Canvas/Loadout Display/AK");
        Assert.Equal("AK", ak.Find("Image").GetComponent<Image>().sprite.name);
        // The 200 by 100 image keeps its 2:1 shape: 98.5 / 49.25 = 2.
        Assert.Equal(new Vector2(98.5f, 49.25f), ((RectTransform)ak.Find("Image")).sizeDelta);
        Assert.Null(Host.Find("Canvas/Loadout Display/M4").Find("Image").GetComponent<Image>().sprite);
        Assert.All(Rows(), row => Assert.Equal("Background", row.GetComponent<Image>().sprite.name));
    }

    [Fact]
    public void TheQueueHoldsRewardsUntilNextAndClearEmptiesIt()
    {
        Host host = Scene.Start("Loadout", Data(("Guns.txt", "a\nb\n")));
        Text waiting = Scene.Get<Text>("Canvas/NextInQueue/Text");
        for (int i = 0; i < 3; i++) Redeem();
        // Three rewards give one shown loadout and two waiting, so the counter reads 2.
        host.Execute("wait 0");
        Assert.Equal("2", waiting.text);
        Transform shown = Rows()[0];
        host.Execute("click Canvas/NextInQueue");
        Assert.Equal("1", waiting.text);
        Assert.NotSame(shown, Rows()[0]);
        host.Execute("click Canvas/Clear Queue");
        Assert.False(waiting.transform.parent.gameObject.activeSelf);

        // Turning the queue off, from its starting on, makes each reward roll at once, so the rows
        // change and the panel stays hidden.
        host.Execute($"click {Scene.Options}LoadoutQueue/Button");
        shown = Rows()[0];
        Redeem();
        Redeem();
        host.Execute("wait 0");
        Assert.NotSame(shown, Rows()[0]);
        Assert.False(waiting.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void OptionsAreSavedAndLoadedByTheNextStart()
    {
        string data = Data(("A.txt", "a"), ("B.txt", "b"), ("C.txt", "c"));
        Host host = Scene.Start("Loadout", data);
        host.Execute($"set {Games} 2");
        host.Execute($"click {Scene.Options}LoadoutDupes/Button");
        host.Execute($"click {Scene.Options}LoadoutQueue/Button");
        host.Execute($"set {Scene.Options}RewardName/Input Roll it");
        host.Execute($"set {Scene.Options}Framerate/Slider 30");

        // The two toggles started on, so one click each left them false. The dropdown index,
        // reward name and frame rate must all come back from the saved options.
        Scene.Start("Loadout", data);
        LoadoutManager loadout = Scene.Find<LoadoutManager>();
        Assert.Equal((false, false), (loadout.noDupes, loadout.hasQueue));
        Assert.Equal(2, Scene.Get<Dropdown>(Games).value);
        Assert.Equal(new[] { "c" }, Items());
        Assert.Equal("Roll it", Scene.Find<TwitchManager>().rewardName);
        Assert.Equal(30, Application.targetFrameRate);
    }
}
