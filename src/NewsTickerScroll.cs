/*
 * Moves this object left at scrollSpeed units per second, independent of frame rate.
 */
using UnityEngine;

public class NewsTickerScroll : MonoBehaviour
{
    [SerializeField] private float scrollSpeed = 5f;

    private void Update ()
    {
        transform.position += Vector3.left * scrollSpeed * Time.deltaTime;
    }
}
