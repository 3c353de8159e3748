/*
 * Each frame checks every Rewired player for a "Skip" press; a press flags the planet explosion as
 * skipped and hides this panel.
 */
using UnityEngine;
using Rewired;

public class LoadingScreenSkip : MonoBehaviour
{
    [SerializeField] private Planet_Explosion_Slow_Beam planetExplosion;

    private void Update ()
    {
        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            if (ReInput.players.GetPlayer(i).GetButtonDown("Skip"))
            {
                planetExplosion.playerSkipped = true;
                // Hiding the panel stops Update, so a skip is reported only once.
                gameObject.SetActive(false);
            }
        }
    }
}
