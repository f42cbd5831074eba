/*
 * Holds one connected client's state: identity, shard channel, custom values, admin and block
 * flags, two version checks, a byte quota and a queue of packets to relay. The two version flags
 * work as a pair. When either one turns true while the other is already true,
 * NetBench.globalNetBench.VerifiedClientConnect is called with this client's id. The static Remove
 * drops a client from a dictionary and clears that client's entries from the manager's
 * forcedFileRelay list.
 */
using System.Collections.Generic;
using UnityEngine;


	public class NetBenchClient{
	public int id=0;
	public string devHsh;
	public string ip;
	public int shardChannel=0;

	public int cachedRank=1;

        public int customInt1=0;
        public int customInt2=0;
        public int customInt3=0;
        public int customInt4=0;
        public int customInt5=0;
        public int customInt6=0;
        public int customInt7=0;
        public int customInt8=0;

        public float customFloat1=0;
        public float customFloat2=0;
        public float customFloat3=0;

        public bool isAdmin=true;
	
	bool _serverVersionVerified=false;
	public bool serverVersionVerified{
		get{
			return _serverVersionVerified;
		}
		// VerifiedClientConnect is called only on a change from false to true while
		// appVersionVerified is already set. Setting true again does nothing, but setting false
		// and then true calls it again.
		set{
			bool notifyConnect=false;
			
			if(value!=_serverVersionVerified){
				if(value){
					if(appVersionVerified){
						notifyConnect=true;
					}
				}
			}
			
			_serverVersionVerified=value;
			
			if(notifyConnect){
				if(NetBench.globalNetBench!=null){
					NetBench.globalNetBench.VerifiedClientConnect(id);
				}
			}

		}
	}
	
	public string clientName="";

	public bool blocked=false;
        public bool blockedYou=false;
	
	bool _appVersionVerified=false;
	public bool appVersionVerified{
		get{
			return _appVersionVerified;
		}
		// This mirrors the serverVersionVerified setter, so whichever of the two flags is set
		// second triggers the connect call.
		set{
			bool notifyConnect=false;
			
			if(value!=_appVersionVerified){
				if(value){
					if(serverVersionVerified){
						notifyConnect=true;
					}
				}
			}
			
			_appVersionVerified=value;
			
			if(notifyConnect){
				if(NetBench.globalNetBench!=null){
					NetBench.globalNetBench.VerifiedClientConnect(id);
				}
			}
		

		}
	
	}
	
	public bool fullAuth{
		get{
		
			bool retVal=false;
			if(serverVersionVerified&&appVersionVerified){
				retVal=true;
			}
			
			return retVal;
		
		}
	
	
	
	}
	
	/// <summary>
	/// Gives true only when fullAuth holds and devHsh is neither null nor empty.
	/// </summary>
	public bool validHsh{
		get{
			if(fullAuth){
				switch(devHsh){
					case null:
						return false;
						
					case "":
						return false;
						
					default:
						return true;
						
				}
			}else{
				return false;
			}
			
		}
	
	}


	bool _byteQuotaFrozen=false;
	public bool byteQuotaFrozen{
		get{
			return _byteQuotaFrozen;
		}
	}

	int _byteQuota=0;
	public int byteQuota{
		get{
			return _byteQuota;
		}
		// Setting a value above 4194304 freezes the quota, and only setting 0 unfreezes it.
		// Setting 5000000 freezes it; lowering it to 1000 keeps it frozen; setting 0 unfreezes it.
		// Setting the current value again is ignored.
		set{
			if(value!=_byteQuota){
				if(value==0f){
					if(_byteQuotaFrozen){
						_byteQuotaFrozen=false;
					}
				}else{
					if(!byteQuotaFrozen){
						if(value>4194304){//4MB
							_byteQuotaFrozen=true;
						}
					}
				}
				_byteQuota=value;
			}
		
		}
	
	}
	
	public static void Remove(Dictionary<int,NetBenchClient> original,int fromID,NetBench nbManager){
		
		if(original!=null){
			NetBenchClient willRemove=null;
			original.TryGetValue(fromID,out willRemove);

			if(willRemove!=null){

				if(nbManager != null){

					// Matching packets are gathered first and removed afterwards, because removing
					// from forcedFileRelay while enumerating it would break the foreach.
					LinkedList<NetBenchPacket> willRemoveFiles=new LinkedList<NetBenchPacket>();
				
					foreach(NetBenchPacket onBoard in nbManager.forcedFileRelay){
						if(onBoard.from==willRemove.id||onBoard.to==willRemove.id){
							willRemoveFiles.AddLast(onBoard);
						}
					}


					foreach(NetBenchPacket rem in willRemoveFiles){
        					nbManager.forcedFileRelay.Remove(rem);
        				}
				}


				original.Remove(fromID);

			}
		}

		// This runs even when the dictionary is null or has no such id.
		if(nbManager != null){
			nbManager.ClientPartialPDUDeletion(fromID);
		}
		
	}
	
	LinkedList<NetBenchPacket> _forcedRelayQue;
	public LinkedList<NetBenchPacket> forcedRelayQue{
		get{
			if(_forcedRelayQue==null){
				_forcedRelayQue=new LinkedList<NetBenchPacket>();
			}
			
			return _forcedRelayQue;
		}
	
	
	}


	/// <summary>
	/// Each queued packet goes to its own to id on the unreliable sequenced channel, and then the
	/// queue is emptied. NetBench.globalNetBench must be non-null here.
	/// </summary>
	public void DeliverForcedRelayQue(){
		if(forcedRelayQue.Count>0){
			foreach(NetBenchPacket fnp in forcedRelayQue){
					NetBench.globalNetBench.Send(fnp,NetBench.globalNetBench.m_Channel_UnreliableSequenced,fnp.to);
			}
			forcedRelayQue.Clear();
		}
	}

	/// <summary>
	/// This does nothing when the quota is already 0 or less. Otherwise it clamps at zero through
	/// the setter: a quota of 300 relieved by 500 becomes 0, which also unfreezes it.
	/// </summary>
	internal void RelieveByteQuota(int v){
		if(byteQuota>0){
			byteQuota-=v;
			if(byteQuota<0){
				byteQuota=0;
			}
		}
	}
}
