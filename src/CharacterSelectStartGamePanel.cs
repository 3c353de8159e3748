/*
 * Holds the countdown text and the sound event references that the room's start coroutine reads
 * and plays. Back hides the panel one frame after it is called, using a short coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;


public class CharacterSelectStartGamePanel : MonoBehaviour
{
    [Header("Countdown")]
    [SerializeField] public Text countdownText;

    [Header("Sound")]
    [EventRef] public string startCountdownSound = "";
    [EventRef] public string countdown2Sound = "";
    [EventRef] public string countdown1Sound = "";
    [EventRef] public string startGameSound = "";

    public void Back()
    {
        StartCoroutine(BackCo());
    }

    IEnumerator BackCo()
    {
        yield return null;
        gameObject.SetActive(false);
    }
}
