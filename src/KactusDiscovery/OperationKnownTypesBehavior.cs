using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Hands each operation's own known types (its ServiceKnownType attributes) to the serializer,
    /// which Mono's formatter leaves out for synchronous operations; without them an object[]
    /// inside an object-typed parameter or result does not cross the wire.
    /// </summary>
    public class OperationKnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public OperationKnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        /// <summary>
        /// Puts this behaviour in place of the default one on every operation of the endpoint.
        /// </summary>
        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new OperationKnownTypesBehavior(operation));
            }
        }
    }
}
