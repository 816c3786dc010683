using System;

/// <summary>
/// Kinds of data a tracker can report; one bit each, so capabilities combine with |.
/// </summary>
[Flags]
public enum TrackingTypeEnum
{
	step = 1,
	calorie = 2,
	sleep = 4,
	reading = 8,
	photo = 16
}
