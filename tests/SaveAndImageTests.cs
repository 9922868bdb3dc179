/*
 * Checks persistence and image lookup. One test changes Wheel settings, segments and colours, then
 * saves. It appends a line without a colon to the segment file and restarts on the same data
 * folder to read everything back. The other test calls UIManager's image helpers directly on a
 * folder holding one small PNG header.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveAndImageTests
{
    [Fact]
    public void EverySettingIsSavedAndLoadedBackByTheNextStart()
    {
        string data = Scene.NewDataFolder();
        Host host = Scene.Start("Wheel", data);
        host.Execute($"set {Scene.Options}StartSpeed/Slider 700");
        host.Execute($"set {Scene.Options}DecelSpeed/Slider 80");
        host.Execute($"set {Scene.Options}WheelTickVolume/Slider 0.25");
        host.Execute($"set {Scene.Options}Framerate/Slider 30");
        host.Execute($"set {Scene.Options}RewardName/Input Spin it");
        // One click on this button, and the restart is expected to load the setting as false.
        host.Execute($"click {Scene.Options}DeleteAfterSelection/Button");
        host.Execute($"set {Scene.Options}Segments/Slider 3");
        host.Execute("click Canvas/ViewSegments");
        host.Execute("set Canvas/Segments/Input a: b");
        host.Execute("click Canvas/Segments/Add");
        // The App Background entry is split off from the segment colours: after the restart, Red
        // is the only segment colour and the background is 0,255,0,0.
        Scene.Find<WheelManager>().LoadColors(new[] { "App Background:0,255,0,0", "Red:255,0,0,255" });
        Scene.Find<SaveManager>().Save();
        // This line is added after Save. It is expected to be skipped on load, so only the four
        // saved segments return.
        File.AppendAllText(Path.Combine(data, "Saves", "Wheel", "WheelSegments.txt"), "\nno colon\n");

        Scene.Start("Wheel", data);
        WheelManager wheel = Scene.Find<WheelManager>();
        Assert.Equal(700, wheel.startSpeed);
        Assert.Equal(700, Scene.Get<Slider>(Scene.Options + "StartSpeed/Slider").value);
        Assert.Equal((80, 0.25f, 30), (wheel.decelSpeed, wheel.tickVolume, Application.targetFrameRate));
        Assert.Equal("Spin it", Scene.Find<TwitchManager>().rewardName);
        Assert.False(wheel.deleteAfterSelection);
        // The three test segments made by the slider come back, followed by the hand-added a: b.
        Assert.Equal(new[] { "[0]This is text.", "[1]This is text.", "[2]This is text.", "a: b" }, wheel.GetSegments().Select(s => s.text));
        Assert.Equal("Red", wheel.creator.segmentColors.Single().name);
        Assert.Equal(new Color32(0, 255, 0, 0), Scene.Find<GameManager>().GetAppBackgroundColor().color);
        Assert.Equal("RGBA(0, 255, 0, 0)", ((Color32)Camera.main.backgroundColor).ToString());
    }

    [Fact]
    public void ImagesAreFoundByTheirTrimmedNameOrNotAtAll()
    {
        string folder = Scene.NewDataFolder();
        Scene.Png(folder, "Sword", 30, 15);
        UIManager ui = new GameObject().AddComponent<UIManager>();

        // The lookup trims the leading space and the trailing carriage return, so Sword.png is
        // found with the 30 by 15 size given to Scene.Png.
        Texture2D found = ui.TryGetImage(folder, " Sword\r");
        Assert.Equal(("Sword", 30, 15), (found.name, found.width, found.height));
        Assert.Equal("Sword", ui.Texture2DToSprite(found).texture.name);
        // A missing name gives false with a null texture. The one-argument form returns null for
        // the same case.
        Assert.False(ui.TryGetImage(folder, "Shield", out Texture2D missing));
        Assert.Null(missing);
        Assert.Null(ui.TryGetImage(folder, "Shield"));
        Assert.Null(ui.Texture2DToSprite(null));
        Assert.Single(ui.TryGetImages(folder));
        // A folder that doesn't exist gives an empty result.
        Assert.Empty(ui.TryGetImages(Path.Combine(folder, "Missing")));
    }
}
