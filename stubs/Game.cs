// Stand-in for the game's own classes (global namespace, as in its assembly): its language, a plain
// network of two processes on TCP loopback, the Yggdrasil root and the sap extractor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Localization
{
	public static Localization instance { get; } = new();
	public string language = "English";
	public string GetSelectedLanguage() => language;
}

public class ZPackage
{
	private readonly MemoryStream _stream;
	private readonly BinaryWriter _writer;
	private readonly BinaryReader _reader;

	public ZPackage(byte[] data = null)
	{
		_stream = data == null ? new MemoryStream() : new MemoryStream(data);
		_writer = new BinaryWriter(_stream);
		_reader = new BinaryReader(_stream);
	}

	public void Write(bool v) => _writer.Write(v);
	public void Write(int v) => _writer.Write(v);
	public void Write(float v) => _writer.Write(v);
	public bool ReadBool() => _reader.ReadBoolean();
	public int ReadInt() => _reader.ReadInt32();
	public float ReadSingle() => _reader.ReadSingle();
	public byte[] GetArray() => _stream.ToArray();
}

/// <summary> The network: the host listens on Port, a client joins it; messages are handled in Update. </summary>
public class ZNet : MonoBehaviour
{
	public static ZNet instance;
	public static bool server;
	public static int port;
	private TcpListener _listener;

	private void Awake()
	{
		instance = this;
		ZRoutedRpc.instance = new ZRoutedRpc();
		if (!server)
		{
			ZRoutedRpc.instance.AddPeer(new TcpClient(IPAddress.Loopback.ToString(), port));
			return;
		}
		_listener = new TcpListener(IPAddress.Loopback, port);
		_listener.Start();
		port = ((IPEndPoint)_listener.LocalEndpoint).Port;
	}

	public bool IsServer() => server;

	private void Update()
	{
		while (_listener?.Pending() == true)
			ZRoutedRpc.instance.AddPeer(_listener.AcceptTcpClient());
		ZRoutedRpc.instance.Poll();
	}

	private void OnDestroy()
	{
		_listener?.Stop();
		ZRoutedRpc.instance.Close();
		ZRoutedRpc.instance = null;
		instance = null;
	}
}

/// <summary> Calls by name that carry a ZPackage, to one peer or to everybody. </summary>
public class ZRoutedRpc
{
	public const long Everybody = 0;
	public static ZRoutedRpc instance;
	/// <summary> On the host: a peer has joined. </summary>
	public Action<long> OnNewPeer;
	private readonly Dictionary<string, Action<long, ZPackage>> _methods = new();
	private readonly Dictionary<long, TcpClient> _peers = new();
	private long _lastId;

	public void Register(string method, Action<long, ZPackage> handler) => _methods[method] = handler;

	public void InvokeRoutedRPC(long target, string method, ZPackage package)
	{
		foreach (var (id, peer) in _peers)
			if (target == Everybody || target == id)
				try { Send(peer.GetStream(), method, package); }
				catch (IOException) { _peers.Remove(id); }
	}

	internal void AddPeer(TcpClient peer)
	{
		_peers[++_lastId] = peer;
		if (ZNet.instance.IsServer())
			OnNewPeer?.Invoke(_lastId);
	}

	internal void Poll()
	{
		foreach (var (id, peer) in _peers)
			while (peer.Connected && peer.Available > 0)
			{
				var (method, package) = Receive(peer.GetStream());
				if (_methods.TryGetValue(method, out var handler))
					handler(id, package);
			}
	}

	internal void Close()
	{
		foreach (var peer in _peers.Values)
			peer.Close();
	}

	/// <summary> The wire format: the method's name, then the package's length and bytes. </summary>
	public static void Send(Stream stream, string method, ZPackage package)
	{
		var data = package.GetArray();
		var w = new BinaryWriter(stream);
		w.Write(method);
		w.Write(data.Length);
		w.Write(data);
		w.Flush();
	}

	public static (string method, ZPackage package) Receive(Stream stream)
	{
		var r = new BinaryReader(stream);
		return (r.ReadString(), new ZPackage(r.ReadBytes(r.ReadInt32())));
	}
}

/// <summary> The Yggdrasil root: its sap grows back up to its maximum. </summary>
public class ResourceRoot : MonoBehaviour
{
	public float level = 100f, maxLevel = 100f, regenPerSecond = 0.01f;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public float GetMaxLevel() => maxLevel;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public float GetRegenPerSecond() => regenPerSecond;

	/// <summary> False when the root holds less than the amount. </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool RemoveResource(float amount)
	{
		if (level < amount)
			return false;
		level -= amount;
		return true;
	}

	private void Update() => level = Mathf.Min(level + GetRegenPerSecond() * Time.deltaTime, GetMaxLevel());
}

/// <summary> The sap extractor: it takes one unit from its root each period, up to its maximum. </summary>
public class SapCollector : MonoBehaviour
{
	public ResourceRoot root;
	public int level, maxLevel = 10;
	public float secondsPerUnit = 60f;
	private float _timer;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public float GetSecondsPerUnit() => secondsPerUnit;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public int GetMaxLevel() => maxLevel;

	private void Update()
	{
		if (level >= GetMaxLevel())
		{
			_timer = 0f;
			return;
		}
		_timer += Time.deltaTime;
		if (_timer < GetSecondsPerUnit())
			return;
		_timer -= GetSecondsPerUnit();
		if (root != null && root.RemoveResource(1f))
			level++;
	}
}
