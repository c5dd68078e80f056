/*
 * Sends benchmark data to a TCP backend as packets and mirrors messages to the log. Every Send
 * first calls Connect, which returns at once when a writer exists and refuses after a failure.
 * Otherwise Connect connects within Settings.backendTimeout seconds and writes the Version and
 * then the Machine packet before anything else. A connect or write error, or a closed connection
 * noticed in Update, disconnects and sets failed, so later sends are dropped without retrying.
 * Update issues the start command on its first call only.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Sends the benchmark's messages, samples and screenshots as BenchmarkPackets over TCP to the
	/// benchmark backend (BenchmarkSettings.backendServer and backendPort). It connects on the first
	/// send, announcing the protocol version and the machine; when the backend cannot be reached
	/// the messages only go to the log. It gives the Benchmarker its start command on the first frame.
	/// </summary>
	internal class NetworkedBenchmarkController : IBenchmarkController
	{
		TcpClient client;
		BenchmarkPacket.PacketWriter writer;
		/// <summary>
		/// Once true, Connect makes no new attempt; nothing here sets it back to false.
		/// </summary>
		bool failed;
		bool started;

		BenchmarkSettings Settings { get { return Benchmarker.Instance.Settings; } }

		bool Connect()
		{
			// A non-null writer means connected, with the opening packets already sent.
			if (writer != null)
				return true;
			if (failed)
				return false;
			try
			{
				client = new TcpClient();
				var connecting = client.BeginConnect(Settings.backendServer, Settings.backendPort, null, null);
				// The wait bounds the blocking time, and Connected is also checked because the
				// handle is signalled when the attempt fails as well.
				if (!connecting.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Settings.backendTimeout)) || !client.Connected)
					throw new TimeoutException("no answer from the benchmark backend");
				client.EndConnect(connecting);
				writer = new BenchmarkPacket.PacketWriter(client.GetStream());
				// The Version packet goes first, then the Machine packet, before any packet passed
				// to Send.
				writer.WritePacket(new BenchmarkPacket.Version(BenchmarkPacket.PROTOCOL_VERSION));
				writer.WritePacket(new BenchmarkPacket.Machine(SystemInfo.operatingSystem, SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.systemMemorySize,
					SystemInfo.deviceType.ToString(), SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceUniqueIdentifier,
					SystemInfo.graphicsDeviceID, SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceType.ToString(), SystemInfo.graphicsDeviceVendor,
					SystemInfo.graphicsDeviceVendorID, SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsMemorySize, SystemInfo.graphicsShaderLevel));
				return true;
			}
			catch (Exception e)
			{
				LoggingBase<UnityEngine.Object>.Warn("Benchmark backend {0}:{1} not reachable: {2}", Settings.backendServer, Settings.backendPort, e.Message);
				// Closes whatever part of the connection was opened before the error.
				Disconnect();
				failed = true;
				return false;
			}
		}

		void Send(BenchmarkPacket.IPacket packet)
		{
			if (!Connect())
				return;
			try
			{
				writer.WritePacket(packet);
			}
			catch (Exception e)
			{
				LoggingBase<UnityEngine.Object>.Warn("Benchmark backend connection lost: {0}", e.Message);
				Disconnect();
				failed = true;
			}
		}

		public void SendMessage(string message, params object[] args)
		{
			// Formats only when arguments are given, so a message such as "{x" with no arguments
			// is sent as it is instead of making string.Format throw.
			var text = args.Length > 0 ? string.Format(message, args) : message;
			LoggingBase<UnityEngine.Object>.Info("Benchmark: {0}", text);
			Send(new BenchmarkPacket.Message(text));
		}

		public void SendBenchmark(string scene, int totalSamples)
		{
			var settings = Settings;
			// An empty buildOverwrite falls back to GitHashHead; an empty sceneAlias likewise
			// falls back to the scene name.
			var build = string.IsNullOrEmpty(settings.buildOverwrite) ? global::Utils.GitHashHead : settings.buildOverwrite;
			Send(new BenchmarkPacket.Benchmark(Application.platform.ToString(), build, string.IsNullOrEmpty(settings.sceneAlias) ? scene : settings.sceneAlias,
				Debug.isDebugBuild, settings.preset, settings.savegame, totalSamples, Application.unityVersion));
		}

		public void SendTerrains(string scene, IList<EvilTerrain> terrains)
		{
			// Each terrain packet carries the terrain's index in the list.
			for (int i = 0; i < terrains.Count; i++)
				Send(new BenchmarkPacket.Terrain(scene, i, terrains[i].name, terrains[i] is InsideTerrain));
		}

		public void SendSample(int terrain, float x, float y, float frameTimeMin, float frameTimeMax, float frameTimeAvg, float frameTimeMed, float frameTimeMedSmooth)
		{
			Send(new BenchmarkPacket.Sample(terrain, x, y, frameTimeMin, frameTimeMax, frameTimeAvg, frameTimeMed, frameTimeMedSmooth));
		}

		public void SendScreenshot(string scene, int terrain, float x, float y, byte[] screenshot)
		{
			Send(new BenchmarkPacket.Screenshot(scene, terrain, x, y, screenshot));
		}

		public void SendProgress(float value)
		{
			Send(new BenchmarkPacket.Progress(value));
		}

		public void SendProfilerData(byte[] log, byte[] logData)
		{
			Send(new BenchmarkPacket.ProfilerData(log, logData));
		}

		/// <summary>Starts the run once (no command comes from the backend); notices a backend that went away, so the next send reports it once.</summary>
		public void Update()
		{
			if (!started)
			{
				started = true;
				Benchmarker.Instance.ProcessCommand(Benchmarker.Command.start);
			}
			// Setting failed here means the loss is logged once and later sends are dropped
			// quietly.
			if (writer != null && !writer.CheckConnection())
			{
				LoggingBase<UnityEngine.Object>.Warn("Benchmark backend closed the connection");
				Disconnect();
				failed = true;
			}
		}

		public void Disconnect()
		{
			// Disconnect alone leaves failed unchanged, so after a direct call the next Send
			// connects again.
			writer = null;
			if (client != null)
				client.Close();
			client = null;
		}
	}
}
