/*
 * Carries one tracker reading to listeners: the running total since local midnight and its
 * tracking type, both set at construction and read-only after.
 */
using System;

public class TrackerEventArgs : EventArgs {

    int         _TotalStepsForToday;
    TrackingTypeEnum _TrackingType;
    /// <param name="trackedDataArg"> Total steps since Midnight local time to now</param>
    public TrackerEventArgs(int trackedDataArg, TrackingTypeEnum typeArg) {
        _TotalStepsForToday = trackedDataArg;
        _TrackingType = typeArg;
    }

    public int TotalStepsForToday {
        get {
            return _TotalStepsForToday;
        }
    }

    public TrackingTypeEnum Type {
        get {
            return _TrackingType;
        }
    }
}
