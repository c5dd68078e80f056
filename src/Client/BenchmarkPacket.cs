/*
 * Frames benchmark messages for a socket link between the benchmark client and its backend.
 * PacketWriter serializes an IPacket into a reusable buffer as one type byte followed by the
 * packet's fields. It then sends a 4-byte big-endian length, which covers the type byte and body,
 * followed by that buffer. PacketReader collects incoming bytes and runs a state machine over
 * length, type and body, queueing parsed packets for TryReadPacket. ParsePacket reads fields in
 * the order each Serialize writes them. Types listed in StreamingPackets skip whole-body
 * buffering: a fresh IPacketReader takes their bytes in chunks as they arrive, and the
 * PacketReaderInstantiated event lets a subscriber configure it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Seltalia.Client {
  internal static class BenchmarkPacket {
    /// <summary>
    /// Each member's position is its wire id, written as one byte by PacketWriter and cast back in
    /// PacketReader.Feed, so reordering or inserting members changes the protocol.
    /// </summary>
    public enum PacketType {
      Version,
      Message,
      Machine,
      Benchmark,
      Terrain,
      Sample,
      Screenshot,
      Progress,
      ProfilerData,

      Unknown, // Must always be the last packet type.
    }

    public const int PROTOCOL_VERSION = 5;

    /// <summary>
    /// Types whose payloads PacketReader hands to a per-packet reader made by these factories
    /// instead of buffering the whole body; ProfilerData is the only entry.
    /// </summary>
    private static readonly Dictionary<PacketType, Func<IPacketReader>> StreamingPackets = new Dictionary<PacketType, Func<IPacketReader>>() {
      {
        PacketType.ProfilerData,
        () => new ProfilerDataReader()
      }
    };

    public interface IPacket {
      PacketType PacketType { get; }
      void Serialize(BinaryWriter binaryWriter);
    }

    public interface IPacketReader : IDisposable {
      /// <summary>
      /// Pulls bytes through reader(count), which removes them from the caller's buffer; available
      /// is how many are buffered now. Returns false when more data is needed, keeping its position
      /// for the next call, and true once the packet's bytes are all consumed, with packet possibly
      /// null.
      /// </summary>
      bool TryRead(Func<int, byte[]> reader, int available, out IPacket packet);
    }

    /// <summary>
    /// Fixes the PacketType at construction so PacketWriter can emit the type byte before calling
    /// Serialize.
    /// </summary>
    public abstract class AbstractPacket : IPacket {
      public PacketType PacketType { get; private set; }

      protected AbstractPacket(PacketType packetType) {
        PacketType = packetType;
      }

      public abstract void Serialize(BinaryWriter w);
    }

    public class Version : AbstractPacket {
      public readonly int Value;

      public Version(int value) : base(PacketType.Version) {
        Value = value;
      }

      public override void Serialize(BinaryWriter w) {
        w.Write(Value);
      }
    }

    public class Message : AbstractPacket {
      public readonly string Value;

      public Message(string value) : base(PacketType.Message) {
        Value = value;
      }

      public override void Serialize(BinaryWriter w) {
        w.Write(Value);
      }
    }

    public class Machine : AbstractPacket {
      public readonly string OperatingSystem;
      public readonly string ProcessorType;
      public readonly int ProcessorCount;
      public readonly int SystemMemorySize;
      public readonly string DeviceType;
      public readonly string DeviceModel;
      public readonly string DeviceName;
      public readonly string DeviceUniqueIdentifier;
      public readonly int GraphicsDeviceID;
      public readonly string GraphicsDeviceName;
      public readonly string GraphicsDeviceType;
      public readonly string GraphicsDeviceVendor;
      public readonly int GraphicsDeviceVendorID;
      public readonly string GraphicsDeviceVersion;
      public readonly int GraphicsMemorySize;
      public readonly int GraphicsShaderLevel;

      public Machine(string operatingSystem,
          string processorType,
          int processorCount,
          int systemMemorySize,
          string deviceType,
          string deviceModel,
          string deviceName,
          string deviceUniqueIdentifier,
          int graphicsDeviceID,
          string graphicsDeviceName,
          string graphicsDeviceType,
          string graphicsDeviceVendor,
          int graphicsDeviceVendorID,
          string graphicsDeviceVersion,
          int graphicsMemorySize,
          int graphicsShaderLevel) : base(PacketType.Machine) {
        OperatingSystem = operatingSystem;
        ProcessorType = processorType;
        ProcessorCount = processorCount;
        SystemMemorySize = systemMemorySize;
        DeviceType = deviceType;
        DeviceModel = deviceModel;
        DeviceName = deviceName;
        DeviceUniqueIdentifier = deviceUniqueIdentifier;
        GraphicsDeviceID = graphicsDeviceID;
        GraphicsDeviceName = graphicsDeviceName;
        GraphicsDeviceType = graphicsDeviceType;
        GraphicsDeviceVendor = graphicsDeviceVendor;
        GraphicsDeviceVendorID = graphicsDeviceVendorID;
        GraphicsDeviceVersion = graphicsDeviceVersion;
        GraphicsMemorySize = graphicsMemorySize;
        GraphicsShaderLevel = graphicsShaderLevel;
      }

      /// <summary>
      /// Strings go through WriteSafe so null fields become empty strings; the order here must
      /// match the Machine case in PacketReader.ParsePacket.
      /// </summary>
      public override void Serialize(BinaryWriter w) {
        w.WriteSafe(OperatingSystem);
        w.WriteSafe(ProcessorType);
        w.Write(ProcessorCount);
        w.Write(SystemMemorySize);
        w.WriteSafe(DeviceType);
        w.WriteSafe(DeviceModel);
        w.WriteSafe(DeviceName);
        w.WriteSafe(DeviceUniqueIdentifier);
        w.Write(GraphicsDeviceID);
        w.WriteSafe(GraphicsDeviceName);
        w.WriteSafe(GraphicsDeviceType);
        w.WriteSafe(GraphicsDeviceVendor);
        w.Write(GraphicsDeviceVendorID);
        w.WriteSafe(GraphicsDeviceVersion);
        w.Write(GraphicsMemorySize);
        w.Write(GraphicsShaderLevel);
      }
    }

    public class Benchmark : AbstractPacket {
      public readonly string Platform;
      public readonly string Build;
      public readonly string Scene;
      public readonly bool IsDebugBuild;
      public readonly string Preset;
      public readonly string Savegame;
      public readonly int TotalSamples;
      public readonly string UnityVersion;

      public Benchmark(string platform, string build, string scene, bool isDebugBuild, string preset, string savegame, int totalSamples, string unityVersion) : base(PacketType.Benchmark) {
        Platform = platform;
        Build = build;
        Scene = scene;
        IsDebugBuild = isDebugBuild;
        Preset = preset;
        Savegame = savegame;
        TotalSamples = totalSamples;
        UnityVersion = unityVersion;
      }

      /// <summary>
      /// Order must match ParsePacket, which reads the first three strings strictly and the rest
      /// with TryRead, so a shorter payload still yields a Benchmark with defaults.
      /// </summary>
      public override void Serialize(BinaryWriter w) {
        w.WriteSafe(Platform);
        w.WriteSafe(Build);
        w.WriteSafe(Scene);
        w.Write(IsDebugBuild);
        w.WriteSafe(Preset);
        w.WriteSafe(Savegame);
        w.Write(TotalSamples);
        w.WriteSafe(UnityVersion);
      }
    }

    public class Terrain : AbstractPacket {
      public readonly string Scene;
      public readonly int TerrainIndex;
      public readonly string TerrainName;
      public readonly bool IsInsideTerrain;

      public Terrain(string scene, int terrainIndex, string terrainName, bool isInsideTerrain) : base(PacketType.Terrain) {
        Scene = scene;
        TerrainIndex = terrainIndex;
        TerrainName = terrainName;
        IsInsideTerrain = isInsideTerrain;
      }

      public override void Serialize(BinaryWriter w) {
        w.WriteSafe(Scene);
        w.Write(TerrainIndex);
        w.WriteSafe(TerrainName);
        w.Write(IsInsideTerrain);
      }
    }

    public class Sample : AbstractPacket {
      public readonly int Terrain;
      public readonly float X;
      public readonly float Y;
      public readonly float FrameTimeMin;
      public readonly float FrameTimeMax;
      public readonly float FrameTimeAvg;
      public readonly float FrameTimeMed;
      public readonly float FrameTimeMedSmooth;

      public Sample(int terrain, float x, float y, float frameTimeMin, float frameTimeMax, float frameTimeAvg, float frameTimeMed, float frameTimeMedSmooth) : base(PacketType.Sample) {
        Terrain = terrain;
        X = x;
        Y = y;
        FrameTimeMin = frameTimeMin;
        FrameTimeMax = frameTimeMax;
        FrameTimeAvg = frameTimeAvg;
        FrameTimeMed = frameTimeMed;
        FrameTimeMedSmooth = frameTimeMedSmooth;
      }

      /// <summary>
      /// The receiver reads the last float with TryReadSingle, defaulting to -1 when it is absent.
      /// </summary>
      public override void Serialize(BinaryWriter w) {
        w.Write(Terrain);
        w.Write(X);
        w.Write(Y);
        w.Write(FrameTimeMin);
        w.Write(FrameTimeMax);
        w.Write(FrameTimeAvg);
        w.Write(FrameTimeMed);
        w.Write(FrameTimeMedSmooth);
      }
    }

    public class Screenshot : AbstractPacket {
      public readonly string Scene;
      public readonly int Terrain;
      public readonly float X;
      public readonly float Y;
      public readonly byte[] EncodedPNG;

      public Screenshot(string scene, int terrain, float x, float y, byte[] encodedPNG) : base(PacketType.Screenshot) {
        Scene = scene;
        Terrain = terrain;
        X = x;
        Y = y;
        EncodedPNG = encodedPNG;
      }

      /// <summary>
      /// The PNG bytes are prefixed with their int length so ReadByteArray can size them;
      /// EncodedPNG must not be null here.
      /// </summary>
      public override void Serialize(BinaryWriter w) {
        w.WriteSafe(Scene);
        w.Write(Terrain);
        w.Write(X);
        w.Write(Y);
        w.Write(EncodedPNG.Length);
        w.Write(EncodedPNG);
      }
    }

    public class Progress : AbstractPacket {
      public readonly float Value;

      public Progress(float value) : base(PacketType.Progress) {
        Value = value;
      }

      public override void Serialize(BinaryWriter w) {
        w.Write(Value);
      }
    }

    public class ProfilerData : AbstractPacket {
      public readonly byte[] Log;
      public readonly byte[] LogData;

      public ProfilerData(byte[] log, byte[] logData) : base(PacketType.ProfilerData) {
        Log = log;
        LogData = logData;
      }

      /// <summary>
      /// Each blob is prefixed by its int length; ProfilerDataReader reads these two lengths with
      /// BitConverter and streams each blob in turn.
      /// </summary>
      public override void Serialize(BinaryWriter w) {
        w.Write(Log.Length);
        w.Write(Log);
        w.Write(LogData.Length);
        w.Write(LogData);
      }
    }

    /// <summary>
    /// Receives a ProfilerData payload incrementally, copying the log and log-data blobs into the
    /// files given by Configure; a blob whose path is null is read and dropped. A length of -1
    /// means its prefix has not been read yet; after that it counts the bytes still to come.
    /// </summary>
    public class ProfilerDataReader : IDisposable, IPacketReader {
      private string logPath; 
      private Stream logStream;
      private int logLength = -1;
      private string logDataPath;
      private Stream logDataStream;
      private int logDataLength = -1;

      public ProfilerDataReader() {
      }

      /// <summary>
      /// Must run before the first bytes arrive, which PacketReader allows through its
      /// PacketReaderInstantiated event; a path set later only matters if its stream has not been
      /// opened yet.
      /// </summary>
      public void Configure(string logPath, string logDataPath) {
        this.logPath = logPath;
        this.logDataPath = logDataPath;
      }

      public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Closes whichever output files were opened; PacketReader calls Dispose as soon as TryRead
      /// returns true.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
        if (disposing) {
          if (logStream != null) {
            logStream.Dispose();
          }
          if (logDataStream != null) {
            logDataStream.Dispose();
          }
        }
      }

      /// <summary>
      /// Works through four stages in order: log length, log bytes, data length, data bytes. It
      /// returns false as soon as the buffered bytes run out and resumes at the same stage on the
      /// next call. Example: a 3000-byte log with 1024 bytes available reads the 4-byte length,
      /// writes 1020 bytes and returns false with logLength 1980.
      /// </summary>
      public bool TryRead(Func<int, byte[]> r, int available, out IPacket packet) {
        // Stays null on success too, so PacketReader queues nothing for this type; the content
        // ends up only in the files.
        packet = null;
        if (logLength < 0) {
          if (available < 4) {
            return false;
          } else {
            // The length is read in host byte order, unlike the big-endian frame header.
            logLength = BitConverter.ToInt32(r(4), 0);
            available -= 4;
          }
        }
        // A zero-length log skips straight to the data length.
        if (logLength > 0) {
          // Takes at most what is buffered, so one blob can span many Feed calls.
          byte[] bytes = r(Math.Min(available, logLength));
          available -= bytes.Length;
          logLength -= bytes.Length;
          // Opens the file lazily on the first chunk, and only if a path was configured.
          if (logStream == null && logPath != null) {
            logStream = File.OpenWrite(logPath);
          }
          if (logStream != null) {
            logStream.Write(bytes, 0, bytes.Length);
          }
          if (logLength > 0) {
            return false;
          }
        }
        // Reached only once the log blob is complete.
        if (logDataLength < 0) {
          if (available < 4) {
            return false;
          } else {
            logDataLength = BitConverter.ToInt32(r(4), 0);
            available -= 4;
          }
        }
        if (logDataLength > 0) {
          byte[] bytes = r(Math.Min(available, logDataLength));
          available -= bytes.Length;
          logDataLength -= bytes.Length;
          if (logDataStream == null && logDataPath != null) {
            logDataStream = File.OpenWrite(logDataPath);
          }
          if (logDataStream != null) {
            logDataStream.Write(bytes, 0, bytes.Length);
          }
          if (logDataLength > 0) {
            return false;
          }
        }
        // Both blobs are fully consumed; the caller resets its frame state and disposes this
        // reader.
        return true;
      }
    }

    /// <summary>
    /// Turns a byte stream into packets. Feed appends bytes to packetBuffer and advances a state
    /// machine through header, type byte and body. Finished packets wait in a queue until
    /// TryReadPacket takes them. Only the event accessors take a lock.
    /// </summary>
    public class PacketReader {
      public delegate void PacketReaderInstantiatedEventHandler(IPacketReader reader);
      public event PacketReaderInstantiatedEventHandler PacketReaderInstantiated {
        add {
          // OnPacketReaderInstantiated reads the delegate into a local once, so an unsubscription
          // on another thread cannot null it between the check and the call.
          lock (this) {
            _PacketReaderInstantiated += value;
          }
        }
        remove {
          lock (this) {
            _PacketReaderInstantiated -= value;
          }
        }
      }
      private PacketReaderInstantiatedEventHandler _PacketReaderInstantiated;

      private readonly System.Net.Sockets.NetworkStream stream;
      /// <summary>
      /// Non-null only while a streaming packet is in progress.
      /// </summary>
      private IPacketReader packetReader;

      /// <summary>
      /// Body length still expected (frame size minus the type byte); -1 means the header has not
      /// been read.
      /// </summary>
      private int packetLength = -1;
      /// <summary>
      /// Unknown doubles as the marker for a type byte not yet read.
      /// </summary>
      private PacketType packetType = PacketType.Unknown;
      /// <summary>
      /// Holds received bytes not yet consumed; ReadBytes removes them from the front.
      /// </summary>
      private MemoryStream packetBuffer = new MemoryStream();
      private readonly byte[] readBuffer = new byte[1024];
      private readonly Queue<IPacket> packets = new Queue<IPacket>();

      public PacketReader(System.Net.Sockets.NetworkStream stream) {
        this.stream = stream;
      }

      /// <summary>
      /// Never touches the socket; call Feed first to pull in data.
      /// </summary>
      public bool TryReadPacket(out IPacket packet) {
        if (packets.Count > 0) {
          packet = packets.Dequeue();
          return true;
        } else {
          packet = null;
          return false;
        }
      }

      /// <summary>
      /// Drains what the NetworkStream already holds in 1 KB reads and stops when DataAvailable is
      /// false or Read returns 0, so it does not wait for more data.
      /// </summary>
      public void Feed() {
        while (stream.DataAvailable) {
          int n = stream.Read(readBuffer, 0, readBuffer.Length);
          if (n == 0) {
            break;
          }
          Feed(readBuffer, 0, n);
        }
      }

      /// <summary>
      /// Loops while bytes remain, handling as many packets as the buffer holds and breaking out
      /// when the current stage lacks data. State persists between calls, so a header or body split
      /// across calls resumes where it stopped.
      /// </summary>
      public void Feed(byte[] data, int offset, int length) {
        packetBuffer.Write(data, offset, length);
        while (packetBuffer.Length > 0) {
          if (packetLength < 0) {
            if (packetBuffer.Length >= 4) {
              byte[] channelSize = ReadBytes(4);
              // Headers are big-endian on the wire, matching PacketWriter, so the bytes are
              // reversed on little-endian hosts before BitConverter reads them.
              if (BitConverter.IsLittleEndian) {
                Array.Reverse(channelSize);
              }
              // The header counts the type byte too, so one is subtracted. Example: a Version
              // frame is 1 type byte plus a 4-byte int, giving header 5 and packetLength 4. The
              // empty frame from CheckConnection has header 0, giving -1, so the loop just reads
              // the next header.
              packetLength = BitConverter.ToInt32(channelSize, 0) - 1;
              if (packetLength == 0) {
                packetLength = -1;
                packetType = PacketType.Unknown;
              }
            } else {
              break;
            }
          } else if (packetType == PacketType.Unknown) {
            if (packetBuffer.Length >= 1) {
              packetType = (PacketType)ReadBytes(1)[0];
            } else {
              break;
            }
          } else {
            Func<IPacketReader> createReader = null;
            // Streaming types ignore packetLength; their reader decides where the payload ends.
            var streaming = packetBuffer.Length > 0 && StreamingPackets.TryGetValue(packetType, out createReader);
            if (streaming) {
              if (packetReader == null) {
                // Each streaming packet gets a new reader, and subscribers see it before it
                // receives any bytes, which is when ProfilerDataReader must be configured.
                packetReader = createReader();
                OnPacketReaderInstantiated(packetReader);
              }
              // ReadBytes is passed as the pull function, so the streaming reader consumes
              // straight from packetBuffer.
              if (packetReader.TryRead(ReadBytes, (int)packetBuffer.Length, out var packet)) {
                if (packet != null) {
                  packets.Enqueue(packet);
                }
                packetLength = -1;
                packetType = PacketType.Unknown;
                // Returns to the header stage and disposes the reader, closing any files it
                // opened.
                packetReader.Dispose();
                packetReader = null;
              } else {
                // More bytes are needed; the reader keeps its progress for the next Feed.
                break;
              }
            } else if (packetBuffer.Length >= packetLength) {
              byte[] packetData = ReadBytes(packetLength);
              if (packetType == PacketType.ProfilerData) {
                packetData = null;
              }
              // ParsePacket switches on the packetType field, so it must run before the state is
              // reset below.
              IPacket packet = ParsePacket(packetData);
              if (packet != null) {
                packets.Enqueue(packet);
              }
              packetLength = -1;
              packetType = PacketType.Unknown;
            } else {
              break;
            }
          }
        }
      }

      /// <summary>
      /// Copies the whole buffer, writes the unread tail back into it and returns the first n
      /// bytes; if fewer than n are buffered, the result keeps length n with a zeroed tail. Each
      /// call costs the full buffered size.
      /// </summary>
      private byte[] ReadBytes(int n) {
        byte[] b = new byte[n];
        byte[] data = packetBuffer.ToArray();
        n = Math.Min(n, data.Length);
        packetBuffer.SetLength(0);
        packetBuffer.Write(data, n, data.Length - n);
        Array.Copy(data, b, n);
        return b;
      }

      /// <summary>
      /// Reads fields in exactly the order the matching Serialize writes them. It returns null for
      /// a null payload, for ProfilerData and for unknown types, and Feed does not queue those. A
      /// body too short for a strict Read* call throws EndOfStreamException out of Feed.
      /// </summary>
      private IPacket ParsePacket(byte[] data) {
        if (data == null) {
          return null;
        }
        BinaryReader r = new BinaryReader(new MemoryStream(data));
        switch (packetType) {
        case PacketType.Version:
          return new Version(r.ReadInt32());
        case PacketType.Machine:
          return new Machine(r.ReadString(), r.ReadString(), r.ReadInt32(), r.ReadInt32(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadInt32(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadInt32(), r.ReadString(), r.ReadInt32(), r.ReadInt32());
        case PacketType.Message:
          return new Message(r.ReadString());
        case PacketType.Benchmark:
          // Fields after the third string use TryRead, so a payload that ends early still parses,
          // taking false, "", -1 and "" as defaults.
          return new Benchmark(r.ReadString(), r.ReadString(), r.ReadString(), r.TryReadBoolean(), r.TryReadString(), r.TryReadString(), r.TryReadInt32(), r.TryReadString());
        case PacketType.Terrain:
          return new Terrain(r.ReadString(), r.ReadInt32(), r.ReadString(), r.ReadBoolean());
        case PacketType.Sample:
          // Only the last float is optional, defaulting to -1.
          return new Sample(r.ReadInt32(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.TryReadSingle());
        case PacketType.Screenshot:
          return new Screenshot(r.ReadString(), r.ReadInt32(), r.ReadSingle(), r.ReadSingle(), ReadByteArray(r));
        case PacketType.Progress:
          return new Progress(r.ReadSingle());
        case PacketType.ProfilerData:
          return null; // Streaming packet (handled separately)
        default:
          System.Console.WriteLine("Unknown packet type {0} received!", packetType);
          return null;
        }
      }

      /// <summary>
      /// Mirrors Screenshot.Serialize: an int length, then the bytes. A negative length throws, and
      /// a length past the payload end is cut to what remains.
      /// </summary>
      private static byte[] ReadByteArray(BinaryReader r) {
        var length = r.ReadInt32();
        if (length < 0) {
          throw new InvalidDataException("Negative byte array length " + length + ".");
        }
        long remaining = r.BaseStream.Length - r.BaseStream.Position;
        return r.ReadBytes((int)Math.Min(length, remaining));
      }

      /// <summary>
      /// Reads an int count and calls c that many times; the list's initial capacity is capped by
      /// the remaining byte count, so a large count does not preallocate a huge list.
      /// </summary>
      private static T[] ReadArray<T>(BinaryReader r, Func<T> c) {
        var length = r.ReadInt32();
        if (length < 0) {
          throw new InvalidDataException("Negative array length " + length + ".");
        }
        long remaining = r.BaseStream.Length - r.BaseStream.Position;
        var result = new List<T>((int)Math.Min(length, remaining));
        for (int i = 0; i < length; ++i) {
          result.Add(c());
        }
        return result.ToArray();
      }

      private void OnPacketReaderInstantiated(IPacketReader reader) {
        var e = _PacketReaderInstantiated;
        if (e != null) {
          e(reader);
        }
      }
    }

    /// <summary>
    /// Sends packets on a stream; one MemoryStream and BinaryWriter are reused for every packet, so
    /// calls on one instance must not overlap.
    /// </summary>
    public class PacketWriter {
      private readonly Stream stream;
      private readonly MemoryStream memoryStream;
      private readonly BinaryWriter binaryWriter;
      private readonly byte[] copyBuffer = new byte[1024];

      public PacketWriter(Stream stream) {
        this.stream = stream;
        memoryStream = new MemoryStream();
        binaryWriter = new BinaryWriter(memoryStream);
      }

      public void WritePacket(IPacket packet) {
        // Clears the previous packet; the type byte goes first, ahead of the fields.
        memoryStream.SetLength(0);
        memoryStream.WriteByte((byte)packet.PacketType);
        packet.Serialize(binaryWriter);
        // Flushes so every byte Serialize wrote is in memoryStream before its length is taken.
        binaryWriter.Flush();
        WritePacket();
      }

      /// <summary>
      /// Sends an empty frame, a zero header with no body, which PacketReader skips; any exception
      /// from the stream, such as from a closed socket, yields false.
      /// </summary>
      public bool CheckConnection() {
        try {
          memoryStream.SetLength(0);
          WritePacket();
        } catch {
          return false;
        }
        return true;
      }

      private void WritePacket() {
        // Rewinds for the copy loop below; the length counts everything from the type byte on.
        memoryStream.Position = 0;
        // Sent big-endian, so reversed on little-endian hosts. Example: a 5-byte Version packet
        // goes out with header bytes 00 00 00 05.
        byte[] channelSize = BitConverter.GetBytes((int)memoryStream.Length);
        if (BitConverter.IsLittleEndian) {
          Array.Reverse(channelSize);
        }
        stream.Write(channelSize, 0, channelSize.Length);
        int n = 0;
        while ((n = memoryStream.Read(copyBuffer, 0, copyBuffer.Length)) > 0) {
          stream.Write(copyBuffer, 0, n);
        }
        // Flushes so the frame leaves now rather than waiting in a stream buffer.
        stream.Flush();
      }
    }
  }
}
