using UnityEngine;

[System.Serializable]
public class BackgroundTexture
{
    [Tooltip("Layer name which will appear in the Inspector")]
    public string name;

    [Tooltip("Instance of the layer that is generated on level load")]
    public GameObject layerObject;

    [Tooltip("Amount of parallax applied to the layer (higher = further away)")]
    [Range(0f, 500f)]
    public float parallaxScale;

    [Tooltip("As a % of the background's image size, how far away from Vector3.zero can the background layer's center start")]
    [Range(0f, 0.5f)]
    public float maxStartingOffset;

    [Tooltip("As a % of the background's image size, how far away from Vector3.zero does the background layer's center start (do not edit)")]
    [HideInInspector]
    public Vector2 startingOffset = Vector2.zero;
}
