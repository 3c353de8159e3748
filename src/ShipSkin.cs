/*
 * Asset holding a preview sprite, an unlock reward, player ship part materials, and an enemy floor
 * material, created through the "Ship Skin" asset menu.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Ship Skin")]
public class ShipSkin : ScriptableObject
{
    [Header("Player Ship Attributes")]
    public Sprite previewSprite;
    public Material braceMat;
    public Material pipeMat;
    public Material wingMat;
    public Material noseMat;
    public Material engineMat;
    public Reward rewardRequiredToUnlock;

    [Header("Enemy Ship Attributes")]
    public Material floorMat;
}
