/*
 * Registers every class marked [SockService] under the name head office invokes it by
 * ("Name:Method", see SocketHost.OnServerInvoking): the attribute's Name, else the class name.
 * A new instance is made for each call.
 */
using System;
using System.Reflection;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using CSock.Dependency;

namespace JALVINO.SH.Service.Infrastructure.DependencyManagement
{
    public class SocketServiceInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Classes.FromThisAssembly()
                    .Where(t => t.IsDefined(typeof(SockServiceAttribute), false))
                    .WithServiceSelf()
                    .WithServiceAllInterfaces()
                    .Configure(c => c.Named(GetServiceName(c.Implementation)))
                    .LifestyleTransient());
        }

        public static string GetServiceName(Type type)
        {
            var attr = type.GetCustomAttribute<SockServiceAttribute>(false);
            return attr != null && !string.IsNullOrEmpty(attr.Name) ? attr.Name : type.Name;
        }
    }
}
