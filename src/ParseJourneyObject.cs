using Parse;

/// <summary>
/// A monster's journey on Parse; JourneyModel reads and writes its keys directly.
/// </summary>
[ParseClassName("Journey")]
public class ParseJourneyObject : ParseObject
{
}
