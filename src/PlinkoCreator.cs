/*
 * Builds a pin board out of child objects: CreateBoard destroys the existing children, then lays
 * out rowCount rows from top to bottom across the object's scaled height, each holding evenly
 * spaced cylinder pins. Odd rows have one pin fewer over a narrower span, so their pins fall
 * between those of the rows around them. The setters only store values unless asked to rebuild.
 */
using UnityEngine;

public class PlinkoCreator : MonoBehaviour
{
    private float pinSize = 0.5f;
    private int rowCount = 5;
    private int pinCount = 7;

    private void Start()
    {
        CreateBoard();
    }

    public void SetRowCount(int number, bool updateBoard = false) 
    {
        rowCount = number;
        if (updateBoard) { CreateBoard(); }
    }

    public void SetPinCount(int number, bool updateBoard = false) 
    {
        pinCount = number;
        if (updateBoard) { CreateBoard(); }
    }

    public void SetPinSize(float size, bool updateBoard = false) 
    {
        pinSize = size;
        if (updateBoard) { CreateBoard(); }
    }

    private void CreateBoard() 
    {
        foreach (Transform child in transform) 
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i<rowCount; i++) 
        {
            Transform row = new GameObject().transform;

            row.parent = transform;
            row.name = $"Row {i}";
            row.position = transform.position;

            // Subtracting a negative offset moves the row up to the top edge, half the height
            // above the centre.
            row.position -= new Vector3(0, -(transform.localScale.y/2), 0);
            float offset = transform.localScale.y / rowCount  * i;
            // Row i sits in the middle of the i-th band; with height 10 and 5 rows, rows fall 1,
            // 3, 5, 7 and 9 below the top.
            row.position -= new Vector3(0, offset + (transform.localScale.y / rowCount / 2), 0);

            int count = pinCount;
            float scale = transform.localScale.x; 
            if (i % 2 != 0) 
            {
                // Example: width 7 and 7 pins give even rows of 7 pins over 7 units and odd rows
                // of 6 pins over 6 units, so spacing stays 1 and odd-row pins sit midway between
                // even-row ones.
                count = pinCount - 1;
                scale = transform.localScale.x - (transform.localScale.x / pinCount);
            }

            for (int j = 0; j<count; j++) 
            {
                Transform pin = GameObject.CreatePrimitive(PrimitiveType.Cylinder).transform;
                
                pin.parent = row;
                // pinSize sets the cylinder's width and depth; its height is kept.
                pin.localScale = new Vector3(pinSize, pin.localScale.y, pinSize);
                pin.eulerAngles = new Vector3(-90,0,0);

                pin.position = row.position;
                
                pin.position -= new Vector3(scale/2, 0,0);

                float size = scale / count;
                pin.position += new Vector3((size * j) + (size/2),0,0);
            }
        }
    }
}
