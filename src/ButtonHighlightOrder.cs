/*
 * Whenever this component is enabled, it moves each listed transform to the end of its parent's
 * child list, which puts those pieces in front of the highlight.
 */
using UnityEngine;

public class ButtonHighlightOrder : MonoBehaviour
{
    [Tooltip("The gameobject that will be placed in front of the highlight")]
    [SerializeField]
    private Transform[] frontPieces;

    void OnEnable()
    {
        if (frontPieces != null && frontPieces.Length > 0)
        {
            for (int i = 0; i < frontPieces.Length; i++)
            {
                // Move this gameobject toward the front of the hierarchy
                frontPieces[i].SetAsLastSibling();
            }
        }
    }
}
