namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// Operator operations of the RF device ("Rf.EnableRf" "true"/"false", "Rf.Power" W,
    /// "Rf.MatchMode" "0"/"1", "Rf.MatchPositionC1"/"C2" 0 to 100).
    /// </summary>
    public enum AITRfOperation
    {
        EnableRf,
        Power,
        MatchMode,
        MatchPositionC1,
        MatchPositionC2,
    }
}
