/*
 * Reaches the scan service out of process over a streamed WCF net.tcp channel and manages that
 * channel's lifetime. All proxy calls are serialized under one lock. A successful call marks the
 * connection Connected. Any exception aborts the channel, builds a new one and marks the
 * connection Disconnected, so callers get a default value instead of an exception. Starting and
 * stopping the Windows service goes through the injected service helper.
 */
using System;
using System.IO.Compression;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;
using Ninject;

namespace De.Lantavo.Client.Common.Controllers
{
  public class LantavoScanControllerExternal : LantavoScanControllerBase
  {
    private const string _scanServiceName = "LantavoScanService";
    /// <summary>
    /// Kept for the controller's lifetime and reused to create new channels after a failure; it is
    /// set to null on dispose.
    /// </summary>
    private ChannelFactory<ILantavoScanService> _channelFactory;
    private readonly object _serviceCallLock;
    private readonly ILantavoServiceHelper _serviceHelper;
    private bool _disposed;

    #region Constructor

    public LantavoScanControllerExternal(
      ILantavoScanPreviewUpdateManager scanPreviewUpdateManager,
      ILantavoScannerController scannerController,
      ILantavoServiceHelper serviceHelper)
      : base(scanPreviewUpdateManager, scannerController)
    {
      _serviceHelper = serviceHelper ?? throw new ArgumentNullException(nameof(serviceHelper));
      // Starts as Disconnected, so the first successful call in DoSetActiveScanner below is a
      // change to Connected, which makes This_PropertyChanged send the active scanner once more.
      ScanServiceConnectionStatus = ConnectionState.Disconnected;
      _serviceCallLock = new object();
      CreateChannelFactoryAndChannel();
      DoSetActiveScanner();
    }

    #endregion Constructor

    #region ILantavoScanController

    /// <summary>
    ///   Stop windows service for scan
    /// </summary>
    public override void StopScanService()
    {
      // Blocks the caller while the helper stops the service, passing a 60-second timeout.
      var isStopped = _serviceHelper.StopService(_scanServiceName, TimeSpan.FromSeconds(60));
      LantavoTracer.TraceInfo("Scan service stopped {0}", isStopped ? "successfully" : "with failure");
    }

    /// <summary>
    ///   Start windows service for scan
    /// </summary>
    public override void StartScanService()
    {
      // Starting runs on a worker task, so the caller is not held while the helper waits for the
      // service with a 60-second timeout.
      Task.Run(() =>
      {
        var isStarted = _serviceHelper.StartService(_scanServiceName, TimeSpan.FromSeconds(60));
        LantavoTracer.TraceInfo("Scan service started {0}", isStarted ? "successfully" : "with failure");
      }).WaitNot("LantavoScanController.StartScanService");
    }

    #endregion ILantavoScanController

    #region LantavoScanService communication

    private void CreateChannelFactoryAndChannel()
    {
      CreateChannelFactory();
      CreateChannel();
    }

    private void CreateChannelFactory()
    {
      if (_channelFactory == null)
      {
        // Streamed transfer, a very large receive limit and 10-minute send and receive timeouts
        // let long scans and large image streams pass over a single call.
        var binding = new NetTcpBinding {
          MaxReceivedMessageSize = Int64.MaxValue,
          MaxBufferSize = 0x40000,
          MaxBufferPoolSize = (4 * 1024 * 1024) / 2,
          ReceiveTimeout = TimeSpan.FromMinutes(10),
          SendTimeout = TimeSpan.FromMinutes(10),
          TransferMode = TransferMode.Streamed,
        };

        binding.ReaderQuotas.MaxBytesPerRead = 0x40000;

        _channelFactory = new ChannelFactory<ILantavoScanService>(
          binding,
          new EndpointAddress("net.tcp://localhost:8524/ScanService"));
      }
    }

    private void CreateChannel()
    {
      if (ScanService == null)
      {
        ScanService = _channelFactory.CreateChannel();
      }
    }

    protected override void ExecuteServiceProxyCall(Action action)
    {
      if (action == null)
      {
        return;
      }
      try
      {
        // One lock serializes all proxy calls on the shared channel. Setting Connected inside it
        // can raise This_PropertyChanged, which calls back into this method; the lock is then
        // re-entered on the same thread.
        lock (_serviceCallLock)
        {
          action.Invoke();
          HandleSuccessfulScanServiceCall();
        }
      }
      catch (Exception)
      {
        // Any exception becomes a reconnect and a Disconnected status instead of reaching the
        // caller.
        HandleScanServiceCallException();
      }
    }

    protected override TReturn ExecuteServiceProxyCall<TReturn>(Func<TReturn> func)
    {
      if (func == null)
      {
        return default(TReturn);
      }
      try
      {
        lock (_serviceCallLock)
        {
          var result = func();
          HandleSuccessfulScanServiceCall();
          return result;
        }
      }
      catch (Exception)
      {
        HandleScanServiceCallException();
        // Callers see default(TReturn), so a failed bool call reads as false and a failed object
        // call reads as null.
        return default(TReturn);
      }
    }

    private void HandleSuccessfulScanServiceCall()
    {
      ScanServiceConnectionStatus = ConnectionState.Connected;
    }

    private void HandleScanServiceCallException()
    {
      // Scan related service call produced exception => set controller status as disconnected
      lock (_serviceCallLock)
      {
        // A failed call may leave the channel faulted, so it is dropped and a fresh one is created.
        var channel = ScanService as ICommunicationObject;
        if (channel != null)
        {
          channel.Abort();
        }
        ScanService = null;
        // After dispose, no factory or channel is rebuilt.
        if (!_disposed)
        {
          CreateChannelFactoryAndChannel();
        }
      }
      // Set outside the lock; the setter raises a change only if the status was not already
      // Disconnected.
      ScanServiceConnectionStatus = ConnectionState.Disconnected;
    }

    #endregion LantavoScanService communication

    #region IDisposable

    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          // The factory is disposed before the base class detaches its handlers and stops the
          // timer; _disposed is set last.
          if (_channelFactory != null)
          {
            ((IDisposable)_channelFactory).Dispose();
            _channelFactory = null;
          }
        }
        base.Dispose(disposing);
        _disposed = true;
      }
    }

    #endregion IDisposable
  }
}
