/// <summary>
/// Enumerations for control modes, languages, and called-versus-received number kinds.
/// </summary>
public enum ControlMode { Idle, Rotate, Type };

public enum Language { Null, English, French };

public enum NumberType
{
    Called,
    Received
}
