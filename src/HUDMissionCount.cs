using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the world number, difficulty sprite and a running count of missions completed, updated
/// from the mission controller's completion event.
/// </summary>
public class HUDMissionCount : MonoBehaviour
{
    [Header("Map Progression Panel")]
    [SerializeField]
    private Image difficultyImage;
    [SerializeField]
    private Text worldCountText;
    [SerializeField]
    private Text missionCountText;

    private int missionsComplete;

    void Start()
    {
        GameController.I.missionC.completeMissionEvent.AddListener(IncrementMissionCount);
        difficultyImage.sprite = GameController.I.difficultyC.GetCurrentDifficultySprite();
        // The world index is zero-based, so world index 0 is shown as "1".
        worldCountText.text = (WorldController.I.currentWorldIndex + 1).ToString();
    }

    private void IncrementMissionCount()
    {
        // Counts only completions heard since Start. The text keeps its Inspector value until the
        // first completion arrives.
        missionsComplete++;
        missionCountText.text = missionsComplete.ToString();
    }

    // Released at destroy, not on disable, so completions that happen while the map panel is
    // hidden are still counted.
    private void OnDestroy()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(IncrementMissionCount);
    }
}
