/*
 * Builds the Autofac container for the app. It scans the executing assembly and registers pages,
 * view models, content views, types in the controls namespace, state machines and the application,
 * then registers the directors and services by hand. Types registered without SingleInstance give
 * a new object on each resolve, while state machines, the application and most services are
 * shared. The built container is handed to AutoFacResolver, so Init must run before any
 * AutoFacResolver.Resolve call.
 */
using Autofac;
using RenneDex.AppTracking.AppCenter;
using RenneDex.StateMachine;
using RenneDex.DataAccess.Services;
using RenneDex.Repositories;
using RenneDex.Services;
using System.Reflection;
using Xamarin.Forms;
using RenneDex.ViewModels;
using RenneDex.AppTracking;
using RenneDex.Directors.Training;
using RenneDex.DeviceInterface;

namespace RenneDex
{
    public class AutoFacBootstrap
    {
        protected ContainerBuilder ContainerBuilder { get; private set; }
        public void Init()
        {
            ContainerBuilder = new ContainerBuilder();

            var assembly = Assembly.GetExecutingAssembly();

            ContainerBuilder.RegisterType<XamarinFormsDevice>().As<IXamarinFormsDevice>();
            // This looks at the RenneDex assembly and register the classes for any that are of the following type
            // Pages, 
            // ViewModels
            // ContentViews a.k.a User Controls
            // Controls
            // Application
            foreach (TypeInfo t in assembly.DefinedTypes)
            {
                // Enums, interfaces, non-public, abstract and generic types are skipped, because
                // the container could not build them directly or they are not meant to be
                // resolved.
                if (t.IsEnum || t.IsInterface || !t.IsPublic || t.IsAbstract || t.IsGenericType)
                    continue;
                // The tests run in order, so a view model inside the controls namespace takes the
                // first branch. IsSubclassOf is false for the base types themselves, so Page or
                // ViewModel are not registered here.
                if (t.IsSubclassOf(typeof(Page)) || t.IsSubclassOf(typeof(ViewModel)) || t.IsSubclassOf(typeof(ContentView)))
                    ContainerBuilder.RegisterType(t.AsType());
                else if (t.IsInNamespace("RenneDex.Controls"))
                    ContainerBuilder.RegisterType(t.AsType());
                else if (t.IsSubclassOf(typeof(BaseStateMachine)))
                    ContainerBuilder.RegisterType(t.AsType()).SingleInstance();
                else if (t.IsSubclassOf(typeof(Application)))
                    ContainerBuilder.RegisterType(t.AsType()).SingleInstance();
            }

            ContainerBuilder.RegisterType<DigitDirector>();
            ContainerBuilder.RegisterType<DotsDirector>();
            ContainerBuilder.RegisterType<FocusPointDirector>();

            ContainerBuilder.RegisterType<DataCache>().As<IDataCache>().SingleInstance();
            ContainerBuilder.RegisterType<DebugService>().As<IDebugService>();
            ContainerBuilder.RegisterType<PopupServices>().As<IPopupService>().SingleInstance();
            ContainerBuilder.RegisterType<SoundService>().As<ISoundService>().SingleInstance();
            ContainerBuilder.RegisterType<AnalyticsEventService>().As<IEventService>().SingleInstance();
            ContainerBuilder.RegisterType<EmbeddedFileService>().As<IFileService>().SingleInstance();
            // A factory lambda is used because the constructor needs a base address string that
            // the container cannot supply. The one instance answers all three service types.
            ContainerBuilder.Register((context, parameters) =>
            {
                return new BranelinCloudAPI(context.Resolve<IDataCache>(),context.Resolve<IDebugService>(),"https://api.service-host.example/");
            }).As<BranelinCloudAPI,IBranelinSessionService,IFeatureFlagService>().SingleInstance();

            // Registered as itself and as IRepository, so both requests get the same singleton.
            ContainerBuilder.RegisterType<BranelinRepository>().As<BranelinRepository, IRepository>().SingleInstance();

            // Registrations made on the builder after this Build call would not reach the
            // resolver's container.
            AutoFacResolver.Init(ContainerBuilder.Build());
        }
    }
}
