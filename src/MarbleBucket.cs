/*
 * A bucket at the bottom of a marble structure: hands each marble that enters its trigger to
 * collectEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class MarbleBucket : MonoBehaviour
{
    public UnityEvent<Transform> collectEvent = new UnityEvent<Transform>();

    private void OnTriggerEnter(Collider other)
    {
        collectEvent.Invoke(other.transform);
    }
}
