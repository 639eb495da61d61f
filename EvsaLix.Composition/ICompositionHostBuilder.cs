using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Collects what a program is composed of; <see cref="Build"/> composes it into one
    /// <see cref="CompositionGraph"/>.
    /// </summary>
    public interface ICompositionHostBuilder
    {
        /// <summary>
        /// Values the builder's calls hand on to later ones (the host's name and arguments, the
        /// application info).
        /// </summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>
        /// Adds registrations, made in the compose step in the order of the calls.
        /// </summary>
        ICompositionHostBuilder Compose(Action<CompositionGraph, IConfiguration> compose);

        ICompositionHostBuilder UseCompositionSource<T>() where T : ICompositionSource, new();

        /// <summary>
        /// Configures and composes every source into a new graph; later calls return the same
        /// host.
        /// </summary>
        CompositionHost Build();
    }
}
