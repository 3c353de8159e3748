/*
 * Destroys the first object found with the given name, right away instead of at the end of the
 * frame.
 */
using UnityEngine;

public class deleteObjectInScene : MonoBehaviour
{
    public void DeleteSceneObject(string name)
    {
        DestroyImmediate(GameObject.Find(name));
    }
}
