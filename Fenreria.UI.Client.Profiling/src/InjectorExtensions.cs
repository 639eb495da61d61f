using System;
using SimpleInjector;

using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;


namespace Fenreria.UI.Client
{
   public static class InjectorExtensions
   {
      /// <summary>
      /// Will attempt to get an interface from the current data source trunk.
      /// </summary>
      /// <typeparam name="T">The type of the interface to retrieve.</typeparam>
      /// <param name="container">The injector container</param>
      /// <param name="interfaceName">The name of the interface to get.</param>
      /// <returns>The interface object; hopefully not null :)</returns>
      public static T GetInterfaceFromDataSourceTrunk<T>(this Container container, string interfaceName) where T : class
      {
         // The trunk factory is resolved on every call, so the current trunk is always used.
         var trunkFactory = container.GetInstance<ITrunkFactory>();

         return trunkFactory.GetTrunk(CoreLogicType.DataSource).GetInterface<T>(interfaceName);
      }


      /// <summary>
      /// Will attempt to get an interface from the current main trunk.
      /// </summary>
      /// <typeparam name="T">The type of the interface to retrieve.</typeparam>
      /// <param name="container">The injector container</param>
      /// <param name="interfaceName">The name of the interface to get.</param>
      /// <returns>The interface object; hopefully not null :)</returns>
      public static T GetInterfaceFromMainTrunk<T>(this Container container, string interfaceName) where T : class
      {
         var trunkFactory = container.GetInstance<ITrunkFactory>();

         return trunkFactory.GetTrunk(CoreLogicType.Main).GetInterface<T>(interfaceName);
      }


      /// <summary>
      /// Same as the other lookups, but on the raw data source trunk.
      /// </summary>
      public static T GetInterfaceFromRawDataSourceTrunk<T>(this Container container, string interfaceName) where T : class
      {
         var trunkFactory = container.GetInstance<ITrunkFactory>();

         return trunkFactory.GetTrunk(CoreLogicType.RawDataSource).GetInterface<T>(interfaceName);
      }


      /// <summary>
      /// Registers an object, created via an instance creator, so that is is only instantiated for a single data source.
      /// </summary>
      public static void RegisterDataSource<T>(this Container container, Func<T> instanceCreator) where T : class
      {
         // Instances live until the data source changes, then are rebuilt on the next resolve.
         container.Register(instanceCreator, DataSourceLifestyle.Current);
      }


      public static void RegisterDataSource<TService, TImplementation>(this Container container)
         where TService : class
         where TImplementation : class, TService
      {
         container.Register<TService, TImplementation>(DataSourceLifestyle.Current);
      }


      public static void RegisterDataSource<TConcrete>(this Container container)
         where TConcrete : class
      {
         // Registers a concrete type as itself with the data source lifetime.
         container.Register<TConcrete, TConcrete>(DataSourceLifestyle.Current);
      }


      /// <summary>
      /// Registers an object, created via an instance creator, so that is is only instantiated for a single power meter.
      /// </summary>
      public static void RegisterPowerMeter<T>(this Container container, Func<T> instanceCreator) where T : class
      {
         // Instances live until the power meter changes, then are rebuilt on the next resolve.
         container.Register(instanceCreator, PowerMeterLifestyle.Current);
      }


      public static void RegisterPowerMeter<TService, TImplementation>(this Container container)
         where TService : class
         where TImplementation : class, TService
      {
         container.Register<TService, TImplementation>(PowerMeterLifestyle.Current);
      }


      public static void RegisterPowerMeter<TConcrete>(this Container container)
         where TConcrete : class
      {
         // Registers a concrete type as itself with the power meter lifetime.
         container.Register<TConcrete, TConcrete>(PowerMeterLifestyle.Current);
      }
   }


}
