using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions;

/// <summary>
/// Thread-safe dynamic registry for Ixsarel extension modules.
/// Extensions are registered at runtime (e.g., loaded from assemblies or
/// registered programmatically) and can provide additional chart types,
/// exporters, drivers, and analysis features.
///
/// Monetization: <see cref="RegisterAsync"/> enforces the commercial tier
/// gate — a commercial extension cannot be registered unless a license
/// provider has been injected via <see cref="SetLicenseProvider"/> and
/// reports a valid, active license that includes the extension.
/// </summary>
public sealed class ExtensionRegistry : IExtensionRegistry, IDisposable
{
    /// <summary>
    /// Ordinal comparison means IDs differing only in case are separate entries, and lookups must
    /// match exactly.
    /// </summary>
    private readonly ConcurrentDictionary<string, IIxsarelExtension> _extensions;
    /// <summary>
    /// A SemaphoreSlim is used instead of lock because initialization and shutdown are awaited
    /// while it is held. It serializes all writers, so one slow InitializeAsync delays every other
    /// register, unregister or shutdown. Reads do not take it.
    /// </summary>
    private readonly SemaphoreSlim _writeLock;
    /// <summary>
    /// Volatile so that a provider set on one thread is seen by registrations on other threads
    /// without taking the write lock.
    /// </summary>
    private volatile ILicenseProvider? _licenseProvider;
    private bool _disposed;

    public ExtensionRegistry()
    {
        _extensions = new ConcurrentDictionary<string, IIxsarelExtension>(
            StringComparer.Ordinal);
        _writeLock = new SemaphoreSlim(1, 1);
    }

    /// <summary>Currently registered extensions (read-only snapshot).</summary>
    public IReadOnlyList<IIxsarelExtension> Extensions =>
        _extensions.Values.ToArray();

    /// <summary>
    /// Injects the active license provider. Commercial extensions cannot
    /// be registered until a valid license is present.
    /// </summary>
    public void SetLicenseProvider(ILicenseProvider provider)
    {
        _licenseProvider = provider;
    }

    /// <summary>Registers an extension module. Throws if an extension with the same ID is already registered.</summary>
    public async Task RegisterAsync(IIxsarelExtension extension, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(extension);
        ObjectDisposedException.ThrowIf(_disposed, this);

        // ── Tier gate (monetization enforcement) ────────────────────────
        EnforceTierGate(extension.Descriptor);

        await _writeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var id = extension.Descriptor.Id;
            // The extension is added before InitializeAsync runs, so Get and Extensions can return
            // it while it is still initializing. A duplicate ID throws here, which leaves the
            // existing entry untouched and never initializes the newcomer.
            if (!_extensions.TryAdd(id, extension))
            {
                throw new InvalidOperationException(
                    $"Extension '{id}' is already registered.");
            }

            try
            {
                await extension.InitializeAsync(ct).ConfigureAwait(false);
            }
            catch
            {
                // Roll back so that a failed or cancelled initialization leaves no entry. The bare
                // throw keeps the original stack trace.
                _extensions.TryRemove(id, out _);
                throw;
            }
        }
        finally
        {
            _writeLock.Release();
        }

        // Raised after the lock is released. SemaphoreSlim is not reentrant, so a handler that
        // registers or unregisters would otherwise deadlock. A handler exception reaches the
        // caller only after registration has completed.
        Registered?.Invoke(extension);
    }

    /// <summary>Unregisters an extension by its descriptor ID.</summary>
    public async Task<bool> UnregisterAsync(string extensionId, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(extensionId);
        ObjectDisposedException.ThrowIf(_disposed, this);

        await _writeLock.WaitAsync(ct).ConfigureAwait(false);
        IIxsarelExtension? extension;
        try
        {
            // The entry is removed before shutdown, so if ShutdownAsync throws it stays removed
            // and Unregistered is not raised.
            if (!_extensions.TryRemove(extensionId, out extension))
            {
                return false;
            }

            await extension.ShutdownAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }

        Unregistered?.Invoke(extension);
        return true;
    }

    /// <summary>Finds an extension by its descriptor ID.</summary>
    public IIxsarelExtension? Get(string extensionId)
    {
        ArgumentNullException.ThrowIfNull(extensionId);
        return _extensions.TryGetValue(extensionId, out var ext) ? ext : null;
    }

    /// <summary>Finds the first extension of the specified type.</summary>
    public T? Get<T>() where T : class
    {
        // The dictionary's enumeration order is unspecified, so when several extensions match, the
        // one returned is not tied to registration order.
        foreach (var ext in _extensions.Values)
        {
            if (ext is T match)
            {
                return match;
            }
        }
        return null;
    }

    /// <summary>Returns all extensions of the specified type.</summary>
    public IReadOnlyList<T> GetAll<T>() where T : class
    {
        var results = new List<T>();
        foreach (var ext in _extensions.Values)
        {
            if (ext is T match)
            {
                results.Add(match);
            }
        }
        return results;
    }

    /// <summary>Checks whether an extension with the given ID is registered.</summary>
    public bool IsRegistered(string extensionId)
    {
        ArgumentNullException.ThrowIfNull(extensionId);
        return _extensions.ContainsKey(extensionId);
    }

    /// <summary>Raised when an extension is registered.</summary>
    public event Action<IIxsarelExtension>? Registered;

    /// <summary>Raised when an extension is unregistered.</summary>
    public event Action<IIxsarelExtension>? Unregistered;

    /// <summary>Shuts down all registered extensions gracefully.</summary>
    public async Task ShutdownAllAsync(CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        await _writeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Snapshot keys to avoid collection-modified exceptions during iteration.
            var ids = _extensions.Keys.ToArray();

            // Iterates the snapshot from the end, in the dictionary's enumeration order. If one
            // ShutdownAsync throws, the loop stops and the remaining extensions stay registered.
            // No Unregistered events are raised here.
            for (var i = ids.Length - 1; i >= 0; i--)
            {
                if (_extensions.TryRemove(ids[i], out var extension))
                {
                    await extension.ShutdownAsync(ct).ConfigureAwait(false);
                }
            }
        }
        finally
        {
            _writeLock.Release();
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Clear does not call ShutdownAsync, so run ShutdownAllAsync first when extensions need an
        // orderly shutdown.
        _extensions.Clear();
        _writeLock.Dispose();
    }

    // ── Tier gate ───────────────────────────────────────────────────────

    /// <summary>
    /// Enforces monetization: commercial extensions require an active,
    /// validated license that explicitly includes the extension.
    /// Throws <see cref="LicenseRequiredException"/> when the gate fails.
    /// </summary>
    private void EnforceTierGate(ExtensionDescriptor descriptor)
    {
        if (descriptor.Tier == ExtensionTier.Community)
        {
            return; // Open-source extension — no license needed.
        }

        // The volatile field is read once so the null check and both license calls use the same
        // provider.
        var provider = _licenseProvider;
        if (provider is null || !provider.IsActive)
        {
            throw new LicenseRequiredException(
                descriptor.Tier,
                descriptor.Id,
                $"Cannot register {descriptor.Tier} extension '{descriptor.Name}' " +
                $"(ID: {descriptor.Id}): no valid license found. " +
                "Install and validate a commercial license before loading premium extensions.");
        }

        if (!provider.IsExtensionLicensed(descriptor))
        {
            throw new LicenseRequiredException(
                descriptor.Tier,
                descriptor.Id,
                $"Cannot register {descriptor.Tier} extension '{descriptor.Name}' " +
                $"(ID: {descriptor.Id}): the current license does not include this extension. " +
                "Visit https://vendor.example/upgrade to add this capability to your license.");
        }
    }
}
