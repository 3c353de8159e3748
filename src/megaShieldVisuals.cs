/*
 * Animates a shield ring from the shieldActive flag. While inactive, the ring turns slowly about
 * its local Z axis. While active, it tumbles on all three axes with new random jitter each frame.
 * After deactivation, it first slerps back to its rotation from Start, then resumes the slow spin.
 * Rotation steps are applied per frame.
 */
using UnityEngine;

public class megaShieldVisuals : MonoBehaviour
{

    public bool shieldActive;
    private bool swappingToInactive;
    public GameObject shieldRing;
    Quaternion originalAngleQuaternion;
    Vector3 originalAngleVector3;

    float variance;

    float rotationSpeed = 1f;

    // Start is called before the first frame update
    void Start()
    {
        originalAngleQuaternion = shieldRing.transform.rotation;
        originalAngleVector3 = shieldRing.transform.rotation.eulerAngles;
        shieldActive = false;
        swappingToInactive = false;
        variance = UnityEngine.Random.Range(0.1f, 1f);
    }

    // Update is called once per frame
    void Update()
    {
        if (!shieldActive)
        {
            if (swappingToInactive)
            {
                Debug.Log("Swapped to default rotation");
                // Eases back toward the rest pose, closing a deltaTime*5 share of the gap each
                // frame.
                shieldRing.transform.rotation = Quaternion.Slerp(shieldRing.transform.rotation, originalAngleQuaternion, Time.deltaTime * 5);
                if (Vector3.Angle(originalAngleVector3, shieldRing.transform.rotation.eulerAngles) < 5)
                {
                    swappingToInactive = false;

                }
            }
            else
            {
                shieldRing.transform.Rotate(0, 0, rotationSpeed, Space.Self);
            }

        }
        else
        {
            // Each axis turns by 4 plus a fresh random 0.1 to 1 degrees per frame.
            shieldRing.transform.Rotate(rotationSpeed * 4 + UnityEngine.Random.Range(0.1f, 1f), (rotationSpeed * 4 + UnityEngine.Random.Range(0.1f, 1f)), (rotationSpeed * 4 + UnityEngine.Random.Range(0.1f, 1f)), Space.Self);

            // Set during active frames so the first inactive frames return the ring to rest before
            // the slow spin starts.
            if (!swappingToInactive)
            {
                swappingToInactive = true;
            }

        }
    }
}
