/*
 * Shows a respawn countdown with a randomly chosen death quote each time the object is enabled.
 * Update subtracts frame time from a one-second timer and, each time it runs out, lowers the
 * whole-second count and refreshes the text. With countdownFrom = 15 the text reads 15 at enable,
 * 14 after one second, and after fifteen seconds switches to "Respawning..." and stops counting.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RespawnCountdown : MonoBehaviour
{
    public float countdownFrom = 15f;
    public TextMeshProUGUI quoteText;
    public TextMeshProUGUI countdownText;

    public string[] deathQuotes;


    private float timer;
    private float secondsRemaining;
    private bool isCountingDown;

    void OnEnable()
    {
        StartCountdown();
    }

    void Update()
    {
        if (!isCountingDown)
            return;

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            secondsRemaining--;
            timer = 1f;

            // When the count reaches 0 the number is not shown; the final message replaces it and
            // counting stops.
            if (secondsRemaining > 0f)
            {
                UpdateText();
            }
            else
            {
                countdownText.text = $"Respawning...";
                isCountingDown = false;
            }
        }
    }

    void StartCountdown()
    {
        secondsRemaining = countdownFrom;
        timer = 1f;
        isCountingDown = true;

        var quoteIndex = UnityEngine.Random.Range(0, deathQuotes.Length);
        this.quoteText.text = deathQuotes[quoteIndex];

        UpdateText();
    }

    void UpdateText()
    {
        countdownText.text = $"You will respawn in {secondsRemaining} seconds";
    }
}
