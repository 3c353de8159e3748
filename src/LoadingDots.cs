/*
 * Animates a Text through one, two and three dots, holding each for timeBetweenDots seconds, then
 * starts over for as long as the object stays enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingDots : MonoBehaviour
{
    private Text text;
    [SerializeField] private float timeBetweenDots = 0.5f;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private IEnumerator co;

    void OnEnable()
    {
        co = IncrementDots();
        StartCoroutine(co);
    }

    void OnDisable()
    {
        StopCoroutine(co);
    }

    private IEnumerator IncrementDots()
    {
        text.text = ".";
        yield return new WaitForSeconds(timeBetweenDots);
        text.text = "..";
        yield return new WaitForSeconds(timeBetweenDots);
        text.text = "...";
        yield return new WaitForSeconds(timeBetweenDots);

        // The cycle restarts itself as a new coroutine and co is updated to it, so OnDisable stops
        // the one that is running now.
        co = IncrementDots();
        StartCoroutine(co);
        yield return null;
    }
}
