/*
 * Moves a UI element back and forth along a diagonal. Each frame it shifts both axes by moveSpeed
 * * deltaTime and reverses once the local x offset reaches moveDistance on either side.
 */
using UnityEngine;

public class MapTriggerBorder : MonoBehaviour
{
    [SerializeField]
    private float moveDistance = 20f;
    [SerializeField]
    private float moveSpeed = 5f;
    private bool movingRight = true;
    private RectTransform rect;

    void OnEnable()
    {
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        Vector2 temp = rect.localPosition;
        if (movingRight)
        {
            temp.x += moveSpeed * Time.deltaTime;
            temp.y += moveSpeed * Time.deltaTime;
        }
        else
        {
            temp.x -= moveSpeed * Time.deltaTime;
            temp.y -= moveSpeed * Time.deltaTime;
        }
        // Only x is tested; y moves in step with it.
        if(Mathf.Abs(temp.x) >= moveDistance)
        {
            movingRight = !movingRight;
        }
        rect.localPosition = temp;
    }
}
