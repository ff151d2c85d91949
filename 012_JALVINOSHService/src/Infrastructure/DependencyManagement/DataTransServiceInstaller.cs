/*
 * Registers components with Castle Windsor: every class in this assembly derived from
 * BaseTransHandler or ServiceBase, each as its own concrete type, plus HttpDownloader. All are
 * transient, so each resolve builds a new instance.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using JALVINO.SH.Service.Business;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Data.Flying;

namespace JALVINO.SH.Service.Infrastructure.DependencyManagement
{
    public class DataTransServiceInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // WithServiceSelf means a handler is resolved by its concrete class, not through the
            // BaseTransHandler base type.
            container.Register(
                Classes.FromThisAssembly().BasedOn<BaseTransHandler>().WithServiceSelf().LifestyleTransient());
            container.Register(
             Classes.FromThisAssembly().BasedOn<ServiceBase>().WithServiceSelf().LifestyleTransient());

            container.Register(Component.For<HttpDownloader>().LifestyleTransient());
        }
    }
}
