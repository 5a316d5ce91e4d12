/*
 * Builds the LightInject container for the merge tool after switching console output to UTF-8.
 * Every service is registered against its interface with a per-container lifetime, so each
 * interface resolves to one shared instance. RepositoryFacade, RepositoryProvider and the other
 * services thus share the same process executor and serializers. They also share one
 * RepositoryCache, with its in-memory log dictionary and alias map.
 */
using System;
using LightInject;
using Dorderia.Merger.Code.Commands;
using Dorderia.Merger.Code.Common;
using Dorderia.Merger.Code.Repository;
using Dorderia.Merger.Code.UI;

namespace Dorderia.Merger.Code
{
    internal class ServicesRegistrar
    {
        public IServiceContainer Register()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var container = new ServiceContainer();

            container.Register<IRepositoryCache, RepositoryCache>(new PerContainerLifetime());
            container.Register<IRepositoryProvider, RepositoryProvider>(new PerContainerLifetime());
            container.Register<IProcessExecutor, ProcessExecutor>(new PerContainerLifetime());
            container.Register<IRepositoryFacade, RepositoryFacade>(new PerContainerLifetime());
            container.Register<ISerializer, Serializer>(new PerContainerLifetime());
            container.Register<IJsonDataSerializer, JsonDataSerializer>(new PerContainerLifetime());
            container.Register<IMergePathsBuilder, MergePathsBuilder>(new PerContainerLifetime());
            container.Register<IMergeSpy, MergeSpy>(new PerContainerLifetime());
            container.Register<IMerger, Commands.Merger>(new PerContainerLifetime());
            container.Register<IBulkOperations, BulkOperations>(new PerContainerLifetime());
            container.Register<IMergeUi, MergeUi>(new PerContainerLifetime());
            container.Register<ISpyUi, SpyUi>(new PerContainerLifetime());

            return container;
        }
    }
}
