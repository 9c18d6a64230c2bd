// Stand-in for the application server, not the real one: it hosts the contract of
// src/ServiceReference over net.tcp on this machine, with its data in a SQLite file, so that
// KSoPlaemBD can run. Start it under Mono: mono AppServer.exe <port> <database file>
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KSoPlaemBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppServerService.BaseDatos = "Data Source=" + args[1];
            AppServerService.Carpeta = Environment.CurrentDirectory;

            string direccion = "net.tcp://localhost:" + args[0] + "/IAppServerService";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), direccion);
            // Mono ignores [ServiceKnownType] on synchronous operations: without object[] among the
            // known types, a reply that holds an array inside an object is never sent.
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
            {
                despachador.ErrorHandlers.Add(new ManejadorFallas());
            }

            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes);
            tipos.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, tipos);
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo, so the client never matches them to its request;
    /// and Mono can't write the empty fault code of a plain FaultException, so the code is given.
    /// </summary>
    public class ManejadorFallas : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault falla = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, falla, null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
