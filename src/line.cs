/// <summary>
/// Serializable value pairing a text string with an integer time, copied on assignment as a struct.
/// </summary>
[System.Serializable]
public struct line
{
    public string text;
    public int time;
}
