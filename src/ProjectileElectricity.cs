/*
 * Stores an electricity prefab and an on-hit spawn chance alongside a required Projectile
 * component.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class ProjectileElectricity : MonoBehaviour
{
    [SerializeField] private GameObject electricityPrefab;

    [Tooltip("How likely the projectile is to spawn electricity on hit")]
    [Range(0, 1)]
    public float chanceToElectrify = 0.5f;
}
