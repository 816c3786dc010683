using System;

/// <summary>
/// Carries a failed tracker call's numeric code and message to listeners, both set once in the
/// constructor and read-only.
/// </summary>
public class TrackerFailureArgs : EventArgs {

    int		_ErrorCode;
    string	_ErrorMessage;
    public TrackerFailureArgs(int errorCode, string errorMessage) {
        _ErrorCode = errorCode;
        _ErrorMessage = errorMessage;
    }

    public int ErrorCode {
        get {
            return _ErrorCode;
        }
    }

    public string ErrorMessage {
        get {
            return _ErrorMessage;
        }
    }
}
