using UnityEngine;
using Ralmero;

/// <summary>
/// Unknown is -1 and the protocol errors run from -100 down to -106, so every code is negative.
/// </summary>
public enum RPCErrorCodes
    {
      Unknown = -1,
      MalformedMessage = -100,  // Received a malformed message from client. It could not be parsed correctly.
      SessionNotFound = -101,   // Session for given session ID was not found.
      SessionTerminated = -102, // Specified session was terminated.
      ProtocolMismatch = -103,  // Client and server do not speak the same protocol.
      UnexpectedMessage = -104, // Server received a message that it did not expect, or that was out of order.
      AuthenticationFailed = -105,  // Could not authenticate user, invalid token or token expired.
      NotReady = -106,// Server is not yet ready, try again later.
    }
