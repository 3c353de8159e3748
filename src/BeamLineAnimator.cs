/*
 * Scrolls the main texture of its LineRenderer by giving it a private material copy in Awake and
 * shifting that copy's offset every frame.
 */
using UnityEngine;

public class BeamLineAnimator : MonoBehaviour
{
    public bool AnimateUV = true;
    public float UVTime = -6f;
    private float animateUVTime = 0;
    private LineRenderer lineRenderer;
    private Material lineMat;

    void Awake()
    {
        this.lineRenderer = this.GetComponent<LineRenderer>();
        this.lineMat = new Material(this.lineRenderer.sharedMaterial);
        this.lineRenderer.sharedMaterial = this.lineMat;
    }

    void Update()
    {
        if (this.AnimateUV)
        {
            this.animateUVTime += Time.deltaTime;
            if (this.animateUVTime > 1.0f)
            {
                this.animateUVTime = 0.0f;
            }

            // animateUVTime cycles from 0 to 1 over about a second, so with UVTime -6 the offset
            // runs from 0 to -6, then jumps back to 0.
            var offset = this.animateUVTime * this.UVTime;
            this.lineRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(offset, 0));
        }
    }
}
