// Part of the stand-in for the Unity engine (UNET transport): NetworkTransport, the low-level API, over UDP.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking {
	// Datagram: [0x55][kind][token i32] + Data [channel][seq i32][payload] | Ack [channel][seq i32]; a Reject says no connection is free.
	// The token, chosen by the connecting side, names the connection on both ends. Each host socket has a
	// background thread that receives, acknowledges, resends, pings and times out; Receive only dequeues events.
	public static class NetworkTransport {
		const byte Magic = 0x55;
		const byte KConnect = 1, KAccept = 2, KReject = 3, KDisconnect = 4, KPing = 5, KData = 6, KAck = 7;
		const int DataHeader = 11, MaxMessageSize = 4096, Window = 64;
		// The pace of a connection (ms): a keepalive after PingAfter without sending; a connect request every
		// RetryConnect, ConnectTries of them before the connect fails. QueueLimit: reliable messages waiting or
		// unacknowledged on one connection before a send says NoResources.
		const long PingAfter = 500, RetryConnect = 500;
		/// <summary>
		/// These limits are fixed constants in this stub, whereas Unity reads the ping interval,
		/// the connect retry interval and the maximum number of connect attempts from
		/// ConnectionConfig (PingTimeout, ConnectTimeout, MaxConnectionAttempt).
		/// </summary>
		const int ConnectTries = 10, QueueLimit = 512;

		enum State { Connecting, Connected, Closed }
		class Host {
			public int id, maxConnections; public Socket socket; public ConnectionConfig config; public QosType[] qos;
			public readonly Dictionary<int, Conn> conns = new Dictionary<int, Conn>(); public volatile bool closed;
		}
		class Conn {
			public int id, token, attempts; public IPEndPoint remote; public State state; public bool incoming;
			public long lastRecv, lastSent, lastAttempt; public double srtt = 20;
			public int[] sendSeq, mark; public HashSet<int>[] seen; public Dictionary<int, byte[]>[] held;
			public readonly LinkedList<Out> queued = new LinkedList<Out>(); public readonly Dictionary<long, Out> inflight = new Dictionary<long, Out>();
		}
		class Out { public byte ch; public int seq, tries; public byte[] datagram; public long firstSent, lastSent; }
		struct Ev { public NetworkEventType type; public int host, conn, ch; public byte[] data; public byte error; public Conn c; }

		static readonly object Sync = new object();
		static readonly Stopwatch Clock = Stopwatch.StartNew();
		static readonly Dictionary<int, Host> Hosts = new Dictionary<int, Host>();
		static readonly Queue<Ev> Events = new Queue<Ev>();
		static readonly System.Random Rng = new System.Random();
		static long Now => Clock.ElapsedMilliseconds;

		static bool IsReliable(QosType q) => q == QosType.Reliable || q == QosType.ReliableSequenced || q == QosType.ReliableStateUpdate;
		static bool IsOrdered(QosType q) => q == QosType.ReliableSequenced;
		static bool IsLatestOnly(QosType q) => q == QosType.UnreliableSequenced || q == QosType.StateUpdate || q == QosType.ReliableStateUpdate;
		static long Key(int ch, int seq) => ((long)ch << 32) | (uint)seq;
		static bool Fail(out byte error, NetworkError e) { error = (byte)e; return false; }

		/// <summary>
		/// This does nothing in this stub, and AddHost works without it, while Unity's Init sets up
		/// the transport library and must be called before any host is added.
		/// </summary>
		public static void Init() { }

		public static void Shutdown() {
			lock (Sync) {
				foreach (Host h in Hosts.Values) {
					foreach (Conn c in h.conns.Values) if (c.state != State.Closed) Control(h, c, KDisconnect);
					h.closed = true;
					h.socket.Close();
				}
				Hosts.Clear();
				Events.Clear();
			}
		}

		public static int AddHost(HostTopology topology, int port = 0, string ip = null) {
			// With a null or empty ip the socket binds to the loopback address, so only this
			// machine can reach the host, whereas Unity then listens on all of the machine's
			// interfaces.
			IPAddress address = IPAddress.Loopback;
			if (!string.IsNullOrEmpty(ip) && !IPAddress.TryParse(ip, out address)) { Debug.LogError("AddHost: bad ip " + ip); return -1; }
			Socket s = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
			try {
				if (OperatingSystem.IsWindows()) s.IOControl(-1744830452, new byte[4], null); // SIO_UDP_CONNRESET off
				s.ReceiveBufferSize = 1 << 22; s.SendBufferSize = 1 << 22;
				s.Bind(new IPEndPoint(address, port));
			} catch (SocketException e) {
				s.Close();
				Debug.LogError("Cannot open socket on ip " + address + " and port " + port + ": " + e.Message);
				return -1;
			}
			Host h = new Host { socket = s, maxConnections = topology.MaxDefaultConnections, config = topology.DefaultConfig };
			h.qos = h.config.Channels;
			lock (Sync) {
				while (Hosts.ContainsKey(h.id)) h.id++;
				Hosts[h.id] = h;
			}
			new Thread(() => Run(h)) { IsBackground = true, Name = "UNET host " + h.id }.Start();
			return h.id;
		}

		public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error) {
			Host h;
			lock (Sync) if (!Hosts.TryGetValue(hostId, out h)) { error = (byte)NetworkError.UsageError; return 0; }
			if (port <= 0 || port > 65535 || string.IsNullOrEmpty(address)) { error = (byte)NetworkError.UsageError; return 0; }
			IPAddress ip = Resolve(address, h.socket.AddressFamily);
			if (ip == null) { error = (byte)NetworkError.UsageError; return 0; }
			lock (Sync) {
				if (h.closed) { error = (byte)NetworkError.UsageError; return 0; }
				int id = FreeSlot(h);
				if (id == 0) { error = (byte)NetworkError.NoResources; return 0; }
				Conn c = NewConn(h, id, new IPEndPoint(ip, port), Rng.Next(1, int.MaxValue));
				c.attempts = 1; c.lastAttempt = Now;
				ConnectRequest(h, c);
				error = (byte)NetworkError.Ok;
				return id;
			}
		}

		public static int ConnectWithSimulator(int hostId, string address, int port, int exeptionConnectionId, out byte error, ConnectionSimulatorConfig conf) {
			return Connect(hostId, address, port, exeptionConnectionId, out error);
		}

		public static bool Disconnect(int hostId, int connectionId, out byte error) {
			lock (Sync) {
				if (!Hosts.TryGetValue(hostId, out Host h) || !h.conns.TryGetValue(connectionId, out Conn c) || c.state == State.Closed) return Fail(out error, NetworkError.UsageError);
				Control(h, c, KDisconnect);
				Control(h, c, KDisconnect);
				Close(h, c, NetworkError.Ok);
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error) {
			lock (Sync) {
				// Every bad argument here gives UsageError: an unknown host or connection, a
				// channel out of range, or a missing or oversized buffer. Unity reports separate
				// codes for these cases, such as WrongHost, WrongConnection, WrongChannel and
				// MessageToLong.
				if (!Hosts.TryGetValue(hostId, out Host h) || !h.conns.TryGetValue(connectionId, out Conn c) || c.state == State.Closed
					|| channelId < 0 || channelId >= h.qos.Length || buffer == null || size < 0 || size > buffer.Length || size > MaxMessageSize)
					return Fail(out error, NetworkError.UsageError);
				QosType q = h.qos[channelId];
				error = (byte)NetworkError.Ok;
				if (!IsReliable(q)) {
					if (c.state == State.Connected) Transmit(h, c, DataGram(c, channelId, ++c.sendSeq[channelId], buffer, size));
					return true;
				}
				if (q == QosType.ReliableStateUpdate) { // a newer state supersedes the older ones not yet acknowledged
					for (LinkedListNode<Out> n = c.queued.First, next; n != null; n = next) { next = n.Next; if (n.Value.ch == channelId) c.queued.Remove(n); }
					List<long> old = null;
					foreach (KeyValuePair<long, Out> kv in c.inflight) if (kv.Value.ch == channelId) (old ??= new List<long>()).Add(kv.Key);
					if (old != null) foreach (long k in old) c.inflight.Remove(k);
				}
				if (c.queued.Count + c.inflight.Count >= QueueLimit) return Fail(out error, NetworkError.NoResources);
				int seq = ++c.sendSeq[channelId];
				c.queued.AddLast(new Out { ch = (byte)channelId, seq = seq, datagram = DataGram(c, channelId, seq, buffer, size) });
				Flush(h, c, Now);
				return true;
			}
		}

		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error) {
			lock (Sync) {
				hostId = -1; connectionId = 0; channelId = 0; receivedSize = 0; error = (byte)NetworkError.Ok;
				if (Events.Count == 0) return NetworkEventType.Nothing;
				Ev e = Events.Dequeue();
				hostId = e.host; connectionId = e.conn; channelId = e.ch; error = e.error;
				if (e.type == NetworkEventType.DataEvent) {
					receivedSize = e.data.Length;
					// A payload larger than the caller's buffer gives UsageError in this stub,
					// though receivedSize still holds the needed size, whereas Unity reports
					// MessageToLong.
					if (buffer == null || e.data.Length > bufferSize || e.data.Length > buffer.Length) error = (byte)NetworkError.UsageError;
					else Buffer.BlockCopy(e.data, 0, buffer, 0, e.data.Length);
				} else if (e.type == NetworkEventType.DisconnectEvent) { // the slot is free once the event is taken
					if (Hosts.TryGetValue(e.host, out Host h) && h.conns.TryGetValue(e.conn, out Conn c) && c == e.c) h.conns.Remove(e.conn);
				}
				return e.type;
			}
		}

		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error) {
			address = ""; port = 0; network = NetworkID.Invalid; dstNode = NodeID.Invalid;
			lock (Sync) {
				if (!Hosts.TryGetValue(hostId, out Host h) || !h.conns.TryGetValue(connectionId, out Conn c)) { error = (byte)NetworkError.UsageError; return; }
				address = c.remote.Address.ToString(); port = c.remote.Port; error = (byte)NetworkError.Ok;
			}
		}

		public static int GetOutgoingMessageQueueSize(int hostId, out byte error) {
			lock (Sync) {
				if (!Hosts.TryGetValue(hostId, out Host h)) { error = (byte)NetworkError.UsageError; return 0; }
				int n = 0;
				foreach (Conn c in h.conns.Values) n += c.queued.Count + c.inflight.Count;
				error = (byte)NetworkError.Ok;
				return n;
			}
		}

		static IPAddress Resolve(string address, AddressFamily family) {
			if (address == "localhost") return family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
			if (IPAddress.TryParse(address, out IPAddress ip)) return ip.AddressFamily == family ? ip : null;
			try {
				foreach (IPAddress a in Dns.GetHostAddresses(address)) if (a.AddressFamily == family) return a;
			} catch (Exception) { }
			return null;
		}

		static int FreeSlot(Host h) {
			for (int id = 1; id <= h.maxConnections; id++) if (!h.conns.ContainsKey(id)) return id;
			return 0;
		}

		static Conn NewConn(Host h, int id, IPEndPoint remote, int token) {
			int n = h.qos.Length;
			Conn c = new Conn { id = id, token = token, remote = remote, lastRecv = Now, lastSent = Now,
				sendSeq = new int[n], mark = new int[n], seen = new HashSet<int>[n], held = new Dictionary<int, byte[]>[n] };
			for (int i = 0; i < n; i++) {
				if (IsOrdered(h.qos[i])) { c.held[i] = new Dictionary<int, byte[]>(); c.mark[i] = 1; }
				else if (IsReliable(h.qos[i]) && !IsLatestOnly(h.qos[i])) { c.seen[i] = new HashSet<int>(); c.mark[i] = 1; }
			}
			h.conns[id] = c;
			return c;
		}

		static byte[] Packet(byte kind, int token, int extra) {
			byte[] d = new byte[6 + extra];
			d[0] = Magic; d[1] = kind;
			BinaryPrimitives.WriteInt32LittleEndian(d.AsSpan(2), token);
			return d;
		}

		static byte[] DataGram(Conn c, int ch, int seq, byte[] buffer, int size) {
			byte[] d = Packet(KData, c.token, 5 + size);
			d[6] = (byte)ch;
			BinaryPrimitives.WriteInt32LittleEndian(d.AsSpan(7), seq);
			Buffer.BlockCopy(buffer, 0, d, DataHeader, size);
			return d;
		}

		static void SendTo(Host h, IPEndPoint to, byte[] d) {
			try { h.socket.SendTo(d, to); } catch (SocketException) { } catch (ObjectDisposedException) { }
		}
		static void Transmit(Host h, Conn c, byte[] d) { SendTo(h, c.remote, d); c.lastSent = Now; }
		static void Control(Host h, Conn c, byte kind) { Transmit(h, c, Packet(kind, c.token, 0)); }

		static void ConnectRequest(Host h, Conn c) => Control(h, c, KConnect);

		static void Enqueue(NetworkEventType type, Host h, Conn c, int ch, byte[] data, NetworkError error) {
			Events.Enqueue(new Ev { type = type, host = h.id, conn = c.id, ch = ch, data = data, error = (byte)error, c = c });
		}

		static void Close(Host h, Conn c, NetworkError error) {
			c.state = State.Closed;
			c.queued.Clear(); c.inflight.Clear();
			Enqueue(NetworkEventType.DisconnectEvent, h, c, 0, null, error);
		}

		static void Established(Host h, Conn c, long now) {
			c.state = State.Connected;
			Enqueue(NetworkEventType.ConnectEvent, h, c, 0, null, NetworkError.Ok);
			Flush(h, c, now);
		}

		static void Flush(Host h, Conn c, long now) {
			if (c.state != State.Connected) return;
			while (c.queued.Count > 0 && c.inflight.Count < Window) {
				Out o = c.queued.First.Value;
				c.queued.RemoveFirst();
				o.firstSent = o.lastSent = now; o.tries = 1;
				c.inflight[Key(o.ch, o.seq)] = o;
				Transmit(h, c, o.datagram);
			}
		}

		static void Run(Host h) {
			byte[] buf = new byte[65536];
			EndPoint any = new IPEndPoint(h.socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
			long nextTick = 0;
			while (!h.closed) {
				try {
					int wait = 2000;
					for (int i = 0; i < 256 && h.socket.Poll(wait, SelectMode.SelectRead); i++) {
						wait = 0;
						EndPoint from = any;
						int n = h.socket.ReceiveFrom(buf, ref from);
						lock (Sync) Handle(h, buf, n, (IPEndPoint)from);
					}
				} catch (SocketException) {
				} catch (ObjectDisposedException) {
					break;
				}
				long now = Now;
				if (now >= nextTick) { lock (Sync) Tick(h, now); nextTick = now + 5; }
			}
		}

		static void Handle(Host h, byte[] buf, int n, IPEndPoint from) {
			if (h.closed || n < 6 || buf[0] != Magic) return;
			byte kind = buf[1];
			int token = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(2));
			long now = Now;
			Conn c = null;
			foreach (Conn x in h.conns.Values) if (x.token == token && x.remote.Equals(from)) { c = x; break; }
			if (kind == KConnect) {
				if (c != null) { if (c.incoming && c.state == State.Connected) Control(h, c, KAccept); return; }
				int id = FreeSlot(h);
				if (id == 0) { SendTo(h, from, Packet(KReject, token, 0)); return; }
				c = NewConn(h, id, from, token);
				c.incoming = true;
				Control(h, c, KAccept);
				Established(h, c, now);
				return;
			}
			if (c == null) { // a connection this host does not know (any more): tell the peer it is over
				if (kind != KDisconnect && kind != KReject) SendTo(h, from, Packet(KDisconnect, token, 0));
				return;
			}
			if (c.state == State.Closed) return;
			c.lastRecv = now;
			if (kind == KDisconnect) { Close(h, c, NetworkError.Ok); return; }
			if (kind == KReject) { if (c.state == State.Connecting) Close(h, c, NetworkError.NoResources); return; }
			if (c.state == State.Connecting && !c.incoming) Established(h, c, now); // accept, or anything else the accepting side sent
			if (kind == KAck && n >= DataHeader) {
				if (c.inflight.Remove(Key(buf[6], BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(7))), out Out o)) {
					if (o.tries == 1) c.srtt = c.srtt * 0.875 + (now - o.firstSent) * 0.125;
					Flush(h, c, now);
				}
			} else if (kind == KData && n >= DataHeader) {
				int ch = buf[6], seq = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(7));
				if (ch >= h.qos.Length) return;
				QosType q = h.qos[ch];
				byte[] payload = new byte[n - DataHeader];
				Buffer.BlockCopy(buf, DataHeader, payload, 0, payload.Length);
				if (IsReliable(q)) { byte[] ack = Packet(KAck, c.token, 5); Buffer.BlockCopy(buf, 6, ack, 6, 5); Transmit(h, c, ack); }
				if (IsOrdered(q)) {
					if (seq >= c.mark[ch] && !c.held[ch].ContainsKey(seq)) c.held[ch][seq] = payload;
					while (c.held[ch].Remove(c.mark[ch], out byte[] p)) { Enqueue(NetworkEventType.DataEvent, h, c, ch, p, NetworkError.Ok); c.mark[ch]++; }
				} else if (IsLatestOnly(q)) {
					if (seq > c.mark[ch]) { c.mark[ch] = seq; Enqueue(NetworkEventType.DataEvent, h, c, ch, payload, NetworkError.Ok); }
				} else if (IsReliable(q)) {
					if (seq >= c.mark[ch] && c.seen[ch].Add(seq)) {
						Enqueue(NetworkEventType.DataEvent, h, c, ch, payload, NetworkError.Ok);
						while (c.seen[ch].Remove(c.mark[ch])) c.mark[ch]++;
					}
				} else Enqueue(NetworkEventType.DataEvent, h, c, ch, payload, NetworkError.Ok);
			}
		}

		static void Tick(Host h, long now) {
			if (h.closed) return;
			foreach (Conn c in h.conns.Values) {
				if (c.state == State.Closed) continue;
				if (c.state == State.Connecting) {
					if (now - c.lastAttempt < RetryConnect) continue;
					if (c.attempts >= ConnectTries) { Close(h, c, NetworkError.Timeout); continue; }
					c.attempts++; c.lastAttempt = now;
					ConnectRequest(h, c);
					continue;
				}
				if (now - c.lastRecv > h.config.DisconnectTimeout) { Close(h, c, NetworkError.Timeout); continue; }
				long rto = Math.Clamp((long)(c.srtt * 2) + 10, 20, 1000);
				foreach (Out o in c.inflight.Values)
					if (now - o.lastSent >= rto * Math.Min(o.tries, 8)) { o.lastSent = now; o.tries++; Transmit(h, c, o.datagram); }
				Flush(h, c, now);
				if (now - c.lastSent >= PingAfter) Control(h, c, KPing);
			}
		}
	}
}
