/*
 * Drives the Wheel scene. The Segments slider fills the wheel with numbered test segments. The
 * tests then spin the wheel, read the result screen, edit the segment and colour lists through
 * their scroll views, and check images taken from the data folder. StartWithSegments starts a
 * fresh scene unless it is given a host, and returns the WheelManager whose segment texts Texts
 * reads. Each spin is waited out with Host.Wait(12), which these tests expect to be long enough
 * for the wheel to stop and the result screen to appear.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WheelTests
{
    /// <summary>
    /// Content paths of the two lists. Entries are addressed by name beneath them, such as Segment
    /// (2) or Color 1.
    /// </summary>
    const string List = "Canvas/Segments/Scroll View/Viewport/Content/";
    const string ColorList = "Canvas/Colors/Scroll View/Viewport/Content/";

    static WheelManager StartWithSegments(int count, Host host = null)
    {
        // When a host is passed in, it is reused, so a test can act on the scene before the
        // segment count is set.
        host ??= Scene.Start("Wheel");
        host.Execute($"set {Scene.Options}Segments/Slider {count}");
        return Scene.Find<WheelManager>();
    }

    static string[] Texts(WheelManager wheel) => wheel.GetSegments().Select(s => s.text).ToArray();

    [Fact]
    public void SpinTicksSlowsAndShowsTheSegmentNearestThePointer()
    {
        WheelManager wheel = StartWithSegments(4);
        // A result screen left open before the first result keeps its display's size to grow back to.
        Transform display = Host.Find("Canvas/ResultScreen/ResultParent/Display");
        display.parent.parent.gameObject.SetActive(true);
        Host.Wait(0.5f);
        // Before any spin, the display is at full size.
        Assert.True(display.localScale == Vector3.one);
        // Calls the button's handler directly instead of using a click command.
        Host.Find("Canvas/Spin").GetComponent<Button>().onClick.Invoke();
        Host.Wait(0.5f);
        // Half a second in, Spin is hidden, tick sounds exist as AudioItem objects, and the
        // segment parent has turned.
        Assert.False(Host.Find("Canvas/Spin").gameObject.activeSelf);
        Assert.NotEmpty(Object.FindObjectsOfType<AudioItem>());
        Assert.NotEqual(0, Host.Find("Canvas/WheelObject/SegmentParent").eulerAngles.z);

        Host.Wait(12);
        Vector3 pointer = Host.Find("Canvas/WheelObject/Pointer").position;
        // The expected result is the segment whose label lies closest to the pointer once the
        // wheel has stopped.
        WheelSegment nearest = wheel.GetSegments().OrderBy(s => Vector3.Distance(pointer, s.transform.GetComponentInChildren<Text>().transform.position)).First();
        Assert.True(Host.Find("Canvas/ResultScreen").gameObject.activeSelf);
        Assert.True(display.localScale == Vector3.one);
        Assert.Equal(nearest.text, Scene.Get<Text>("Canvas/ResultScreen/ResultParent/Display/Text").text);
        // Segments made by the slider carry the user name User.
        Assert.Equal("User", Scene.Get<Text>("Canvas/ResultScreen/ResultParent/Display/User/Text").text);
        Assert.True(Host.Find("Canvas/Spin").gameObject.activeSelf);
        // No AudioItem remains after the spin ends.
        Assert.Empty(Object.FindObjectsOfType<AudioItem>());
    }

    [Fact]
    public void TheNextSpinRemovesTheLastResultOnlyWhenDeleteAfterSelectionIsOn()
    {
        WheelManager wheel = StartWithSegments(3);
        wheel.SpinWheel();
        Host.Wait(12);
        string result = Scene.Get<Text>("Canvas/ResultScreen/ResultParent/Display/Text").text;
        // One click turns the setting off, so the first result is still on the wheel after the
        // second spin.
        Host.Find(Scene.Options + "DeleteAfterSelection/Button").GetComponent<Button>().onClick.Invoke();
        wheel.SpinWheel();
        Host.Wait(12);
        Assert.Contains(result, Texts(wheel));

        result = Scene.Get<Text>("Canvas/ResultScreen/ResultParent/Display/Text").text;
        // A second click turns it back on.
        Host.Find(Scene.Options + "DeleteAfterSelection/Button").GetComponent<Button>().onClick.Invoke();
        wheel.SpinWheel();
        // The removal happens as SpinWheel starts, before any wait: 3 segments become 2.
        Assert.Equal(2, Texts(wheel).Length);
        Assert.DoesNotContain(result, Texts(wheel));
    }

    [Fact]
    public void TheSegmentsSliderPutsTestSegmentsOnTheWheel()
    {
        Host host = Scene.Start("Wheel");
        // Spinning an empty wheel leaves the Spin button shown.
        host.Execute("click Canvas/Spin");
        Assert.True(Host.Find("Canvas/Spin").gameObject.activeSelf);
        WheelManager wheel = StartWithSegments(5, host);
        // The slider's segments are labelled [0] through [4].
        Assert.Equal(Enumerable.Range(0, 5).Select(i => $"[{i}]This is text."), Texts(wheel));
        // Counts the children whose names start with Segment.
        Assert.Equal(5, Host.Find("Canvas/WheelObject/SegmentParent").Cast<Transform>().Count(t => t.name.StartsWith("Segment")));
    }

    [Fact]
    public void TheSegmentListShowsRemovesAndAdds()
    {
        Host host = Scene.Start("Wheel");
        WheelManager wheel = StartWithSegments(2, host);
        host.Execute("click Canvas/ViewSegments");
        // List entry Segment (2) shows the second segment, [1], so entry numbers start at 1.
        Assert.Equal("[1]This is text.", Scene.Get<Text>(List + "Segment (2)/Bottom/Text").text);
        Assert.Equal("User", Scene.Get<Text>(List + "Segment (2)/Top/Name").text);

        // Removing entry Segment (1) drops segment [0].
        host.Execute($"click {List}Segment (1)/Top/Remove");
        Assert.Equal(new[] { "[1]This is text." }, Texts(wheel));
        host.Execute("set Canvas/Segments/Input added by hand");
        host.Execute("click Canvas/Segments/Add");
        Assert.Equal(new[] { "[1]This is text.", "added by hand" }, Texts(wheel));
        // The hand-added segment is expected under the entry named Segment (3).
        Assert.Equal("added by hand", Scene.Get<Text>(List + "Segment (3)/Bottom/Text").text);
    }

    [Fact]
    public void ColoursAreListedAddedEditedAndRemoved()
    {
        Host host = Scene.Start("Wheel");
        WheelManager wheel = Scene.Find<WheelManager>();
        host.Execute("click Canvas/ViewColors");
        // The list begins with App Background, followed by the segment colours Color 1 and Color
        // 2.
        Assert.Equal("App Background", Scene.Get<Text>(ColorList + "App Background/Top/Name").text);
        Assert.Equal("Color 2", Scene.Get<Text>(ColorList + "Color 2/Top/Name").text);

        host.Execute("click Canvas/Colors/AddColor");
        // AddColor brings the segment colours to three. App Background isn't counted among them.
        Assert.Equal(3, wheel.creator.segmentColors.Length);
        host.Execute($"click {ColorList}Color 1/Top/Options/Edit");
        host.Execute("set Canvas/Colors/Edit Menu/Display/Colors/Red/Slider 10");
        host.Execute("set Canvas/Colors/Edit Menu/Display/Colors/Green/Slider 20");
        host.Execute("set Canvas/Colors/Edit Menu/Display/Colors/Blue/Slider 30");
        host.Execute("click Canvas/Colors/Edit Menu/Save");
        // The red, green and blue sliders are set to 10, 20 and 30, and alpha stays at 255.
        Assert.Equal(new Color32(10, 20, 30, 255), wheel.creator.segmentColors[0].color);
        host.Execute($"click {ColorList}Color 2/Top/Options/Remove");
        // Removing Color 2 leaves the added third colour named Color 2, so colour names follow
        // their position.
        Assert.Equal(new[] { "Color 1", "Color 2" }, wheel.creator.segmentColors.Select(c => c.name));
        Assert.Equal(new Color32(10, 20, 30, 255), wheel.creator.segmentColors[0].color);

        host.Execute($"click {ColorList}App Background/Top/Options/Edit");
        // The transparency button on the background entry makes its saved alpha 0.
        host.Execute("click Canvas/Colors/Edit Menu/Display/Preview/Transparency/Button");
        host.Execute("click Canvas/Colors/Edit Menu/Save");
        Assert.Equal(0, Scene.Find<GameManager>().GetAppBackgroundColor().color.a);
    }

    [Fact]
    public void ImagesInTheDataFolderReplaceThePlaceholders()
    {
        string data = Scene.NewDataFolder();
        // PNG files named Wheel, Pointer and Button under Images replace the matching sprites. The
        // segment fills also take the Wheel image.
        foreach (string name in new[] { "Wheel", "Pointer", "Button" }) Scene.Png(Path.Combine(data, "Images"), name);
        Host host = Scene.Start("Wheel", data);
        host.Execute($"set {Scene.Options}Segments/Slider 2");
        Assert.Equal("Wheel", Scene.Get<Image>("Canvas/WheelObject").sprite.name);
        Assert.Equal("Wheel", Scene.Get<Image>("Canvas/WheelObject/SegmentParent/Segment(2)/Fill").sprite.name);
        Assert.Equal("Pointer", Scene.Get<Image>("Canvas/WheelObject/Pointer/Model").sprite.name);
        Assert.Equal("Button", Scene.Get<Image>("Canvas/Spin").sprite.name);
    }
}
