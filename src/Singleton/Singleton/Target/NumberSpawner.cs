/*
 * Shows an integer as a row of digit sprites from a named sprite set, centred on a position,
 * rising each frame and destroyed after lifetime seconds. The TargetRpc overload lets the server
 * show it on one client's screen only.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;

public class NumberSpawner : NetworkBehaviour
{
    public DigitSpriteSet[] digitSpriteSets;
    public float digitSpacing = 0.25f;
    public float riseSpeed = 1f;
    public float lifetime = 1f;

    public void SpawnNumber(string setName, int number, Vector3 position)
    {
        DigitSpriteSet digitSpriteSet = Array.Find(digitSpriteSets, set => set.name == setName);
        if (digitSpriteSet.sprites == null)
        {
            Debug.LogError($"Digit sprite set {setName} not found.");
            return;
        }

        string digits = number.ToString();
        GameObject numberObject = new GameObject($"{setName} {digits}");
        numberObject.transform.position = position;
        for (int i = 0; i < digits.Length; i++)
        {
            GameObject digit = new GameObject(digits[i].ToString());
            digit.transform.SetParent(numberObject.transform, false);
            // Offsets are centred on the parent: for "123" the middle index is 1, giving -0.25, 0
            // and 0.25 with the default spacing; for "12" they are -0.125 and 0.125.
            digit.transform.localPosition = new Vector3((i - (digits.Length - 1) / 2f) * digitSpacing, 0, 0);
            // The sprite index is the digit's value, so each set's sprites must be ordered 0 to 9.
            digit.AddComponent<SpriteRenderer>().sprite = digitSpriteSet.sprites[digits[i] - '0'];
        }

        StartCoroutine(Rise(numberObject));
        Destroy(numberObject, lifetime);
    }

    [TargetRpc]
    public void SpawnNumber(NetworkConnection target, string setName, int number, Vector3 position)
    {
        SpawnNumber(setName, number, position);
    }

    private IEnumerator Rise(GameObject numberObject)
    {
        // The loop ends once Destroy has removed the object, because Unity's null comparison is
        // true for a destroyed object.
        while (numberObject != null)
        {
            numberObject.transform.position += Vector3.up * riseSpeed * Time.deltaTime;
            yield return null;
        }
    }
}
