/*
 * Holds the settings of a demo build as a single instance kept across scene loads: the prologue or
 * challenge mode, fixed seeds, curated shop items and the starting conditions for challenge mode.
 * It also maps the number of missions completed to a world index, which challenge mode uses in
 * place of the real world when rolling mission reward upgrades.
 */
using Photon.Pun;
using UnityEngine;

using UnityEngine.SceneManagement;

using Photon.Realtime;


using BansheeGz.BGDatabase;


using System.Linq;

public class DemoController : MonoBehaviour
{
    public static DemoController I;

    [Header("Demo")]
    public bool demoModeEnabled = false;

    public enum Mode
    {
        prologue,
        challenge
    }
    [Header("Game Mode")]
    public Mode gameMode = Mode.prologue;

    [Header("Shop Items")]
    public ShopItem[] prologueOffensiveItems = default;
    public ShopItem[] prologueDefensiveItems = default;
    public ShopItem[] challengeOffensiveItems = default;
    public ShopItem[] challengeDefensiveItems = default;
    public ShopItem challengeShopGun = default;
    public ShopItem challengeShopInt1 = default;
    public ShopItem challengeShopInt2 = default;

    [Header("Seeds")]
    public int prologueSeed;
    public int challengeSeed;

    [Header("Challenge Mode")]
    public float demoChallengeShipStartingHealth = 50f;
    public float demoChallengeStartingProgressLevel = 6f;
    public DifficultyController.Difficulty demoChallengeDifficulty = DifficultyController.Difficulty.hard;
    /// <summary>
    /// Fraction in the 0-1 range, limited by the Range attribute in the inspector.
    /// </summary>
    [Range(0f, 1f)] public float demoChallengePermanentDamagePercent = 0.5f;
    public int demoChallengeStartingTotalMoney = 300;
    public Upgrade.Rarity itemRarity = Upgrade.Rarity.uncommon;
    public Upgrade.Rarity shopGunRarity = Upgrade.Rarity.uncommon;
    public Upgrade.Rarity shopIntRarity = Upgrade.Rarity.uncommon;

    [Header("Challenge Mode Rewards")]
    [Tooltip("Lookup value to approximate a world index for mission reward upgrades based on how many missions player has completed")]
    [SerializeField] private int[] worldIndexEquivalentByMissionsComplete = default;

    void Awake()
    {
        // A second copy created by a later scene destroys itself and returns, so the first
        // instance and its settings stay in I.
        if (I != this && I != null)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
        // Kept alive across scene loads so the demo settings survive the move from menus into
        // gameplay.
        DontDestroyOnLoad(gameObject);
    }

    //Returns a lookup value for calculating mission exit upgrade rarity during challenge mode demo (based on how many missions player has completed rather than world index)
    public int GetChallengeModeUpgradeWorldIndex ()
    {
        int missionsComplete = GameController.I.missionC.missionsComplete;

        // The missions-complete count indexes the table and is clamped to its last entry; with a
        // table of [0, 1, 1, 2], 2 missions give 1 and 6 missions give 2. The table must hold at
        // least one entry.
        if (worldIndexEquivalentByMissionsComplete.Length > missionsComplete)
            return worldIndexEquivalentByMissionsComplete[missionsComplete];
        else
            return worldIndexEquivalentByMissionsComplete[worldIndexEquivalentByMissionsComplete.Length - 1];
    }
}
