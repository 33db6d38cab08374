/*
 * A serializable pairing of a name with an array of sprites.
 */
using UnityEngine;
using System;

[Serializable]
public struct DigitSpriteSet {
    public string name;
    public Sprite[] sprites;
}
