/*
 * Pops an object into view: Invoke records its scale and shrinks it to zero, then Update slerps it
 * back each frame; a zero recorded scale means Invoke never ran.
 */
using UnityEngine;

public class GrowScript : MonoBehaviour
{
    private Vector3 originalScale;
    [Range(0, 1)]
    [SerializeField]
    private float speed = 0.25f;

    public void Invoke() {
        originalScale = transform.localScale;
        transform.localScale = new Vector3(0, 0, 0);
    }

    private void Update() {
        if (originalScale == new Vector3(0, 0, 0) || transform.localScale == originalScale) return;
        transform.localScale = Vector3.Slerp(transform.localScale, originalScale, speed);
    }
}
