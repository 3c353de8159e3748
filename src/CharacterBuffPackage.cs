/*
 * Package variant holding which character buff it grants, damage by default.
 */
using UnityEngine;

public class CharacterBuffPackage : Package
{
    [Header("Character Buff")]
    public CharacterBuff.Type buffType = CharacterBuff.Type.damage;
}
