using UnityEngine;

//Sends heartbeat intensity to BPM tree control based on player ship health
[RequireComponent(typeof(ShipHealth))]
[RequireComponent(typeof(XpManager))]
public class ShipHealthHeartbeatController : MonoBehaviour {
	private XpManager xpGraph;
	private ShipHealth shipHealth;

	void OnEnable() {
		xpGraph = GetComponent<XpManager>();
		shipHealth = GetComponent<ShipHealth>();
		shipHealth.shipHealthChanged.AddListener(UpdateHeartbeat);
	}

	void UpdateHeartbeat() {
		if (shipHealth == null || AudioController.I == null) {
			// Lists the cases where this handler must return early; shipHealthChanged can fire
			// before these references exist.
			return; //Clears error when loading into game and ship health runs stuff before references are set
		}

		// Health fraction clamped to 0-1, e.g. 15 of 30 HP looks up key 50 in the
		// ShipHealthToHeartbeat graph.
		float healthBarPercent = Mathf.Clamp(shipHealth.currentHullHealth / shipHealth.maxHullHealth, 0f, 1f);
		// At 0 HP the fraction is treated as full health, so a dead ship drives the music as if
		// the hull were full.
		if (healthBarPercent <= 0f) {
			healthBarPercent = 1f;
		}
		float heartbeatPercent = xpGraph.GetXPValue("ShipHealthToHeartbeat", Mathf.RoundToInt(healthBarPercent * 100f));
		// The graph gives a percent; it is divided by 100 to pass a value in 0-1.
		AudioController.I.UpdateMusicToHeartbeat(heartbeatPercent / 100f);
	}

	void OnDisable() {
		shipHealth.shipHealthChanged.RemoveListener(UpdateHeartbeat);
	}
}
