using UnityEngine;

/// <summary>
/// A hole of the dial: the digit "0" to "9" it types, or "R" for the hole that erases.
/// </summary>
public class Touche : MonoBehaviour
{
    public string number;
}
