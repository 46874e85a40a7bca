// Stand-in for chocolatey.lib, which no package registry serves: only the members that the
// project calls, written from its callers. The package work is handed to NuGet.Core.
using chocolatey.infrastructure.app.configuration;
using chocolatey.infrastructure.app.services;
using chocolatey.infrastructure.logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace chocolatey
{
    /// <summary>
    /// Keeps the configuring action of the next operation and runs list and run commands with it.
    /// </summary>
    public class GetChocolatey
    {
        /// <summary>
        /// The service that does the package and source work.
        /// </summary>
        private readonly ChocolateyPackageService service = new ChocolateyPackageService();

        /// <summary>
        /// The action that configures the next operation.
        /// </summary>
        private Action<ChocolateyConfiguration> configure = configuration => { };

        /// <summary>
        /// Sets the logger that receives what the operations do and each failure.
        /// </summary>
        public void SetCustomLogging(ILog logger)
        {
            service.Log = logger;
        }

        /// <summary>
        /// Returns the container that hands out the services.
        /// </summary>
        public ChocolateyContainer Container()
        {
            return new ChocolateyContainer(service);
        }

        /// <summary>
        /// Keeps the action that configures the following operations.
        /// </summary>
        public GetChocolatey Set(Action<ChocolateyConfiguration> action)
        {
            configure = action;
            return this;
        }

        /// <summary>
        /// Returns a new configuration with the kept action applied.
        /// </summary>
        public ChocolateyConfiguration GetConfiguration()
        {
            ChocolateyConfiguration configuration = new ChocolateyConfiguration();
            configure(configuration);
            return configuration;
        }

        /// <summary>
        /// Lists the packages that the current configuration asks for.
        /// </summary>
        public Task<ICollection<T>> ListAsync<T>()
        {
            ChocolateyConfiguration configuration = GetConfiguration();
            return Task.Run(() => (ICollection<T>)service.List(configuration).Cast<T>().ToList());
        }

        /// <summary>
        /// Runs the command of the current configuration.
        /// </summary>
        public Task RunAsync()
        {
            ChocolateyConfiguration configuration = GetConfiguration();
            return Task.Run(() => service.Run(configuration));
        }
    }

    /// <summary>
    /// Hands out the services of one <see cref="GetChocolatey"/>.
    /// </summary>
    public class ChocolateyContainer
    {
        private readonly ChocolateyPackageService service;

        internal ChocolateyContainer(ChocolateyPackageService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns the service of the type <typeparamref name="T"/>.
        /// </summary>
        public T GetInstance<T>()
        {
            return (T)(object)service;
        }
    }
}
