using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions.Connectors;

/// <summary>
/// A vertical connector that bridges Ixsarel to an external system
/// (instrument bus, hardware device, simulation environment, API, etc.).
/// </summary>
public interface IVerticalConnector : IIxsarelExtension, IDisposable
{
    /// <summary>Gets the connector's descriptor metadata.</summary>
    ConnectorDescriptor ConnectorInfo { get; }

    /// <summary>Gets the current connector state.</summary>
    ConnectorState State { get; }

    /// <summary>
    /// Establishes a connection using the provided configuration.
    /// </summary>
    Task ConnectAsync(IReadOnlyDictionary<string, object> configuration, CancellationToken ct = default);

    /// <summary>
    /// Gracefully disconnects from the external system.
    /// </summary>
    Task DisconnectAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns the list of data channels this connector can provide.
    /// </summary>
    IReadOnlyList<string> GetAvailableChannels();

    /// <summary>
    /// Subscribes to data from a specific channel.
    /// Returns a disposable subscription handle.
    /// </summary>
    IDisposable Subscribe(string channelName, Action<double, double> onData);

    /// <summary>
    /// Raised when the connector state changes.
    /// </summary>
    event Action<ConnectorState>? StateChanged;

    /// <summary>
    /// Raised when an error occurs during operation.
    /// </summary>
    event Action<Exception>? ErrorOccurred;
}

/// <summary>
/// Lifecycle states for a vertical connector.
/// </summary>
public enum ConnectorState
{
    /// <summary>Not yet connected to the external system.</summary>
    Disconnected,
    /// <summary>Connection is being established.</summary>
    Connecting,
    /// <summary>Connected and actively streaming data.</summary>
    Connected,
    /// <summary>Gracefully disconnecting from the external system.</summary>
    Disconnecting,
    /// <summary>Connection failed or lost unexpectedly.</summary>
    Error,
    /// <summary>Reconnecting after a connection loss.</summary>
    Reconnecting,
}

/// <summary>
/// Capabilities advertised by a connector for discovery and filtering.
/// </summary>
[Flags]
public enum ConnectorCapability
{
    /// <summary>No special capabilities.</summary>
    None = 0,
    /// <summary>Supports real-time streaming subscriptions.</summary>
    RealTimeStreaming = 1 << 0,
    /// <summary>Supports historical data queries.</summary>
    HistoricalQuery = 1 << 1,
    /// <summary>Supports bidirectional communication (command + response).</summary>
    Bidirectional = 1 << 2,
    /// <summary>Supports reconnection after disconnect.</summary>
    AutoReconnect = 1 << 3,
    /// <summary>Supports encrypted transport (TLS, mTLS).</summary>
    EncryptedTransport = 1 << 4,
    /// <summary>Supports authentication credentials.</summary>
    Authentication = 1 << 5,
    /// <summary>Supports configurable sampling rates.</summary>
    ConfigurableSampling = 1 << 6,
    /// <summary>Supports backpressure control.</summary>
    Backpressure = 1 << 7,
    /// <summary>Supports device discovery / enumeration.</summary>
    DeviceDiscovery = 1 << 8,
    /// <summary>Supports connection-level diagnostics.</summary>
    ConnectionDiagnostics = 1 << 9,
}

/// <summary>
/// Registry for vertical connectors with domain filtering.
/// </summary>
public interface IConnectorRegistry
{
    /// <summary>Gets all registered connectors.</summary>
    IReadOnlyList<IVerticalConnector> Connectors { get; }

    /// <summary>Retrieves connectors filtered by domain.</summary>
    IReadOnlyList<IVerticalConnector> GetByDomain(string domain);

    /// <summary>Retrieves connectors filtered by communication protocol.</summary>
    IReadOnlyList<IVerticalConnector> GetByProtocol(string protocol);

    /// <summary>Retrieves a single connector by its ID.</summary>
    IVerticalConnector? Get(string connectorId);
}
