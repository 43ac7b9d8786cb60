namespace Ixsarel.Core.Extensions.Connectors;

/// <summary>Descriptor metadata of a vertical connector, handed in by its implementation.</summary>
public sealed record ConnectorDescriptor;
