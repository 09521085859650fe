/// Enumeration used for retrieving controller data.
public enum ControllerButtons {
  /// <summary>
  /// Values are the indices used when reading controller data; keep them stable.
  /// </summary>
  LAS_BUTTON = 0,
  RAS_BUTTON = 1,
  BUTX = 2,
  BUTY = 3,
  BUTA = 4,
  BUTB = 5,
  UP = 6,
  DOWN = 7,
  LEFT = 8,
  RIGHT = 9,
  LEFTTOP = 10,
  RIGHTTOP = 11,
  PAUSE = 12,
}

/// Enumeration used for retrieving controller data.
public enum ControllerAnalogs {
  LEFTX = 0,
  LEFTY = 1,
  RIGHTX = 2,
  RIGHTY = 3,
  LEFTTRIGGER = 4,
  RIGHTTRIGGER = 5,
}

/// Controller connection states.
public enum GvrConnectionState {
  /// <summary>
  /// Error is negative, below every valid connection state.
  /// </summary>
  Error = -1,
  Disconnected = 0,
  Scanning = 1,
  Connecting = 2,
  Connected = 3,
}

/// Controller API status codes.
public enum GvrControllerApiStatus {
  Error = -1,
  Ok = 0,
  Unsupported = 1,
  NotAuthorized = 2,
  Unavailable = 3,
  ApiServiceObsolete = 4,
  ApiClientObsolete = 5,
  ApiMalfunction = 6,
}
