namespace De.Lantavo.Ipc
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Pipes;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.Serialization;
  using System.Threading;
  using System.Xml;
  using De.Lantavo.Common;

  /// <summary>
  /// Common part of both ends of an IPC channel: a named pipe that carries
  /// <see cref="LantavoIpcCommandBase"/> messages, each one a frame of a 4-byte length and the
  /// message serialised with the data contract serializer (binary XML). A listening thread reads
  /// the frames and raises <see cref="DataReceived"/> for each one; a broken or closed pipe raises
  /// <see cref="ConnectionFailed"/> once.
  /// </summary>
  public abstract class LantavoIpcChannelBase : IDisposable
  {
    /// <summary>
    /// In and out buffer size of the pipe.
    /// </summary>
    protected const int BufferSize = 64 * 1024;

    private static readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(LantavoIpcCommandBase), new DataContractSerializerSettings
                                                                                                                          {
                                                                                                                            PreserveObjectReferences = true,
                                                                                                                            DataContractResolver = new LantavoIpcTypeResolver(),
                                                                                                                            MaxItemsInObjectGraph = int.MaxValue
                                                                                                                          });

    private readonly object _writeLock = new object();
    private Thread _listeningThread;
    private int _connectionFailedRaised;
    private bool _disposed;

    /// <summary>
    /// Name of the pipe.
    /// </summary>
    public string PipeId { get; protected set; }

    /// <summary>
    /// The connected pipe; null until a connection has been made.
    /// </summary>
    protected PipeStream Pipe { get; set; }

    /// <summary>
    /// Set while the channel is shut down on purpose; messages and the end of the pipe are then
    /// no longer reported.
    /// </summary>
    protected bool ClientProcessIsClosing { get; set; }

    /// <summary>
    /// Fires on the listening thread for every message received.
    /// </summary>
    public event EventHandler<LantavoDataReceivedEventArgs> DataReceived;

    /// <summary>
    /// Fires once when the connection could not be made or has ended.
    /// </summary>
    public event EventHandler<LantavoIpcErrorEventArgs> ConnectionFailed;

    /// <summary>
    /// Creates the pipe and waits for (or makes) the connection; sets <see cref="Pipe"/> on success.
    /// </summary>
    protected abstract void CreateAndConnectPipe();

    protected void OnDataReceived(LantavoDataReceivedEventArgs e)
    {
      LantavoNewToolsPortable.Raise(DataReceived, this, e);
    }

    protected void OnConnectionFailed(LantavoIpcErrorEventArgs e)
    {
      if (Interlocked.Exchange(ref _connectionFailedRaised, 1) == 0)
      {
        LantavoNewToolsPortable.Raise(ConnectionFailed, this, e);
      }
    }

    /// <summary>
    /// Starts the thread that connects the pipe and then reads it until it ends.
    /// </summary>
    protected void StartListeningThread()
    {
      _listeningThread = new Thread(Listen) { IsBackground = true, Name = "IPC " + PipeId };
      _listeningThread.Start();
    }

    private void Listen()
    {
      CreateAndConnectPipe();
      PipeStream pipe = Pipe;
      if (pipe == null)
      {
        return;
      }

      Exception error = null;
      try
      {
        while (!_disposed)
        {
          byte[] data = pipe.ReadAll();
          // No message is ever empty: an empty frame is what ReadAll returns once the other end
          // has closed the pipe.
          if (data.Length == 0)
          {
            LantavoTracer.TraceInfo("IPC pipe {0} has been closed by the other side.", PipeId);
            break;
          }

          LantavoIpcCommandBase command = Deserialize(data);
          if (!ClientProcessIsClosing)
          {
            OnDataReceived(new LantavoDataReceivedEventArgs(command));
          }
        }
      }
      catch (IOException exception)
      {
        error = exception;
      }
      catch (ObjectDisposedException exception)
      {
        error = exception;
      }
      catch (SerializationException exception)
      {
        error = exception;
      }
      catch (InvalidOperationException exception)
      {
        error = exception;
      }

      if (error != null)
      {
        LantavoTracer.TraceException(error);
      }

      if (!ClientProcessIsClosing && !_disposed)
      {
        OnConnectionFailed(new LantavoIpcErrorEventArgs(error));
      }
    }

    /// <summary>
    /// Sends one message. A pipe that is not (or no longer) connected is reported through
    /// <see cref="ConnectionFailed"/>.
    /// </summary>
    public void SendCommand(LantavoIpcCommandBase command)
    {
      if (command == null)
      {
        throw new ArgumentNullException(nameof(command));
      }

      byte[] data = Serialize(command);
      try
      {
        lock (_writeLock)
        {
          PipeStream pipe = Pipe;
          if (pipe == null || !pipe.IsConnected)
          {
            throw new IOException(LantavoNewToolsPortable.InvariantGuardedFormat("IPC pipe {0} is not connected.", PipeId));
          }

          pipe.WriteAll(data);
          pipe.Flush();
        }
      }
      catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
      {
        LantavoTracer.TraceException(exception);
        if (!ClientProcessIsClosing && !_disposed)
        {
          OnConnectionFailed(new LantavoIpcErrorEventArgs(exception));
        }
      }
    }

    /// <summary>
    /// Serialises a message into the payload of one frame.
    /// </summary>
    public static byte[] Serialize(LantavoIpcCommandBase command)
    {
      using (MemoryStream stream = new MemoryStream())
      {
        using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
        {
          _serializer.WriteObject(writer, command);
        }

        return stream.ToArray();
      }
    }

    /// <summary>
    /// Reads a message from the payload of one frame.
    /// </summary>
    public static LantavoIpcCommandBase Deserialize(byte[] data)
    {
      using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(data, XmlDictionaryReaderQuotas.Max))
      {
        return (LantavoIpcCommandBase)_serializer.ReadObject(reader);
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      _disposed = true;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Names every type that is not known to the serializer by its full name and assembly, so both
    /// ends - which load the same assemblies - can send any message, model object or exception
    /// without a list of known types.
    /// </summary>
    private sealed class LantavoIpcTypeResolver : DataContractResolver
    {
      private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

      public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
      {
        if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
        {
          return true;
        }

        XmlDictionary dictionary = new XmlDictionary();
        typeName = dictionary.Add(type.FullName);
        typeNamespace = dictionary.Add("urn:" + type.Assembly.GetName().Name);
        return true;
      }

      public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
      {
        if (typeNamespace != null && typeNamespace.StartsWith("urn:", StringComparison.Ordinal))
        {
          string key = typeName + ", " + typeNamespace.Substring(4);
          lock (_types)
          {
            if (!_types.TryGetValue(key, out Type type))
            {
              type = Type.GetType(key, false) ?? AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(typeName, false)).FirstOrDefault(x => x != null);
              _types[key] = type;
            }

            if (type != null)
            {
              return type;
            }
          }
        }

        return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
      }
    }
  }
}
