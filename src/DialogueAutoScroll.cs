/*
 * Scrolls dialogue text that is taller than its frame: after a short delay it moves the child up
 * so the bottom of the text lines up with the frame.
 */
using UnityEngine;

public class DialogueAutoScroll : MonoBehaviour
{
    [SerializeField] private float minDurationBeforeScrolling = 1f;

    [SerializeField] private RectTransform parent = default;
    [SerializeField] private RectTransform child = default;

    private float timeSinceEnabled;

    void OnEnable ()
    {
        child.anchoredPosition = Vector2.zero;
        timeSinceEnabled = 0f;
    }

    void Update ()
    {
        // Clamped at the delay, so the timer stops growing once scrolling is allowed.
        timeSinceEnabled = Mathf.Clamp(timeSinceEnabled + Time.deltaTime, 0, minDurationBeforeScrolling);

        if (timeSinceEnabled < minDurationBeforeScrolling)
            return;

        float overAmount = child.rect.height - parent.rect.height;

        // The jump happens in one frame, e.g. a 300-high child in a 200-high parent is moved up by
        // 100; text that fits stays at zero.
        if (overAmount > 0)
            child.anchoredPosition = new Vector2(0, overAmount);
    }
}
