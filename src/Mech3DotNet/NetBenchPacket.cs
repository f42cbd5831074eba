/*
 * Turns a small network message into a flat byte array and back, and copies messages. Compress
 * writes three 4-byte integers in BitConverter's machine byte order: the message type, then from,
 * then to. Any payload bytes follow. Inflate reads that same 12-byte header back and treats the
 * rest as payload. Compress builds its output in two static lists that every instance shares, and
 * it clears them at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Text;

[System.Serializable()]
public class NetBenchPacket
{
	/// <summary>
	/// The numeric value of each member is what travels in the header, starting from Data as 0.
	/// Inserting or reordering members changes the numbers of the members after it on both ends.
	/// </summary>
	public enum MessageType
	{
		Data,
		NewClient,
		ClientQuit,
		IDget,
		ConnTerminated,
		GiveServerVersion,
		GiveGameVersion,
		FullAuth,
		AllocationRequest,
		AllocationConfirm,
		CompletePersistentData,
		PersistentDataPatch,
		PersistentDataRemove,
		PersistentDataNuke,
		AdminLogin,
		AdminGranted,
		SetShard,
		SetShardUnidirectional,
		SetClientName,
		FlagSet,
		FlagUnSet,
		FlagRemove,
		ExpireSession,
		RestartSession,
		KickClient,
		BanClient,
		BanClientHsh,
		UnBanClientHsh,
		CacheStoreRequest,
		CacheStoreIDOpen,
		CacheStoreIDTaken,
		CacheStoreIDLock,
		CacheStoreChunk,
		CacheStoreChunkConfirm,
		CacheFetch,
		CacheFetchIDAvailable,
		CacheFetchIDMissing,
		CacheBuildAbort,
		CacheStoreQuotaExceeded,
		CacheRemove,
		CacheStoreDone,
		CacheRelAmount,
		CacheCheckCRC,
		CacheCRCCorrect,
		CacheCRCWrong,
		Client_SetCustomInt1,
		Client_SetCustomInt2,
		Client_SetCustomInt3,
		Client_SetCustomInt4,
		Client_SetCustomInt5,
		Client_SetCustomInt6,
		Client_SetCustomInt7,
		Client_SetCustomInt8,
		Client_SetCustomFloat1,
		Client_SetCustomFloat2,
		Client_SetCustomFloat3,
		ClaimPDU,
		ReleasePDU,
		FreePDU,
		DonatePDU,
		StealPDU,
		CHStore,
		RelieveQuotas,
		FileTicket,
		AllTickets,
		RemTicket,
		BanList,
		BanListEntry,
		KillSoftCache,
		IntSet,
		IntRemove,
		AllPDUs,
		WhatIsMyIP,
		IdentifyHsh,
		QueryPDUCollection,
		QueryPDUCollectionFail,
		QueryPDUCollectionHave,
		PDUtoCollection,
		PDUoutOfCollection,
		PDUCollectionRehashed,
		PDUCollectionArrived,
		PDUCollectionCleanupQuery,
		PDUCollectionCleanupQueryRemove,
		ServerMSG,

	};

	/// <summary>
	/// Shared by every packet; Compress clears it and then fills it with the header and payload
	/// bytes one at a time.
	/// </summary>
	public static LinkedList<byte> globalByteConstructor;
	public LinkedList<byte> constructor{
        get{
            if(globalByteConstructor==null){
                globalByteConstructor=new LinkedList<byte>();
            }
            return globalByteConstructor;
        }
    }
	/// <summary>
	/// Shared by every packet; holds the header pieces and the payload array before Compress
	/// flattens them into bytes.
	/// </summary>
	public static LinkedList<byte[]> globalByteBundleConstructor;
	public LinkedList<byte[]> bundleConstructor{
        get{
            if(globalByteBundleConstructor==null){
                globalByteBundleConstructor=new LinkedList<byte[]>();
            }
            return globalByteBundleConstructor;
        }
    }

	/// <summary>
	/// -1 is the default for both ends until a sender or receiver id is assigned.
	/// </summary>
	public int from=-1;
        public int to=-1;
	public MessageType msgType;
	
	public byte[] data1;

	/// <summary>
	/// The output length is 12 plus the payload length; a 5-byte data1 gives 17 bytes.
	/// </summary>
	public byte[] Compress(){
        byte[] retVal=null;

        bundleConstructor.Clear();

        bundleConstructor.AddLast(BitConverter.GetBytes((int)msgType));
        bundleConstructor.AddLast(BitConverter.GetBytes(this.from));
        bundleConstructor.AddLast(BitConverter.GetBytes(this.to));
        
        if(data1!=null){
            bundleConstructor.AddLast(data1);
        }
        
        constructor.Clear();
        foreach(byte[] bar in bundleConstructor){
            foreach(byte bat in bar){
                constructor.AddLast(bat);
            }
        }

        if(constructor.Count>0){
            byte[] convArray=new byte[constructor.Count];
            constructor.CopyTo(convArray,0);
            retVal=convArray;
        }
        
        return retVal;
    }
    
     /// <summary>
     /// Returns null for a null buffer or one shorter than the 12-byte header.
     /// </summary>
     public static NetBenchPacket Inflate(byte[] buffer){
        
        NetBenchPacket retVal=null;

        if(buffer!=null){
            if(buffer.Length>=12){//4+4+4
                
                retVal=new NetBenchPacket();
                
                int offset=0;
                retVal.msgType=(MessageType)BitConverter.ToInt32(buffer,offset);
                offset+=4;

                retVal.from=BitConverter.ToInt32(buffer,offset);
                offset+=4;

                retVal.to=BitConverter.ToInt32(buffer,offset);
                offset+=4;

                // A buffer of exactly 12 bytes leaves data1 null, so an empty payload array does
                // not survive a Compress and Inflate round trip as an array.
                if(buffer.Length>12){
                    retVal.data1=new byte[buffer.Length-offset];
                    Buffer.BlockCopy(buffer,offset,retVal.data1,0,buffer.Length-offset);
                }

            }
        }

        return retVal;

    }

    /// <summary>
    /// The copy gets the same data1 array reference, so changing the payload bytes through either
    /// packet changes both.
    /// </summary>
    public NetBenchPacket MakeCopy(){
        
        NetBenchPacket retVal=new NetBenchPacket();
        retVal.msgType=this.msgType;

        retVal.from=this.from;

        retVal.to=this.to;

        retVal.data1=this.data1;

        return retVal;
    }

}
