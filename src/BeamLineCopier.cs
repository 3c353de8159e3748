/*
 * Mirrors another LineRenderer every frame: with its own LineRenderer it copies the points,
 * nudging the first two along the first segment by startEndAdjust; otherwise, with a child mesh,
 * it places, aims and stretches this transform along that segment.
 */
using UnityEngine;

public class BeamLineCopier : MonoBehaviour
{
    [Tooltip("Positional offset applied to the start/end positions to account for end vertices stretching")]
    [SerializeField] Vector2 startEndAdjust = new Vector2(0, 0);

    [SerializeField] LineRenderer lineToCopy;
    LineRenderer lineRenderer;
    MeshRenderer mesh;

    private void OnEnable()
    {
        if (!lineRenderer)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
        if (!mesh)
        {
            mesh = GetComponentInChildren<MeshRenderer>();
        }

        SetLinePositions();
    }

    void Update()
    {
        SetLinePositions();
    }

    void SetLinePositions()
    {
        if (lineToCopy.positionCount > 1)
        {
            if (lineRenderer)
            {
                // Both nudges use the first segment's direction: startEndAdjust.x 0.5 moves the
                // start 0.5 toward the second point, and a positive y pushes the second point
                // further out.
                Vector3 lineDir = lineToCopy.GetPosition(1) - lineToCopy.GetPosition(0);
                for (int i = 0; i < lineToCopy.positionCount; i++)
                {
                    if (i == 0)
                    {
                        lineRenderer.SetPosition(i, lineToCopy.GetPosition(i) + ((lineDir).normalized * startEndAdjust.x));
                    }
                    else if (i == 1)
                    {
                        lineRenderer.SetPosition(i, lineToCopy.GetPosition(i) + ((lineDir).normalized * startEndAdjust.y));
                    }
                    else
                    {
                        lineRenderer.SetPosition(i, lineToCopy.GetPosition(i));
                    }
                }
            }
            else if (mesh)
            {
                Vector3 lineDir = lineToCopy.GetPosition(1) - lineToCopy.GetPosition(0);
                transform.position = lineToCopy.GetPosition(0);
                if (lineDir != Vector3.zero)
                {
                    transform.forward = lineDir;
                }
                Vector3 scale = transform.localScale;
                // The z scale is half the segment length, so a 10-unit beam gives a z scale of 5.
                scale.z = lineDir.magnitude / 2;
                transform.localScale = scale;
            }
        }
    }
}
