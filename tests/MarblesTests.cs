/*
 * Drives the Marbles scene through a Host by setting sliders and clicking canvas controls by path,
 * then checks the MarbleManager's active structure, its board, its buckets and its spawned
 * marbles. Marbles() lists the child names under the active structure's marbleParent, so the spawn
 * checks compare names such as User(0) in child order. Scene.Start makes a fresh data folder
 * unless one is passed. Tests that pass the same folder to a second start expect the saved
 * settings to come back.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MarblesTests
{
    /// <summary>
    /// The structure is read at call time, so after Next or Previous this lists the marbles of the
    /// newly active structure.
    /// </summary>
    static string[] Marbles() => Scene.Find<MarbleManager>().structure.marbleParent.Cast<Transform>().Select(t => t.name).ToArray();

    [Fact]
    public void RowCountPinCountAndPinSizeRebuildTheBoard()
    {
        Host host = Scene.Start("Marbles");
        host.Execute($"set {Scene.Options}Row Count/Slider 3");
        host.Execute($"set {Scene.Options}Pin Count/Slider 4");
        host.Execute($"set {Scene.Options}PinSize/Slider 0.3");
        Transform board = Host.Find("MarbleLevels/Plinko/Board");
        // With Row Count 3 and Pin Count 4, the rows are expected to hold 4, 3 and 4 pins, so the
        // middle row has one pin fewer.
        Assert.Equal(new[] { 4, 3, 4 }, board.Cast<Transform>().Select(row => row.childCount));
        // The pin size 0.3 is checked on the x scale of the first pin in the first row, to three
        // decimal places.
        Assert.Equal(0.3f, board.GetChild(0).GetChild(0).localScale.x, 3);
        // Row 0 sits above row 2, so the rows are stacked downward in child order.
        Assert.True(board.GetChild(0).position.y > board.GetChild(2).position.y);
    }

    [Fact]
    public void AStructureLeftUnsetIsTakenFromTheActiveLevel()
    {
        // Built with new Host instead of Scene.Start, so there is no half-second wait before the
        // structure is cleared.
        new Host("Marbles", Scene.NewDataFolder());
        MarbleManager marbles = Scene.Find<MarbleManager>();
        marbles.structure = null;
        // A single frame is expected to refill the null structure from the active level.
        Host.Frame();
        Assert.Equal("Plinko", marbles.structure.name);
    }

    [Fact]
    public void StructuresCycleShowTheirOptionsAndLoadTheirOwnSaves()
    {
        string data = Scene.NewDataFolder();
        Host host = Scene.Start("Marbles", data);
        host.Execute($"set {Scene.Options}Row Count/Slider 3");
        // Next moves from Plinko to Funnel. The row count set just before belongs to Plinko and is
        // checked again after the restart.
        host.Execute("click Canvas/Next");
        MarbleManager marbles = Scene.Find<MarbleManager>();
        Assert.Equal("Funnel", marbles.structure.name);
        // Funnel shows its Release option and hides Plinko's Row Count.
        Assert.True(Host.Find(Scene.Options + "Release").gameObject.activeSelf);
        Assert.False(Host.Find(Scene.Options + "Row Count").gameObject.activeSelf);
        host.Execute($"set {Scene.Options}MarbleSize/Slider 0.5");

        host.Execute("click Canvas/Next");
        Assert.Equal("Plinko", marbles.structure.name);
        Assert.False(Host.Find(Scene.Options + "Release").gameObject.activeSelf);
        // Back on Plinko, MarbleSize reads 0.75, its own value, not the 0.5 set on Funnel.
        // Previous then restores Funnel's 0.5.
        Assert.Equal(0.75f, Scene.Get<Slider>(Scene.Options + "MarbleSize/Slider").value);
        host.Execute("click Canvas/Previous");
        Assert.Equal("Funnel", marbles.structure.name);
        Assert.Equal(0.5f, Scene.Get<Slider>(Scene.Options + "MarbleSize/Slider").value);

        // A second start on the same data folder brings Plinko back with 3 rows, so the row count
        // was saved and the board was rebuilt from it.
        Scene.Start("Marbles", data);
        Assert.Equal(3, Scene.Find<MarbleManager>().structure.rowCount);
        Assert.Equal(3, Host.Find("MarbleLevels/Plinko/Board").childCount);
    }

    [Fact]
    public void TheWinChanceSizesTheMiddleBucket()
    {
        Host host = Scene.Start("Marbles");
        host.Execute($"set {Scene.Options}Win Chance/Slider 20");
        float[] widths = Object.FindObjectsOfType<MarbleBucket>().Select(b => b.transform.localScale.x).ToArray();
        // Win Chance 20 gives widths 4, 2 and 4, so the middle bucket is 2 of the total 10 units,
        // which is 20 percent.
        Assert.Equal(new[] { 4f, 2f, 4f }, widths);
    }

    [Fact]
    public void SpawningFollowsTheCountTheEntriesRuleAndTheImages()
    {
        string data = Scene.NewDataFolder();
        // The Red image is placed under Images/Marbles before the start, so the spawned marbles
        // are expected to use it as their texture.
        Scene.Png(Path.Combine(data, "Images", "Marbles"), "Red");
        Host host = Scene.Start("Marbles", data);
        host.Execute("click Canvas/Spawn");
        // Spawn adds nothing before Count is set.
        Assert.Empty(Marbles());
        host.Execute("set Canvas/Count 2");
        host.Execute("click Canvas/Spawn");
        // A count of 2 spawns two marbles, numbered from zero.
        Assert.Equal(new[] { "User(0)", "User(1)" }, Marbles());
        MarbleStructure plinko = Scene.Find<MarbleManager>().structure;
        Transform marble = plinko.marbleParent.GetChild(0);
        // The first marble lands within 2.5 units of the structure's spawn point.
        Assert.True(Vector3.Distance(marble.position, plinko.spawn.position) <= 2.5f);
        Assert.Equal("Red", marble.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);

        // After one click on MultipleEntries, a second marble for the same user is refused, so
        // exactly one marble named ann exists.
        host.Execute($"click {Scene.Options}MultipleEntries/Button");
        Scene.Find<MarbleManager>().SpawnMarble(new UserInput("ann", ""));
        Scene.Find<MarbleManager>().SpawnMarble(new UserInput("ann", ""));
        Assert.Single(Marbles(), "ann");

        // Redemptions that waited for the scene follow the same rule.
        host.Execute("click Canvas/Scenes/Wheel");
        // These two redemptions for bob are sent while Wheel is active.
        for (int i = 0; i < 2; i++) Scene.Find<RedemptionsManager>().AddRedemption(new UserInput("bob", "", "Marble"));
        host.Execute("click Canvas/Scenes/Marbles");
        host.Execute("wait 0");
        // Only one bob marble appears, and the earlier User marbles are gone after the scene
        // reload.
        Assert.Equal(new[] { "bob" }, Marbles());
    }

    [Fact]
    public void ReleaseTogglesTheDoorAndClearRemovesMarblesAndWinner()
    {
        Host host = Scene.Start("Marbles");
        host.Execute("set Canvas/Count 2");
        host.Execute("click Canvas/Spawn");
        // Bucket 1 is the winning middle bucket, as the last test shows, so User(0) becomes the
        // winner here. Clear must drop that winner, or the next Spawn would add nothing.
        host.Execute("touch 1 User(0)");
        host.Execute("click Canvas/Clear");
        Assert.Empty(Marbles());
        host.Execute("click Canvas/Spawn");
        Assert.Equal(2, Marbles().Length);

        host.Execute("click Canvas/Next");
        // The door is found under the Funnel level, which Next has just made active.
        GameObject door = Host.Find("MarbleLevels/Funnel/Door").gameObject;
        host.Execute($"click {Scene.Options}Release/Button");
        // Each Release click flips the door: the first click hides it and the second click shows
        // it again.
        Assert.False(door.activeSelf);
        host.Execute($"click {Scene.Options}Release/Button");
        Assert.True(door.activeSelf);
    }

    [Fact]
    public void TheMiddleBucketWinsASideBucketRemovesAndNoMarbleSpawnsUntilClear()
    {
        Host host = Scene.Start("Marbles");
        host.Execute("set Canvas/Count 3");
        host.Execute("click Canvas/Spawn");
        // Bucket 0 is a side bucket, so User(0) is removed and no winner is shown.
        host.Execute("touch 0 User(0)");
        Assert.Equal(new[] { "User(1)", "User(2)" }, Marbles());
        Assert.False(Host.Find("Canvas/WinPanel").gameObject.activeSelf);
        host.Execute("touch 1 User(2)");
        Assert.True(Host.Find("Canvas/WinPanel").gameObject.activeSelf);
        Assert.Equal("User(2)", Scene.Get<Text>("Canvas/WinPanel/Text").text);
        // While a winner stands, Spawn adds nothing and Next stays on Plinko, so the two remaining
        // marbles are all there is.
        host.Execute("click Canvas/Spawn");
        host.Execute("click Canvas/Next");
        Assert.Equal(2, Marbles().Length);
        Assert.Equal("Plinko", Scene.Find<MarbleManager>().structure.name);

        // After Clear, Next reaches Funnel and a new spawn succeeds. There, touching bucket 0 is
        // expected to make User(1) the winner.
        host.Execute("click Canvas/Clear");
        host.Execute("click Canvas/Next");
        host.Execute("click Canvas/Spawn");
        host.Execute("touch 0 User(1)");
        Assert.Equal("User(1)", Scene.Get<Text>("Canvas/WinPanel/Text").text);
    }
}
