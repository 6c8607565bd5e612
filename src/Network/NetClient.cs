/*
 * Length-prefixed protobuf messaging over TCP. NetUtil builds and splits the packets. NetClient
 * connects asynchronously, and its Update, called once per frame, first reports the connect
 * result; on later calls it reads the bytes available, cuts complete packets out of its buffer and
 * calls the handler registered for each id. NetManager and NetReqGWLoginManager are the two shared
 * links, and the second also keeps its address and heartbeat times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace GNetwork
{
    public static class NetUtil
    {
        /// <summary>Splits [int32 big-endian id][body].</summary>
        public static void ParseHeader(byte[] data, out int id, out byte[] body)
        {
            // Takes the id from the first four bytes, so data must be at least 4 bytes long.
            id = ReadInt(data, 0);
            body = new byte[data.Length - 4];
            Array.Copy(data, 4, body, 0, body.Length);
        }

        /// <summary>A TCP packet: [int32 big-endian length of the rest][int32 big-endian id][protobuf body].</summary>
        public static byte[] Pack(int id, object msg)
        {
            MemoryStream stream = new MemoryStream();
            // Reserves the 8 header bytes and serialises after them, so the body is written only
            // once; an empty message gives 8 bytes with a length of 4.
            stream.Write(new byte[8], 0, 8);
            if (msg != null)
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(stream, msg);
            }
            byte[] data = stream.ToArray();
            // The length counts the id and the body but not itself: a 10-byte body gives 18 bytes
            // in all and a length of 14.
            WriteInt(data, 0, data.Length - 4);
            WriteInt(data, 4, id);
            return data;
        }

        public static int ReadInt(byte[] data, int offset)
        {
            // Big-endian: the bytes 00 00 01 02 give 258, and a first byte of 0x80 or more gives a
            // negative int.
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        public static int GetAverage(List<int> list)
        {
            if (list.Count == 0)
            {
                return 0;
            }
            // Summed in a long so that many large values cannot overflow; the division truncates,
            // so [1, 2] averages to 1.
            long sum = 0;
            foreach (int v in list)
            {
                sum += v;
            }
            return (int)(sum / list.Count);
        }
    }

    /// <summary>One TCP link, single-threaded as in Unity: results and packets are handed on from Update.</summary>
    public class NetClient
    {
        Socket socket;
        Task connecting;
        Action<bool> onConnected;
        Action onClose;
        List<byte> received = new List<byte>();
        Dictionary<int, Action<byte[]>> handlers = new Dictionary<int, Action<byte[]>>();

        /// <summary>
        /// True only after a connect has finished successfully, since a failed connect drops the
        /// socket, and it stays true until Disconnect.
        /// </summary>
        public bool IsConnected { get { return socket != null && connecting == null; } }

        public void Connect(string ip, int port, Action<bool> callback)
        {
            // Drops any existing link first without calling the close listener, and the callback
            // of a pending connect is discarded with it.
            Disconnect(false);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Not awaited: Update picks up the result, so the callback runs on whichever thread
            // calls Update.
            connecting = socket.ConnectAsync(ip, port);
            onConnected = callback;
        }

        public void RegHandler<T>(int id, Action<T> handler)
        {
            // The body is deserialised only when a packet with this id arrives; registering the
            // same id again replaces the handler.
            handlers[id] = body => handler(ProtoBuf.Serializer.Deserialize<T>(new MemoryStream(body)));
        }

        public void ListenClose(Action listener)
        {
            onClose = listener;
        }

        public void Send(int id, object msg)
        {
            if (!IsConnected)
            {
                Debuger.Log("Send " + id + ": not connected");
                return;
            }
            try
            {
                socket.Send(NetUtil.Pack(id, msg));
            }
            catch (SocketException e)
            {
                Debuger.Log("Send " + id + ": " + e.Message);
            }
        }

        public void Update()
        {
            if (connecting != null)
            {
                // Nothing is read until the connect has finished.
                if (!connecting.IsCompleted)
                {
                    return;
                }
                // A faulted or cancelled task counts as failure; the socket is closed and cleared
                // before the callback runs, so IsConnected is already false inside it.
                bool ok = connecting.Status == TaskStatus.RanToCompletion;
                connecting = null;
                if (!ok)
                {
                    socket.Close();
                    socket = null;
                }
                // The callback is taken out of the field before it is called, so a Connect made
                // from inside it can store a new callback without having it cleared.
                Action<bool> callback = onConnected;
                onConnected = null;
                callback(ok);
                // Returns even on success, so the first data is read on the next Update.
                return;
            }
            // Remembers the socket this pass started with: a handler that disconnects or
            // reconnects changes socket, and the checks against current then stop handling the old
            // buffer and skip the close.
            Socket current = socket;
            if (current == null)
            {
                return;
            }
            bool closed = false;
            try
            {
                while (current.Available > 0)
                {
                    // Reads in chunks sized to what is available and appends only the n bytes
                    // actually received.
                    byte[] buffer = new byte[current.Available];
                    int n = current.Receive(buffer);
                    received.AddRange(new ArraySegment<byte>(buffer, 0, n));
                }
                // A socket that is readable but has nothing to read means the peer has closed the
                // connection.
                closed = current.Poll(0, SelectMode.SelectRead) && current.Available == 0;
            }
            catch (SocketException)
            {
                closed = true;
            }
            while (received.Count >= 4 && socket == current)
            {
                // A packet needs 4 + length bytes: with a header saying 14 and only 10 bytes after
                // it, 14 is less than 18, so the loop stops and waits for more data.
                int length = NetUtil.ReadInt(received.GetRange(0, 4).ToArray(), 0);
                if (received.Count < 4 + length)
                {
                    break;
                }
                byte[] packet = received.GetRange(4, length).ToArray();
                // Removed before the handler runs, so if the handler throws, this packet is not
                // handled again.
                received.RemoveRange(0, 4 + length);
                int id;
                byte[] body;
                NetUtil.ParseHeader(packet, out id, out body);
                Action<byte[]> handler;
                if (handlers.TryGetValue(id, out handler))
                {
                    handler(body);
                }
                else
                {
                    Debuger.Log("No handler for message " + id);
                }
            }
            // Packets that arrived before the close are handled first; Disconnect(true) then calls
            // the close listener.
            if (closed && socket == current)
            {
                Disconnect(true);
            }
        }

        public void Disconnect(bool notify)
        {
            // Does nothing without a socket, so a second call, or a call before any Connect,
            // neither closes anything nor notifies.
            if (socket == null)
            {
                return;
            }
            socket.Close();
            socket = null;
            connecting = null;
            onConnected = null;
            received.Clear();
            if (notify && onClose != null)
            {
                onClose();
            }
        }
    }

    /// <summary>The match server link.</summary>
    public class NetManager : NetClient
    {
        /// <summary>
        /// Created when the type is initialised; NetManager does not derive from
        /// Singleton&lt;T&gt;.
        /// </summary>
        public static NetManager Instance = new NetManager();
    }

    public enum GWLoginState { CONNECT_NONE, CONNECT_OK, LOGIN_OK }

    /// <summary>The gateway link, kept alive by heartbeats.</summary>
    public class NetReqGWLoginManager : NetClient
    {
        public static NetReqGWLoginManager Instance = new NetReqGWLoginManager();
        /// <summary>
        /// Static, so SetGWState on any instance changes the one shared state.
        /// </summary>
        public static GWLoginState CurrentGWState;
        public const float HeartPackTime = 5;

        string ip;
        int port;
        public float ReviceHeartTime;
        public float SendHeartTime;

        public void SetGWState(GWLoginState state)
        {
            CurrentGWState = state;
        }

        public void SetIp(string ip)
        {
            this.ip = ip;
        }

        public void SetPort(int port)
        {
            this.port = port;
        }

        public void Connect(Action<bool> callback)
        {
            // Uses the address given to SetIp and SetPort, so those must be called first.
            Connect(ip, port, callback);
        }

        public void SetSendHeartTime()
        {
            // Stores now plus 5 seconds of unscaled time: at 100.0 s it becomes 105.0.
            SendHeartTime = Time.realtimeSinceStartup + HeartPackTime;
        }
    }
}
