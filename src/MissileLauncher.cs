/*
 * Drives a two-tube launcher over a pool of MissileLaunched objects. FireMissileLauncher stores
 * the target and sets an Animator trigger, and Launch then sends off the current pool entry or
 * entries. Two indices walk the pool and wrap at its end: currentMissile picks the next missile to
 * fly and reloadMissileCount the next one to load. While fewer than two missiles are loaded and
 * the launcher is not broken, Update runs a timer that loads one missile each time it expires.
 */
using UnityEngine;

public class MissileLauncher : MonoBehaviour
{

    [Header("Gameobjects and Stuff")]
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private GameObject[] missiles;
    /// <summary>
    /// Parallel to missiles; filled in Start so each index matches.
    /// </summary>
    private MissileLaunched[] missilesScript;
    [SerializeField]
    private int currentMissile = 0;
    [SerializeField]
    private string currentTube = "Left";
    private string currentReloadSlot = "Left";
    [SerializeField]
    private bool broken = false;
    [Tooltip("This will be all that is required to make the launcher fire both missiles at once")]
    [SerializeField]
    private bool fireBoth = false;

    [SerializeField]
    private Vector3 finalTargetLocation;

    [Header("Momentum Variables")]
    [Tooltip("Time in seconds to reach the destination")]
    [SerializeField]
    private float missileSpeed;

    [Header("Reload Variables")]
    [SerializeField]
    private float missileReloadTime;
    private Vector3 reloadLeftLocation;
    private Vector3 reloadRightLocation;
    private Quaternion reloadRotation;
    private float missileReloadTimeMax;
    [SerializeField]
    private int loadedMissileCount;
    [SerializeField]
    private int reloadMissileCount;

    [Header("Test and Debug")]
    [SerializeField]
    private Vector3 TestShotLocation = new Vector3(-28.5f, -49.6f, 63.3f);

    void Start()
    {
        currentTube = "Left";
        currentReloadSlot = "Left";
        currentMissile = 0;
        missilesScript = new MissileLaunched[missiles.Length];
        for (int i=0; i < missiles.Length; i++)
        {
            missilesScript[i] = missiles[i].GetComponent<MissileLaunched>();
            // Only the first two pool entries start visible as loaded; the rest wait hidden until
            // reloaded.
            if(i == 0 || i == 1)
            {
                missilesScript[i].missileMesh.GetComponent<MeshRenderer>().enabled = true;
            }
            else
            {
                missilesScript[i].missileMesh.GetComponent<MeshRenderer>().enabled = false;
            }
            
        }
        // Tube poses come from the first two entries, so the pool needs at least two missiles.
        reloadLeftLocation = missiles[0].transform.localPosition;
        reloadRightLocation = missiles[1].transform.localPosition;
        reloadRotation = missiles[0].transform.localRotation;
        missileReloadTimeMax = missileReloadTime;
        reloadMissileCount = 2;
        loadedMissileCount = 2;
    }

    // Update is called once per frame
    void Update()
    {
        // Once the timer has run out, one missile is loaded per cycle; the countdown itself stops
        // while paused or broken.
        if(missileReloadTime <=0 && loadedMissileCount < 2 && !broken)
        {
            ReloadMissileLauncher();
        }
        else if(loadedMissileCount < 2 && !GameController.I.isPaused && !broken)
        {
            missileReloadTime -= Time.deltaTime;
        }
    }

    public void ReloadMissileLauncher()
    {
        // The entry about to be loaded may still be in flight or counting down if the pool is
        // small; the load still goes ahead after the error.
        if(missilesScript[reloadMissileCount].missileReadyForReload == false)
        {
            Debug.LogError("Missile Launcher is trying to load missiles before their cycle is complete. Please increase missiles in array for better object pooling. (THIS WILL CAUSE INVISIBLE MISSILES THAT NEVER REACH THEIR TARGET)");
        }
        // Slots alternate, so successive reloads fill left then right.
        if(currentReloadSlot == "Left")
        {   
            missilesScript[reloadMissileCount].ReloadMissile(reloadLeftLocation, reloadRotation);
            currentReloadSlot = "Right";
        }
        else if(currentReloadSlot == "Right")
        {
            missilesScript[reloadMissileCount].ReloadMissile(reloadRightLocation, reloadRotation);
            currentReloadSlot = "Left";
        }
        missilesScript[reloadMissileCount].missileMesh.GetComponent<MeshRenderer>().enabled = true;
        missileReloadTime = missileReloadTimeMax;
        loadedMissileCount++;
        // Wraps around the pool: with four missiles, loads go to entries 2, 3, 0, 1 and so on.
        if (reloadMissileCount < missiles.Length-1)
        {
            reloadMissileCount++;
        }
        else
        {
            reloadMissileCount = 0;
        }
        
        
    }
    
    public void FireMissileLauncher(Vector3 target)
    {
        finalTargetLocation = target; //Update the latest player location


        // With fireBoth set but only one missile loaded, the current single tube fires instead.
        if (fireBoth && loadedMissileCount >=2)
        {
            currentTube = "Both";
        }
        // With nothing loaded, no trigger is set, so Launch is not reached through this path.
        if(loadedMissileCount > 0)
        {
            if (currentTube == "Left")
            {
                anim.SetTrigger("FireLeft");
            }
            else if (currentTube == "Right")
            {
                anim.SetTrigger("FireRight");
            }
            else if (currentTube == "Both")
            {
                anim.SetTrigger("FireBoth");
            }
            else
            {
                Debug.LogError("There's something wrong with the missile launcher this shouldn't be possible");
            }
        }
        else
        {
            Debug.Log("Missile Launcher currently has no ammo!");
        }
        
    }
    public void Launch()
    {
        // Fire-both launches one missile here and a second through the shared code below, then
        // clears fireBoth, so it applies to a single volley.
        if(currentTube == "Both")
        {
            fireBoth = false;
            missilesScript[currentMissile].Launch(finalTargetLocation, missileSpeed);
            loadedMissileCount--;
            IncrementMissileCount();
            currentTube = "Left";
            // Both tubes are empty after a double shot, so reloading restarts from the left slot.
            currentReloadSlot = "Left";
        }
        
        else if (currentTube == "Left")
        {
            // The tube flag only alternates; the missile sent is always the one at currentMissile.
            currentTube = "Right";
        }
        else if (currentTube == "Right")
        {
            currentTube = "Left";
        }
        missilesScript[currentMissile].Launch(finalTargetLocation, missileSpeed);
        loadedMissileCount--;
        IncrementMissileCount();
    }

    /// <summary>
    /// Wraps to 0 after the last entry, so firing cycles through the pool in order.
    /// </summary>
    private void IncrementMissileCount()
    {
        if (currentMissile < missiles.Length - 1)
        {
            currentMissile++;
        }
        else
        {
            currentMissile = 0;
        }
    }

    //Test Method so I can quickly shoot at the test location without pausing the game.
    public void TestFire()
    {
        FireMissileLauncher(TestShotLocation);
    }
}
