/*
 * Holds the serializable records behind a custom map: area assets (op points and objectives), mech
 * spawners and area settings. At runtime each record is paired with a non-serialized
 * NetBenchPersistentData (pdu) that carries its id, shard channel and owner. Records reach other
 * clients through NetBench reliable packets: a new op point goes out as an AllocationRequest,
 * edits go out as a PersistentDataPatch, and ownership moves with Donate, Claim or Release
 * messages. The ManageAvailable methods claim records on the local shard that have no owner, or
 * whose owner is not in the client table. ReDeploy then finds or spawns the scene unit for a
 * record and sets its control mode to match the owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class NetworkedZNodeState
{
	public float life;
	public string nodeName;
	public int shard;
	/// <summary>
	/// Kept out of serialization, so the pdu link has to be set again after a record is
	/// deserialized.
	/// </summary>
	[NonSerialized]
	public NetBenchPersistentData pdu;
}

[Serializable]
public class AreaAsset
{
	public enum AssetType
    {
		OpPoint = 0,
		Objective = 1,
	}
	public AssetType type;
	/// <summary>
	/// Only element 0 is read or written, through spawnLocation.
	/// </summary>
	public SerVector3[] positions;
	public float angle;
	
	/// <summary>
	/// Both accessors create a one-element array when positions is null, so a freshly built asset
	/// can be read or written without setup. A non-null empty array would still fail on index 0.
	/// </summary>
	public Vector3 spawnLocation
    {
        get
        {
			if (positions == null)
            {
				positions = new SerVector3[1];
            }
			Vector3 pos = positions[0];
			return new Vector3(pos.x, pos.y, pos.z);
		}
        set
        {
			if (positions == null)
            {
				positions = new SerVector3[1];
            }
			positions[0] = value;
		}
    }
	public int iff;
	public int iffOriginal;
	public float deployProgress = 1f;
	/// <summary>
	/// These generic slots are what actually gets serialized; contested, selectable and nameIndex
	/// below only read and write them.
	/// </summary>
	public bool custom1;
	public bool custom2;
	public int customInt1;
	[NonSerialized]
	public NetBenchPersistentData pdu;

	/// <summary>
	/// Returns the pdu owner, or -1 when no pdu is attached. Callers elsewhere in this document
	/// treat -1 as unowned.
	/// </summary>
	public int deployedBy
    {
        get
        {
			if (pdu != null)
            {
				return pdu.owner;
            }
			return -1;
		}
    }
	public bool contested
    {
		get
        {
			return custom1;
		}
		set
        {
			custom1 = value;
        }
    }
	public bool selectable
    {
		get
		{
			return custom2;
		}
		set
		{
			custom2 = value;
		}
	}
	public int nameIndex
	{
		get
		{
			return customInt1;
		}
		set
		{
			customInt1 = value;
		}
	}
	internal void TakeOverByID(int myClientID)
    {
		CustomAreaMechSpawner.TakeOverByID(pdu, myClientID);
    }
	/// <summary>
	/// Requires pdu to be set. The record is serialized twice: once into pdu.data0, so the local
	/// copy matches what is sent, and once into the patch payload. The payload is the 4-byte
	/// pdu.id, a 4-byte zero, then the serialized record.
	/// </summary>
	internal void ForceNetUpdate()
    {
		Main main = Main.reader;
		pdu.data0 = main.network.SerializeData(this).ToArray();
		List<byte[]> list = new List<byte[]>();
		list.Add(BitConverter.GetBytes(pdu.id));
		list.Add(BitConverter.GetBytes(0));
		list.Add(main.network.SerializeData(this).ToArray());
		byte[] array = MainUI.JoinArray(list);

		NetBenchPacket packet = new NetBenchPacket
		{
			msgType = NetBenchPacket.MessageType.PersistentDataPatch,
			data1 = array,
			from = main.network.myClientID,
			to = -2
		};
		main.network.SendReliableFile(packet, 1);
	}
	/// <summary>
	/// Visits only assets on the local shard channel, and every asset it visits must have a pdu. An
	/// asset is claimed when deployedBy is -1, or when it names a client id that is not a key of
	/// netBench.clients. For example, an owner of 7 with no entry 7 in the table triggers a
	/// takeover.
	/// </summary>
	internal static void ManageAvailableAssets()
    {
		Main main = Main.reader;
		NetWrapper netWrapper = main.netBenchWrapper;
		NetBench netBench = main.network;
		foreach (AreaAsset cams in netWrapper.customAreaAssets.Values)
		{
			if (cams.pdu.shardChannel == netBench.myShardChannel)
			{
				bool needsCalling = false;
				if (cams.deployedBy == -1)
				{
					needsCalling = true;
                }
                else
                {
					if (!netBench.clients.ContainsKey(cams.deployedBy))
                    {
						needsCalling = true;
                    }
                }
				if (needsCalling)
                {
					cams.TakeOverByID(netBench.myClientID);
                }
			}
		}
	}
	/// <summary>
	/// While loading, the shard comparison uses Main.worldIDUnsafe instead of the current shard
	/// channel. Records on any other shard are left alone.
	/// </summary>
	internal void ReDeploy(bool whileLoading = false)
	{
		Main main = Main.reader;
		NetBench netBench = main.network;
		OpPointNode foundUnit = null;
		int shard = netBench.myShardChannel;
		if (whileLoading)
        {
			shard = Main.worldIDUnsafe;
		}
		if (pdu.shardChannel == shard)
		{
			Vector3 position = spawnLocation;
			switch (type)
			{
				case AssetType.OpPoint:
					// Matches by reference: the node's localAsset.pdu must be this same pdu
					// object. Only nodes in the two NetAI modes are checked, and if several match,
					// the last one wins.
					foreach (OpPointNode node in main.opPointNodes)
					{
						switch (node.controlMode)
						{
							case UnitEntity.ControlMode.NetAILocal:
							case UnitEntity.ControlMode.NetAIRemote:
								if (pdu != null)
								{
									if (node.localAsset.pdu == pdu)
									{
										foundUnit = node;
                                    }
                                    
								}
								break;
						}
					}
					// When no node exists, a local unit is spawned if this client owns the asset
					// and a remote one for any other owner. An unowned asset (-1) spawns nothing.
					if (foundUnit == null)
					{
						if (deployedBy != -1)
						{
							if (deployedBy == netBench.myClientID)
							{
								OpPointNode.SpawnNetAILocal(position, this);
							}
							else
							{
								OpPointNode.SpawnNetAIRemote(position, this);
							}
						}
                    }
                    else
                    {
						// An existing node is rebound only when deployedBy is a key of
						// netBench.clients; otherwise it keeps its current asset and mode.
						NetBenchClient netBenchClient = null;
						if (netBench.clients.TryGetValue(deployedBy, out netBenchClient))
						{
							foundUnit.localAsset = this;
							if (deployedBy == netBench.myClientID)
							{
								foundUnit.controlMode = UnitEntity.ControlMode.NetAILocal;
							} else
                            {
								foundUnit.controlMode = UnitEntity.ControlMode.NetAIRemote;
							}
						}
					}
					break;
				// Objectives have no redeploy behaviour.
				case AssetType.Objective:
					break;
			}
		}
	}
	/// <summary>
	/// Builds the record locally and requests an allocation; nothing is added to customAreaAssets
	/// here. nameIndex counts the op points already on the target shard, so with three present the
	/// new one gets 3, which gives zero-based numbering.
	/// </summary>
	internal static void NetOpPointCreate(Vector3 position, float angle, int chosenTeam, bool contested, bool selectable, int shard = -1)
	{
		AreaAsset hotspotOrObjective = new AreaAsset();
		// -1 stands for the caller's current shard channel.
		if (shard == -1)
        {
			shard = Main.reader.network.myShardChannel;
		}
		hotspotOrObjective.iff = chosenTeam;
		hotspotOrObjective.iffOriginal = chosenTeam;
		hotspotOrObjective.spawnLocation = position;
		hotspotOrObjective.angle = angle;
		hotspotOrObjective.type = AreaAsset.AssetType.OpPoint;
		hotspotOrObjective.contested = contested;
		hotspotOrObjective.selectable = selectable;
		int nameIndex = 0;
		foreach (AreaAsset camsn in Main.reader.netBenchWrapper.customAreaAssets.Values)
		{
			if (camsn.pdu.shardChannel == shard)
			{
				if (camsn.type == AreaAsset.AssetType.OpPoint)
                {
					nameIndex++;
                }
			}
		}
		hotspotOrObjective.nameIndex = nameIndex;
		NetBenchPersistentData data = new NetBenchPersistentData();
		data.shardChannel = shard;
		data.data0 = Main.reader.network.SerializeData(hotspotOrObjective).ToArray();
		// The requesting client is named as the initial owner of the new entry.
		data.owner = Main.reader.network.myClientID;

		NetBenchPacket packet = new NetBenchPacket();
		packet.msgType = NetBenchPacket.MessageType.AllocationRequest;
		packet.data1 = Main.reader.network.SerializeData(data).ToArray();
		packet.from = Main.reader.network.myClientID;

		Main.reader.netBenchWrapper.netBench.SendReliableFile(packet, 1);
	}
	/// <summary>
	/// Works on a copied array, because removing from opPointNodes while enumerating it directly
	/// would invalidate the loop. This only removes local state; no packet is sent.
	/// </summary>
	internal void Destroy()
	{
		OpPointNode[] nodesArray = new OpPointNode[Main.reader.opPointNodes.Count];
		Main.reader.opPointNodes.CopyTo(nodesArray, 0);
		foreach (OpPointNode node in nodesArray)
		{
			if (node.localAsset == this)
			{
				UnityEngine.Object.Destroy(node.gameObject);
				Main.reader.opPointNodes.Remove(node);
				node.localAsset = null;
			}
		}
		if (pdu != null)
		{
			if (Main.reader.netBenchWrapper != null)
			{
				if (Main.reader.netBenchWrapper.customAreaAssets.ContainsKey(pdu.id))
				{
					Main.reader.netBenchWrapper.customAreaAssets.Remove(pdu.id);
				}
				else
				{
					Debug.LogError("No entry found for OpPoint index: " + pdu.id);
				}
			}
		}
	}
}

[Serializable]
public class CustomAreaMechSpawner
{
	public Mech.Chassis chassis;
	public SerVector3 spawnLocation;
	/// <summary>
	/// Swaps y and z, so a stored (1, 2, 3) comes back as (1, 3, 2).
	/// </summary>
	public Vector3 spawnLocationUI { get { Vector3 loc = spawnLocation; return new Vector3(loc.x, loc.z, loc.y); } }
	public int iff;
	[NonSerialized]
	public NetBenchPersistentData pdu;

	public int deployedBy
	{
		get
		{
			if (pdu != null)
			{
				return pdu.owner;
			}
			return -1;
		}
	}
	
	public string variantName;
	internal void TakeOverByID(int newOwnerID)
	{
		TakeOverByID(this.pdu, newOwnerID);
	}
	/// <summary>
	/// The action depends on the current owner and the target. With a real target and local
	/// ownership, it donates directly to that client. With a real target and some other owner, it
	/// broadcasts a claim that carries only the id and this client as sender. With a target of -1,
	/// it sends a release, but only if the pdu currently has an owner.
	/// </summary>
	internal static void TakeOverByID(NetBenchPersistentData pdu, int newOwnerID)
	{
		Main main = Main.reader;
		if (newOwnerID != -1)
        {
			if (pdu.owner == main.network.myClientID)
			{
				NetBenchPacket donatePacket = new NetBenchPacket
				{
					msgType = NetBenchPacket.MessageType.DonatePDU,
					data1 = main.network.SerializeData(pdu.id).ToArray(),
					from = main.network.myClientID,
					to = newOwnerID
				};
				main.network.SendReliableFile(donatePacket, 1);
			}
			else
			{
				NetBenchPacket claimPacket = new NetBenchPacket
				{
					msgType = NetBenchPacket.MessageType.ClaimPDU,
					data1 = main.network.SerializeData(pdu.id).ToArray(),
					from = main.network.myClientID,
					to = -2
				};
				main.network.SendReliableFile(claimPacket, 1);
			}
		} else
        {
			if (pdu.owner != -1)
			{
				NetBenchPacket releasePacket = new NetBenchPacket
				{
					msgType = NetBenchPacket.MessageType.ReleasePDU,
					data1 = main.network.SerializeData(pdu.id).ToArray(),
					from = main.network.myClientID,
					to = -2
				};
				main.network.SendReliableFile(releasePacket, 1);
			}
        }
	}
	/// <summary>
	/// Same takeover rule as ManageAvailableAssets, applied to the mech spawner table.
	/// </summary>
	internal static void ManageAvailableMechs()
	{
		Main main = Main.reader;
		NetWrapper netWrapper = main.netBenchWrapper;
		NetBench netBench = main.network;
		foreach (CustomAreaMechSpawner cams in netWrapper.customAMekSpawn.Values)
        {
			if (cams.pdu.shardChannel == netBench.myShardChannel)
            {
				//This camS, if its assigned, and assigned to an invalid client.
				bool needsCalling = false;
				if (cams.deployedBy == -1)
                {
					needsCalling = true;
                } else
                {
					if (!netBench.clients.ContainsKey(cams.deployedBy))
                    {
						needsCalling = true;
                    }
                }
				if (needsCalling)
                {
					cams.TakeOverByID(netBench.myClientID);
                }
			}
        }
	}
	/// <summary>
	/// Unlike AreaAsset.ReDeploy, units are matched by pdu id value rather than by reference. Every
	/// mech in a NetAI mode must therefore have a localCamek with a pdu.
	/// </summary>
	internal void ReDeploy(bool whileLoading = false)
	{
		Main main = Main.reader;
		NetBench netBench = main.network;
		Mech foundUnit = null;
		int shard = netBench.myShardChannel;
		if (whileLoading)
		{
			shard = Main.worldIDUnsafe;
		}
		if (pdu.shardChannel == shard)
		{
			foreach (Mech mech in main.mechs)
			{
				switch (mech.controlMode)
				{
					case UnitEntity.ControlMode.NetAILocal:
					case UnitEntity.ControlMode.NetAIRemote:
						if (pdu != null)
						{
							if (mech.localCamek.pdu.id == pdu.id)
							{
								foundUnit = mech;
							}

						}
						break;
				}
			}
			// A unit is spawned only by its owner; spawners owned by others, or unowned ones, get
			// no unit here.
			if (foundUnit == null)
			{
				if (deployedBy == netBench.myClientID)
				{
					//Spawn a new unit and take ownership of it.
					Mech.SpawnNetAILocal(MainUI.MechLab.allVariants[chassis][variantName], IFF.teams[iff], spawnLocation, this);
				}
			}
			else
			{
				NetBenchClient netBenchClient = null;
				if (netBench.clients.TryGetValue(deployedBy, out netBenchClient))
				{
					foundUnit.unit.ResetSubID(true);
					foundUnit.localCamek = this;

					if (deployedBy == netBench.myClientID)
					{
						foundUnit.controlMode = UnitEntity.ControlMode.NetAILocal;
					}
					else
					{
						foundUnit.controlMode = UnitEntity.ControlMode.NetAIRemote;
						// Remote units are tied to the owner's client entry found by the lookup
						// above.
						foundUnit.myNetworkController.myClientData = netBenchClient;
					}
				} //else abandoned
			}
		}
	}
}
/// <summary>
/// A plain float triple that stands in for Vector3 in serialized data. The implicit conversions
/// copy the three components in both directions.
/// </summary>
[Serializable]
public struct SerVector3
{
	public float x;
	public float y;
	public float z;

	public SerVector3(float a, float b, float c)
	{
		x = a;
		y = b;
		z = c;
	}
	public static implicit operator SerVector3(Vector3 v)
	{
		return new SerVector3
		{
			x = v.x,
			y = v.y,
			z = v.z
		};
	}
	public static implicit operator Vector3(SerVector3 v)
	{
		return new Vector3
		{
			x = v.x,
			y = v.y,
			z = v.z
		};
	}
}
[Serializable]
public class CustomAreaData
{
	/// <summary>
	/// Flags can be combined, for example ComStar | Seismic = 5. Blackout (0) means no flag is set.
	/// </summary>
	[Flags]
	public enum RadarFeed
	{
		Blackout = 0,
		ComStar = 1 << 0,
		LOS = 1 << 1,
		Seismic = 1 << 2
	}
    public RadarFeed radarFeed = RadarFeed.ComStar;
    public int basedOnWorldID = 1;
    public int ID;
    public string name;
    public float temperature = 24f;
    public float tonnage = 100f;
    public float fogStart = 60f;
    public float fogEnd = 1000f;
    public float fogHeightStart = 0f;
    public float fogHeightEnd = 100f;
    public bool hotDrop = true;
    public bool launched = true;
    public float timeLimit = -1f;
    public float tonnageLimit = -1f;
    public float lowTonnageLimit = -1f;
    public SerVector3[] spawnPoints;
    public bool customFog = false;
    public bool customSun = false;
    public bool customSunAng = false;
    public bool customAmbient = false;
    public SerVector3 cFog;
    public SerVector3 cSun;
    public SerVector3 cSunAng;
    public SerVector3 cAmb;
    public bool hidden = false;
    public int customSky = 0;
    [NonSerialized]
    public NetBenchPersistentData pdu;
    public bool enforceRules = false;
    public int scoreLimit = 0;

    /// <summary>
    /// Sends the same patch layout as AreaAsset.ForceNetUpdate: id, zero, serialized record. Unlike
    /// that method, it leaves pdu.data0 unchanged. Requires pdu to be set.
    /// </summary>
    internal void RepackageAndSend()
    {
        List<byte[]> list = new List<byte[]>();
        list.Add(BitConverter.GetBytes(pdu.id));
        list.Add(BitConverter.GetBytes(0));
        list.Add(Main.reader.network.SerializeData(this).ToArray());
        byte[] array = MainUI.JoinArray(list);

        NetBenchPacket packet = new NetBenchPacket
        {
            msgType = NetBenchPacket.MessageType.PersistentDataPatch,
            data1 = array,
            from = Main.reader.network.myClientID,
            to = -2
        };

        Main.reader.network.SendReliableFile(packet, 1);
    }
    private NetWrapper netWrapper { get { return Main.reader.netBenchWrapper; } } 
}
