/*
 * Extends the professional configuration with four things: a multithreading factory, a focus
 * tracker factory that is multithreaded on request, a fixed schema URI resolver, and a list of
 * imported schema component documents. Each instance creates and owns its own factory, resolver
 * and list.
 */
using com.weldelia.ee.config;
using com.weldelia.ee.optim;
using System.Collections.Generic;
using net.sf.saxon.lib;
using net.sf.saxon.om;

namespace com.weldelia.config
{
    public class EnterpriseConfiguration : ProfessionalConfiguration
    {
        private readonly MultithreadingFactory multithreadingFactory = new MultithreadingFactory();
        public MultithreadingFactory getMultithreadingFactory() => multithreadingFactory;
        /// <summary>
        /// Any call with multithreaded true gets a fresh MultithreadedFocusTrackerFactory. With
        /// false the base factory is used.
        /// </summary>
        public override java.util.function.Function getFocusTrackerFactory(bool multithreaded) => multithreaded ? new MultithreadedFocusTrackerFactory() : base.getFocusTrackerFactory(false);

        private readonly SchemaURIResolver schemaURIResolver = new com.weldelia.ee.schema.sdoc.StandardSchemaResolver();
        private readonly List<NodeInfo> importedComponents = new List<NodeInfo>();

        public virtual SchemaURIResolver getSchemaURIResolver() => schemaURIResolver;

        // Occurrence counts above these (minOccurs, maxOccurs) are approximated when content models become automata.
        public virtual int[] getOccurrenceLimits() => new[] { 100, 250 };

        // Compiled schema component documents are kept as they are imported.
        public virtual void importComponents(NodeInfo componentModel) => importedComponents.Add(componentModel);
    }
}
