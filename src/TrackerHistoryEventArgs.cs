using System;
using System.Collections.Generic;

/// <summary>
/// Passes a batch of untyped history records and their tracking type to listeners, holding the
/// caller's list by reference rather than a copy.
/// </summary>
public class TrackerHistoryEventArgs : EventArgs {
    List<object> trackedData;
    TrackingTypeEnum type;
    public TrackerHistoryEventArgs(List<object> trackedDataArg, TrackingTypeEnum typeArg) {
        trackedData = trackedDataArg;
        type = typeArg;
    }
    public List<object> TrackedData {
        get {
            return trackedData;
        }
    }
    public TrackingTypeEnum Type {
        get {
            return type;
        }
    }
}
