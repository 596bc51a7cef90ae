/// <summary>
/// Three camera modes; Normal is the zero default.
/// </summary>
public enum CamType { Normal, Ortho, POV };
