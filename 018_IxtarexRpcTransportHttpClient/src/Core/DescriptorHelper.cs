using System;
using Google.Protobuf.Reflection;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// Looks up the service and method descriptors that the generated services bind to.
    /// </summary>
    public static class DescriptorHelper
    {
        public static ServiceDescriptor GetServiceDescriptor(FileDescriptor file, string name)
        {
            return file.FindTypeByName<ServiceDescriptor>(name)
                ?? throw new ArgumentException($"Service {name} not found in {file.Name}", nameof(name));
        }

        public static MethodDescriptor GetMethodDescriptor(ServiceDescriptor service, string name)
        {
            return service.FindMethodByName(name)
                ?? throw new ArgumentException($"Method {name} not found in {service.FullName}", nameof(name));
        }
    }
}
