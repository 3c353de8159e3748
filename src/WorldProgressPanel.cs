/*
 * Draws the world-progress map when enabled, reading from the WorldController singleton. It
 * reveals one icon for each world except the last, which has its own finalWorld image. It colours
 * finished worlds and the current one, then may animate a ship from the previous world to the
 * current one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldProgressPanel : MonoBehaviour
{
    [SerializeField]
    private Image[] worlds;
    [SerializeField]
    private Image finalWorld;
    [SerializeField]
    private Color currentColor = Color.green;
    [SerializeField]
    private Color completedColor = Color.grey;

	[Header("Ship")]
	[Tooltip("Should the panel show a ship moving between worlds when it is enabled")]
	[SerializeField]
	private bool showShipMovement;
	[SerializeField]
	private Transform ship;
	[SerializeField]
	private float shipMovementDuration = 4;

	void OnEnable()
    {
        if (WorldController.I != null)
        {
            UpdateNumberOfWorlds();
			UpdateMapWorldColors();

			// The ship moves only after world 0, because it needs a previous icon to start from.
			if(showShipMovement && WorldController.I.currentWorldIndex > 0)
            {
				StartCoroutine(MoveShip());
            }
			else
            {
				ship.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateNumberOfWorlds()
    {
		int worldCount = WorldController.I.totalNumberOfWorlds;
		// The final world uses finalWorld, so for 6 worlds only worlds[0] to worlds[4] are shown.
		worldCount -= 1;
		for (int i = 0; i < worldCount; ++i)
        {
			worlds[i].gameObject.SetActive(true);
        }
    }

	private void UpdateMapWorldColors()
    {
		// The current icon is coloured first; the loop then greys indices 0 to currentWorldIndex -
		// 1 and leaves the current one alone.
		worlds[WorldController.I.currentWorldIndex].color = currentColor;
		for(int i = 1; i <= WorldController.I.currentWorldIndex; ++i)
        {
			worlds[i - 1].color = completedColor;
		}
    }

	private IEnumerator MoveShip()
    {
		yield return null;
		Vector2 startingPosition = worlds[WorldController.I.currentWorldIndex - 1].transform.position;
		ship.position = startingPosition;
		ship.gameObject.SetActive(true);

		Vector2 targetPosition = worlds[WorldController.I.currentWorldIndex].transform.position;
		// From index totalNumberOfWorlds - 1 onward, the ship heads for finalWorld instead.
		if(WorldController.I.currentWorldIndex >= WorldController.I.totalNumberOfWorlds - 1)
        {
			targetPosition = finalWorld.transform.position;
        }

		float timer = 0f;
		while(timer < 1f)
        {
			ship.position = Vector2.Lerp(startingPosition, targetPosition, timer);
			// The timer reaches 1 after shipMovementDuration seconds; with 4 s at 60 fps it gains
			// about 0.004 each frame.
			timer += Time.deltaTime / shipMovementDuration;
			yield return null;
        }
		yield return null;
	}
}
