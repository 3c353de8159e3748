/*
 * On each enable, adds this room to the parent ProDunGenerator's current room list, if there is
 * one.
 */
using UnityEngine;
using ProDun;

public class MapDemoRoom : MonoBehaviour
{
	void OnEnable ()
    {
        ProDunGenerator generator = GetComponentInParent<ProDunGenerator>();
        if (generator != null)
        {
            generator.currentDungeonRooms.Add(gameObject);
        }
    }
}
