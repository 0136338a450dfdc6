using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One caller: its number, its dialogue in each language, and what reading it does to the game.
/// </summary>
public class Number : ScriptableObject
{
    public string number = string.Empty;
    public NumberType numerType;
    public bool plot;
    public bool pickRandom;
    public bool spiritException;

    [Header("Dialogue")]
    public List<line> EnLines = new List<line>();
    public List<line> FrLines = new List<line>();
    public List<line> repeatLine = new List<line>();

    [Header("Triggers")]
    public bool spiritStart;
    public bool spiritNumber;
    public bool plotTrigger;
    public bool cutCall;
    public bool harshCut;

    [System.NonSerialized] public bool listened;

    /// <summary>
    /// The asset keeps its fields from one play to the next, so the run-time state is reset here.
    /// </summary>
    public void Setup()
    {
        listened = false;
    }
}
