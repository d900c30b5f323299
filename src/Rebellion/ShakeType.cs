namespace Rebellion
{
    /// <summary>
    /// How a ShakeMove or SwingMove bullet weaves about its path; CameraController.ShakeType is the
    /// camera's own.
    /// </summary>
    public enum ShakeType
    {
        Longitudinal = 0,
        Rotation = 1
    }
}
