namespace WeltaVex.Contractor.OTRConfig
{
    /// <summary>
    /// harsh driving event
    /// </summary>
    public enum HarshDrivingEvents
    {
        /// <summary>
        /// none
        /// </summary>
        None = 0,
        /// <summary>
        /// Stored numeric codes; keep values unchanged.
        /// </summary>
        HardAccelerationEvent = 1,
        HardBrakeEvent = 2,
        HardTurnEvent = 3
    }

    /// <summary>
    /// speeding behavior
    /// </summary>
    public enum SpeedingBehaviors
    {
        /// <summary>
        /// none
        /// </summary>
        None = 0,
        /// <summary>
        /// Stored numeric codes; keep the values.
        /// </summary>
        MinorSpeeding = 1,
        SevereSpeeding = 2
    }
}
