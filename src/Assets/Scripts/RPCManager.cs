/*
 * Keeps one TCP connection to the game server and runs a handshake over it, exchanging
 * Diffie-Hellman style public values and answering a server challenge; it then signs each outgoing
 * message and checks each incoming one with HMAC-SHA1. Connect starts the _connect coroutine, and
 * once the server sends SessionReady, _messageloop takes over. In each frame that loop reads at
 * most one incoming message when data is available and sends at most one message from the queue
 * that SendRPCMessage fills under a lock. The fields conn, netstream and sessionKey are shared by
 * all these methods. While sessionKey is null, messages travel unsigned. Clearing conn or
 * netstream ends the loop, which then raises RPCDisconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using Twitchy;
using UnityEngine;
using Google.Protobuf;
using Com.Dorvivo.Minilegend;
using ScottGarland;
using System.Text;
using System.IO;

[Serializable]
public class RPCMessageEventArgs : EventArgs
{
    public RPCMsg message;

    public RPCMessageEventArgs(RPCMsg msg)
    {
        message = msg;
    }
}

[Serializable]
public class RPCErrorEventArgs : EventArgs
{
    /// <summary>
    /// The constructors set only some fields, so code stays 0 and exception stays null unless the
    /// matching constructor was used.
    /// </summary>
    public int code;
    public string message;
    public Exception exception;

    public RPCErrorEventArgs(string msg)
    {
        message = msg;
    }

    public RPCErrorEventArgs(string msg, int c)
    {
        message = msg;
        code = c;
    }

    public RPCErrorEventArgs(string msg, Exception e)
    {
        message = msg;
        exception = e;
    }
}

public class RPCManager : TwitchySingleton<RPCManager>
{

    public static event EventHandler RPCConnected;
    public static event EventHandler RPCDisconnected;
    public static event EventHandler<RPCErrorEventArgs> RPCConnectionError;
    public static event EventHandler<RPCMessageEventArgs> RPCMessageReceived;

    /// <summary>
    /// dh_p and dh_g come from the server handshake, and dh_pubkey is g^privkey mod p, which is
    /// sent back to the server.
    /// </summary>
    private BigInteger dh_p, dh_pubkey;
    private BigInteger dh_g = (ScottGarland.BigInteger)0;
    private BigInteger dh_privkey = (ScottGarland.BigInteger)0;
    private BigInteger sessionKey;
    /// <summary>
    /// Cached UTF-8 bytes of sessionKey's hex string, used as the HMAC key; Disconnect clears it
    /// together with sessionKey.
    /// </summary>
    private byte[] sessionKeyBytes;

    private TcpClient conn;
    private NetworkStream netstream;

    [SerializeField]
    private int port = 4198;

    private readonly object msgqueue_lock = new object();
    private Queue<RPCMsg> msgqueue = new Queue<RPCMsg>();

    /// <summary>
    /// Sent to the server as HandshakeAck.Version.
    /// </summary>
    private static uint ProtocolVersion = 1;

    protected void Awake()
    {
        EstablishTwitchySingleton(this);
    }

    // Use this for initialization
    void Start () {
        byte[] privkey_bytes = new byte[32];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(privkey_bytes);
        }
        // Clears the high bit of the first byte and sets the low bit of the last byte of the 32
        // random bytes before they become the private exponent.
        privkey_bytes[0] &= 0x7F;
        privkey_bytes[privkey_bytes.Length - 1] |= 1;
        this.dh_privkey = new BigInteger(privkey_bytes);
	}

    void OnDestroy()
    {
        Disconnect();
    }

    protected static string GetServerURL()
    {
        Uri uri = new Uri(ServerCommManager.GetServerURL());
        return uri.Host;
    }

    public static void Connect()
    {
        // This does nothing once a stream exists, which includes the time while a handshake is
        // still running.
        if (!IsConnected())
            instance.StartCoroutine(instance._connect());
    }

    public static void Disconnect()
    {
        // Clearing conn and netstream here also makes a running _messageloop leave its loop and
        // raise RPCDisconnected.
        if (IsConnected())
        {
            instance.conn.Close();
            instance.sessionKey = null;
            instance.sessionKeyBytes = null;
            instance.conn = null;
            instance.netstream = null;
        }
    }

    public static void SendRPCMessage(RPCMsg msg)
    {
        // IsConnected is true as soon as the stream exists, so messages can be queued before
        // SessionReady; only _messageloop sends them.
        if (IsConnected())
        {
            lock (instance.msgqueue_lock)
            {
                instance.msgqueue.Enqueue(msg);
            }
        }
        else
        {
            throw new IOException("Not Connected.");
        }
    }

    public static bool IsConnected()
    {
        return instance.conn != null && instance.netstream != null;
    }

    /// <summary>
    /// All of this runs in the coroutine's first step, so the TCP connect and both handshake reads
    /// complete synchronously on the frame that started it.
    /// </summary>
    private IEnumerator _connect()
    {
        try
        {
            Debug.Log("Connecting to " + RPCManager.GetServerURL() + " : " + this.port.ToString());
            this.conn = new TcpClient(RPCManager.GetServerURL(), this.port);
            this.netstream = this.conn.GetStream();

            RPCMsg msg = new RPCMsg();
            msg.SessionStart = new SessionStart();
            // The session string is the server session secret, a colon, then a random int.
            msg.SessionStart.Session = ServerCommManager.GetSessionSecret() + ":" + UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            // sessionKey is still null at this point, so SessionStart goes out unsigned and
            // _waitRPC accepts the unsigned Handshake reply.
            _sendRPC(msg);

            Handshake serverHandshake = _waitRPC().Handshake;

            // Each failure path calls Disconnect before raising an error event and then a
            // disconnect event.
            if (serverHandshake == null || serverHandshake.P == null || serverHandshake.G == null)
            {
                Disconnect();
                OnRPCConnectionError(new RPCErrorEventArgs("Error while connecting"));
                OnRPCDisconnected(new EventArgs());
                yield break;
            }
        
            this.dh_p = new BigInteger(serverHandshake.P.ToByteArray());
            this.dh_g = new BigInteger(serverHandshake.G.ToByteArray());

            this.dh_pubkey = BigInteger.ModPow(this.dh_g, this.dh_privkey, this.dh_p);

            // Server's public value; combined with the private exponent below, it gives the shared
            // session key.
            BigInteger remote_k = new BigInteger(serverHandshake.K.ToByteArray());

            byte[] challenge = Convert.FromBase64String(serverHandshake.Challenge);
            // The base64 challenge is decoded to bytes, read as UTF-8 text, and Sentinel.Challenge
            // computes the response from it.
            string response = Sentinel.Challenge(System.Text.Encoding.UTF8.GetString(challenge));
            
            // Send HandshakeAck
            HandshakeAck handshakeAck = new HandshakeAck();
            handshakeAck.Flags = 0;
            // Example: a hex string "abc" is padded to "0abc" and sent as bytes 0x0A 0xBC.
            handshakeAck.K = ByteString.CopyFrom(RPCManager.StringToByteArray(this.dh_pubkey.ToHexString()));
            handshakeAck.Response = response;
            handshakeAck.Version = ProtocolVersion;

            RPCMsg ackMsg = new RPCMsg();
            ackMsg.HandshakeAck = handshakeAck;
            // This is still sent before sessionKey is set, so the ack is unsigned too.
            _sendRPC(ackMsg);

            // Receice final key exchange
            this.sessionKey = BigInteger.ModPow(remote_k, this.dh_privkey, this.dh_p);

            RPCMsg ready = _waitRPC();
            // Because sessionKey is now set, SessionReady must arrive signed with it; an unsigned
            // or badly signed reply makes _waitRPC throw and leads to the catch path.
            if (ready.MsgCase == RPCMsg.MsgOneofCase.SessionReady)
            {
                OnRPCConnected(new EventArgs());
                this.StartCoroutine(this._messageloop());
            }
            else
            {
                Disconnect();
                OnRPCConnectionError(new RPCErrorEventArgs("Error while connecting"));
                OnRPCDisconnected(new EventArgs());
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Disconnect();
            OnRPCConnectionError(new RPCErrorEventArgs("Error while connecting", e));
            OnRPCDisconnected(new EventArgs());
        }

        yield return null;
    }

    private IEnumerator _messageloop()
    {
        // Each pass ends with yield return null, so the loop does one receive and one send per
        // frame.
        while (this.conn != null && this.netstream != null)
        {
            try
            {
                if (this.netstream.DataAvailable)
                {
                    // If a single message fails to read or verify, the error is only logged and
                    // the loop goes on.
                    try
                    {
                        RPCMsg msg = this._waitRPC();
                        this.OnRPCMessageReceived(new RPCMessageEventArgs(msg));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                lock (this.msgqueue_lock)
                {
                    if (this.msgqueue.Count > 0)
                    {
                        RPCMsg msg = this.msgqueue.Dequeue();
                        Debug.Log("[RPC] Sending " + msg.MsgCase.ToString());
                        this._sendRPC(msg);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (this.conn != null) this.conn.Close();
                if (this.netstream != null) this.netstream.Dispose();
                this.conn = null;
                this.netstream = null;
            }
            yield return null;
        }

        OnRPCDisconnected(new EventArgs());
        yield return null;
    }

    private void _sendRPC(RPCMsg msg)
    {
        if (this.conn != null && this.netstream != null)
        {
            SignedRPC sRPC = new SignedRPC();
            ByteString data_bytes = msg.ToByteString();
            sRPC.Data = data_bytes;
            // The 4 nonce bytes are in BitConverter's machine byte order. They are appended to the
            // serialized data before hashing and sent in the clear next to the signature.
            if (this.sessionKey != null)
            {
                if (this.sessionKeyBytes == null) this.sessionKeyBytes = System.Text.Encoding.UTF8.GetBytes(sessionKey.ToHexString());
                HMAC hmac = new HMACSHA1(this.sessionKeyBytes);

                uint nonce = (uint)UnityEngine.Random.Range(1.0f, (float)uint.MaxValue);
                byte[] nonce_bytes = BitConverter.GetBytes(nonce);
                hmac.Initialize();
                byte[] result = hmac.ComputeHash(data_bytes.ToByteArray().Concat(nonce_bytes).ToArray());

                sRPC.Nonce = ByteString.CopyFrom(nonce_bytes);
                sRPC.Sig = ByteString.CopyFrom(result);

            }
            // Writes a length prefix before the message so the receiver can parse it with
            // ParseDelimitedFrom.
            sRPC.WriteDelimitedTo(this.netstream);
            this.netstream.Flush();
        }
        else
        {
            throw new System.IO.IOException("Not Connected.");
        }
    }

    private RPCMsg _waitRPC()
    {
        if (this.conn != null && this.netstream != null)
        {
            // Reads one length-prefixed message from the stream and waits until all of it has
            // arrived.
            SignedRPC sRPC = SignedRPC.Parser.ParseDelimitedFrom(this.netstream);
            // A signed message needs a session key; an unsigned one is accepted only while no key
            // exists, which means during the handshake.
            if (sRPC.Sig != null && sRPC.Sig.Length > 0)
            {
                if (this.sessionKey == null)
                {
                    throw new Exception("Session Key not established. Cannot verify message.");
                }

                if (this.sessionKeyBytes == null) this.sessionKeyBytes = System.Text.Encoding.UTF8.GetBytes(sessionKey.ToHexString()); ;
                HMAC hmac = new HMACSHA1(this.sessionKeyBytes);

                byte[] nonce_bytes = sRPC.Nonce.ToByteArray();
                hmac.Initialize();
                // The HMAC is computed over the data followed by the nonce, matching the layout
                // _sendRPC uses, and is compared byte by byte with the received signature.
                byte[] result = hmac.ComputeHash(sRPC.Data.ToByteArray().Concat(nonce_bytes).ToArray());

                byte[] recv_hmac = sRPC.Sig.ToByteArray();
                bool valid = result.SequenceEqual(recv_hmac);
                if (valid)
                {
                    return RPCMsg.Parser.ParseFrom(sRPC.Data);
                }
                throw new System.ArgumentException("RPC message failed authentication");
            }
            else
            {
                if (this.sessionKey == null)
                {
                    return RPCMsg.Parser.ParseFrom(sRPC.Data);
                }
                else
                {
                    throw new System.ArgumentException("RPC message is not signed.");
                }
            }

        }
        else
        {
            throw new System.IO.IOException("Not connected.");
        }
    }

    protected virtual void OnRPCConnected(EventArgs e)
    {
        if (RPCConnected != null)
        {
            RPCConnected(this, e);
        }
    }

    protected virtual void OnRPCDisconnected(EventArgs e)
    {
        if (RPCDisconnected != null)
        {
            RPCDisconnected(this, e);
        }
    }

    protected virtual void OnRPCConnectionError(RPCErrorEventArgs e)
    {
        if (RPCConnectionError != null)
        {
            RPCConnectionError(this, e);
        }
    }

    protected virtual void OnRPCMessageReceived(RPCMessageEventArgs e)
    {
        if (RPCMessageReceived != null)
        {
            RPCMessageReceived(this, e);
        }
    }

    /// <summary>
    /// Turns a hex string into bytes, two digits per byte, padding an odd length with a leading
    /// zero.
    /// </summary>
    private static byte[] StringToByteArray(string hex)
    {
        if (hex.Length % 2 == 1) hex = '0' + hex;

        int NumberChars = hex.Length;
        byte[] bytes = new byte[NumberChars / 2];
        for (int i = 0; i < NumberChars; i += 2)
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return bytes;
    }
}
