using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;

/// <summary>
/// Persistent singleton holding the current world index and type and syncing world completion from
/// the master client to the others.
/// </summary>
public class WorldController : MonoBehaviour
{
	public static WorldController I;

	// How many times players should head through the dungeon before the game ends
	[Header("World")]
	[Tooltip("How many worlds should the player go through before the game ends")]
	public int totalNumberOfWorlds = 6;
	[Tooltip("In world 0, are the rooms directly to the right/up/down of the starting room always combat")]
	public bool world0StartAdjacentRoomsAlwaysCombat = true;

	public enum WorldType
	{
		standard
		, fire
		, shield
		, stealth
		, drone
	}
	// The number of rooms in each world (index)
	public int[] numberOfRoomsByWorldIndex;

	[Header("World Backgrounds")]
	public Material standardNebula;
	public Material fireNebula;
	public Material shieldNebula;
	public Material stealthNebula;
	public Material droneNebula;

	[Header("Debug")]
	[Tooltip("Index of which 'world' players are currently in")]
	public int currentWorldIndex;
	[Tooltip("Type of 'world' players are currently in")]
	[ReadOnly] public WorldType currentWorldType;
	[Tooltip("If players have completed a world this variable stores the previous world's type so nebula can update in loading scene")]
	[ReadOnly] public WorldType previousWorldType = WorldType.fire;

	void Awake()
	{
		// A second copy, for example from reloading a scene that contains one, destroys itself so
		// the first instance and its state survive.
		if (I != this && I != null)
		{
			Destroy(this.gameObject);
			return;
		}
		else
		{
			I = this;
		}

		DontDestroyOnLoad(this.gameObject);
	}

	private void OnEnable()
    {
		// Subscribed here and removed in OnDisable, so a disabled controller ignores world-change
		// events.
		PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
	}

	public void SetWorldType(WorldType worldType) {
		currentWorldType = worldType;
	}

	public WorldType SelectWorldType(bool randomType, WorldType specificWorldType)
	{
		if (randomType)
		{
			// Every enum value, standard included, is equally likely, and the same type as the
			// previous world can be picked again.
			System.Array values = System.Enum.GetValues(typeof(WorldType));
			int randomIndex = Random.Range(0, values.Length);
			return (WorldType)values.GetValue(randomIndex);
		}
		else {
			return specificWorldType;
		}
	}

	public Material SelectNebulaMaterial(WorldType worldType) {
		Material material = null;
		switch (worldType)
        {
			case WorldType.standard:
				material = standardNebula;
				break;
			case WorldType.fire:
				material = fireNebula;
				break;
			case WorldType.shield:
				material = shieldNebula;
				break;
			case WorldType.stealth:
				material = stealthNebula;
				break;
			case WorldType.drone:
				material = droneNebula;
				break;
			default:
				Debug.LogError("Nebula world type not recognized");
				break;
        }

		return material;
	}

	/// <summary>
	/// Called by player leaving an exit with the index of the world they're leaving
	/// </summary>
	/// <param name="oldWorldIndex"></param>
	public void CompleteWorld(int oldWorldIndex) {
		int worldIndex = oldWorldIndex + 1;
		// The random pick happens on every client, but only the master's result is used and sent
		// to the others.
		WorldType worldType = SelectWorldType(true, WorldType.standard);

		// Return if player isn't master client (master client handles these calculations)
		if (!PhotonNetwork.IsMasterClient) return;
		// The master applies the change locally as well, because RaiseEvent with default options
		// is not delivered back to the sender.
		CompleteWorldFromEvent(worldIndex, (byte)worldType);

		object[] data = new object[] { worldIndex, (byte)worldType};
		PhotonNetwork.RaiseEvent(NetworkingController.I.setNewWorldType, data, RaiseEventOptions.Default, SendOptions.SendReliable);
	}

	/// <summary>
	/// Moves players into the new world with the given index and type
	/// </summary>
	/// <param name="worldIndex"></param>
	/// <param name="worldType"></param>
	private void CompleteWorldFromEvent(int worldIndex, byte worldType)
    {
		// Set mission back to null
		GameController.I.missionC.currentMission = null;

		currentWorldIndex = worldIndex;
		// The outgoing type is kept so the loading scene can still show the previous world's
		// nebula.
		previousWorldType = this.currentWorldType;
		WorldType currentWorldType = (WorldType)worldType;
		this.currentWorldType = currentWorldType;
		// Analytics receives the index of the world just finished, one less than the new index.
		AnalyticsController.I.WorldComplete(worldIndex - 1);
	}

	// Listens for the custom event from the master client that a world has been completed
	private void NetworkingClient_EventReceived(EventData obj)
	{
		if (obj.Code == NetworkingController.I.setNewWorldType)
		{
			object[] data = (object[])obj.CustomData;
			// The payload order must match the array built in CompleteWorld: index as int, then
			// type as byte.
			int worldIndex = (int)data[0];
			byte worldType = (byte)data[1];

			CompleteWorldFromEvent(worldIndex, worldType);
		}
	}

	private void OnDisable()
	{
		PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
	}
}
