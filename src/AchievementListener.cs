/*
 * Keeps a boss defeat count shown read-only in the inspector; each assignment to bossesDefeated
 * stores the value and then calls CheckBossAchievements.
 */
using UnityEngine;

public class AchievementListener : MonoBehaviour
{
    #region Debug
    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private int _bossesDefeated = 0;
    public int bossesDefeated
    {
        get
        {
            return _bossesDefeated;
        }
        set
        {
            _bossesDefeated = value;

            CheckBossAchievements();  
        }
    }
    #endregion

    private void CheckBossAchievements()
    {
        
    }
}
