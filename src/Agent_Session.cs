/*
 * Plain serializable records that hold the state of one saved server session: connection settings,
 * persistent data entries, named flags and integer variables, and banned and past clients.
 * SessionInfo gathers them as arrays. Fields marked NonSerialized are left out when an instance is
 * serialized, so they keep only in-memory state.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SessionInfo
{
    public NetBenchServerInfo serverInfo;
    public NetBenchPersistentData[] pduInfo;
    public SavedServerFlag[] flags;
    public SavedServerVariable[] vars;
    public ClientRecord[] banned;
    public ClientRecord[] historic;
}

[Serializable]
public struct SavedServerFlag
{
    public string name;
    public bool value;

    public SavedServerFlag(string n, bool val)
    {
        name = n;
        value = val;
    }
}

[Serializable]
public struct SavedServerVariable
{
    public string name;
    public int value;

    public SavedServerVariable(string n, int val)
    {
        name = n;
        value = val;
    }
}

[Serializable]
public class ClientRecord
{
    public string ip;
    public string hsh;
    public string name;
    public int quota;
}

[Serializable]
public class NetBenchPersistentData
{
    /// <summary>
    /// Life and owner start at -1 unless assigned.
    /// </summary>
    public float life = -1;
    public int owner = -1;
    public int id;
    public int destinedId;

    public byte[] data0;
    public byte[] data1;
    public byte[] data2;

    /// <summary>
    /// The collection is not serialized, but hasCollection is, so the flag can outlast the
    /// collection it refers to.
    /// </summary>
    [NonSerialized]
    public NetBench.PDUCollection collection;
    public bool hasCollection;
    public bool localToShard = false;
    public int shardChannel;
    public string creatorID;

    [NonSerialized]
    public int lockedToID;

    [NonSerialized]
    public uint buildProgress;
    [NonSerialized]
    public bool beingBuilt;

    [NonSerialized]
    internal bool streamStop;

    [NonSerialized]
    internal bool garbage;

    /// <summary>
    /// Created with each instance and not serialized; it maps an int key to an array of pending
    /// entries.
    /// </summary>
    [NonSerialized]
    public Dictionary<int, NetBench.PendingIndexedByte[]> pendingStreams = new Dictionary<int, NetBench.PendingIndexedByte[]>();
}

[Serializable]
public class NetBenchServerInfo
{
    public string ip;
    public int port;
    public string sessionName;
    public string password;
    public string adminPassword;
}

[Serializable]
public struct DoubleUint
{
    public uint a;
    public uint b;

    /// <summary>
    /// Packs two unsigned ints into one serializable value.
    /// </summary>
    public DoubleUint(uint ua, uint ub)
    {
        a = ua;
        b = ub;
    }
}
