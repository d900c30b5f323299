namespace Rebellion
{
    /// <summary>
    /// Wave function of a HarmonicMove.
    /// </summary>
    public enum WaveType
    {
        Sin = 0,
        Cos = 1
    }
}
