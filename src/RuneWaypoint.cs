/*
 * A rune drop-off point. When activated it drains a timer from 1 to 0 over duration seconds and
 * shows it on the radial; at zero the master asks the mission controller to activate another
 * waypoint. Activation changes only through ToggleWaypointActivation, which the controller's RPC
 * calls on every client. A local player carrying a rune of the matching type who stands in the
 * trigger deposits it through the controller.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;


public class RuneWaypoint : MonoBehaviour
{
	[Tooltip("The type of the rune that this waypoint accepts")]
	[SerializeField]
	private RunePackage.RuneType runeType;

	[SerializeField]
	private float duration = 15;

	public ParticleSystem depositParticles;

	[SerializeField]
	private ParticleSystem waypointParticles;

	[SerializeField]
	private SpriteRenderer runeSprite;

	[SerializeField]
	private Image radial;

	[Header("Debug")]
	[ReadOnly]
	public bool isActivated;

	private RuneMissionController missionController;

	private ItemCollectionManager collectionManager;

	private SpacePackageSpawner spawner;

	private float timer;

	private void OnEnable()
    {
		// The controller must be on a parent object, and the collection manager and spawner are
		// taken from that same object.
		missionController = GetComponentInParent<RuneMissionController>();
		collectionManager = missionController.GetComponent<ItemCollectionManager>();
		spawner = missionController.GetComponent<SpacePackageSpawner>();
    }

    // Update is called once per frame
    private void Update()
	{
		if (isActivated)
		{
			// Normalized drain: with a duration of 15, half the fill is gone after 7.5 seconds.
			timer = Mathf.Clamp(timer - (Time.deltaTime / duration), 0, Mathf.Infinity);
			radial.fillAmount = timer;

			// The timer stays at 0 until the controller's RPC reactivates or deactivates this
			// waypoint.
			if(timer <= 0 && PhotonNetwork.IsMasterClient)
			{
				missionController.ChangeActiveWaypoint();
			}
		}
	}

	public void ToggleWaypointActivation(bool on)
    {
		Color col = runeSprite.color;
		if (on)
		{
			waypointParticles.Play();
			col.a = 1f;
			timer = 1;
		}
        else
        {
			waypointParticles.Stop();
			// Inactive waypoints keep a faint rune sprite instead of hiding it.
			col.a = .11f;
			timer = 0;
		}

		radial.fillAmount = timer;
		runeSprite.color = col;
		isActivated = on;
	}

    private void OnTriggerStay(Collider other)
    {
		if (!isActivated)
		{
			return;
		}

		if(other.gameObject.CompareTag("Player"))
        {
			PlayerController controller = other.GetComponent<PlayerController>();
			if (!controller)
			{
				// Covers colliders on child objects of the player.
				controller = other.GetComponentInParent<PlayerController>();
			}

			//This client controls a player and that player is carrying a package
			if (controller && controller.photonView.Owner == PhotonNetwork.LocalPlayer && controller.packageBeingCarried && controller.packageBeingCarried.packageType == Package.Type.rune && ((RunePackage)controller.packageBeingCarried).runeType == runeType)
            {
				//Call the mission controller to change our active waypoint
				missionController.DepositRune(this, controller);
            }

		}
    }
}
