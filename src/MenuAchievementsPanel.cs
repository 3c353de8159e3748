/*
 * Declares a component whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuAchievementsPanel : MonoBehaviour {

    void Start() {
    }

    void Update() {
    }
}
