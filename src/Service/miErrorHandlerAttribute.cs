/*
 * A WCF service behavior: when the host opens, ApplyDispatchBehavior creates one instance of the
 * given handler type and adds it to the error handlers of each ChannelDispatcher on the host, so
 * it sees failures from every endpoint. AddBindingParameters and Validate do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace TorraRo.Service
{
    /// <summary>
    /// Adds an instance of the given IErrorHandler to every channel dispatcher when the host opens.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class miErrorHandlerAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// Must implement IErrorHandler and have a public parameterless constructor, or opening the
        /// host throws.
        /// </summary>
        private readonly Type _ErrorHandlerType;

        public miErrorHandlerAttribute(Type errorHandlerType)
        {
            _ErrorHandlerType = errorHandlerType;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // One instance is shared by every dispatcher.
            IErrorHandler errorHandler = (IErrorHandler)Activator.CreateInstance(_ErrorHandlerType);
            foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
            {
                // Only ChannelDispatcher has ErrorHandlers; other dispatcher kinds are skipped.
                ChannelDispatcher cd = cdb as ChannelDispatcher;
                if (cd != null)
                {
                    cd.ErrorHandlers.Add(errorHandler);
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
