/*
 * Builds the wheel from inputs: SetWheel removes every child of parent except one named Template,
 * then adds one equal slice per input by cloning parent's first child, cycling through
 * segmentColors. Each slice is a Slider whose value is its fill of 1/n; it is rotated into place,
 * its label is turned to the slice's middle and drawn in the inverse of the fill colour.
 * WheelSegment ties a slice object to its user and text, and ColorDisplay pairs a colour with the
 * name used when saving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WheelCreator
{  
    public ColorDisplay[] segmentColors = new ColorDisplay[]
    {
        new ColorDisplay("Color 1", new Color32(0,0,0,255)),
        new ColorDisplay("Color 2", new Color32(255,255,255,255))
    };

    internal List<WheelSegment> SetWheel(Transform parent, UserInput[] inputs) 
    {
        List<WheelSegment> segments = new List<WheelSegment>();
        
        foreach (Transform child in parent) 
        {
            if (child.name != "Template") 
            {
                Object.Destroy(child.gameObject);
            }
        }

        int colorSwap = 0;

        for (int i = 0; i<inputs.Length; i++)
        {
            // Colours cycle in order; with the two defaults, slices alternate black, white, black
            // and so on.
            segments.Add(GetSegment(parent, 1f / inputs.Length, segmentColors[colorSwap].color, inputs[i].user, inputs[i].text));
            colorSwap++;

            if (colorSwap >= segmentColors.Length) { colorSwap = 0; }
        }

        return segments;
    }

    private WheelSegment GetSegment(Transform parent, float size, Color32 color, string user, string text)
    {
        Transform segment = Object.Instantiate(parent.GetChild(0), parent);
        // Numbered from the child count minus one, so the first slice after a lone Template is
        // Segment(1).
        segment.name = $"Segment({parent.childCount-1})";
        segment.GetComponent<Slider>().value = size;

        RectTransform rotation = segment.GetComponent<RectTransform>();
        // With 4 inputs and only Template present beforehand, slices get z angles of 270, 180, 90
        // and 0.
        float zValue = 360 * (1f - ((parent.childCount-1) * size));
        rotation.eulerAngles = new Vector3(rotation.eulerAngles.x, rotation.eulerAngles.y, zValue);
        
        Text textBit = segment.GetComponentInChildren<Text>();
        RectTransform text_RectTransform = textBit.transform.parent.GetComponent<RectTransform>();
        // Turns the label back by half the slice angle, for example 45 degrees with 4 slices, so
        // it lies along the slice's middle.
        text_RectTransform.eulerAngles = text_RectTransform.eulerAngles + new Vector3(0,0,-(360*size/2));
        textBit.fontSize = (int)((textBit.fontSize) * ((size*(1/size)) / 2));

        // Changes Text Color to the opposite of the background
        textBit.color = new Color32((byte)(255 - color.r), (byte)(255 - color.g), (byte)(255 - color.b), color.a);

        textBit.text = text;

        // Set Color to everything
        segment.GetComponentInChildren<Image>().color = color;

        return new WheelSegment(segment, user, text);
    }
}

public class WheelSegment 
{
    public Transform transform;
    public string user;
    public string text;

    public WheelSegment(Transform _transform, string _user, string _text) 
    {
        transform = _transform;
        user = _user;
        text = _text;
    }
}

public class ColorDisplay 
{
    public string name;
    public Color32 color;

    public ColorDisplay(string _name, Color32 _color) 
    {
        name = _name;
        color = _color;
    }
}
